/*
 * Copies values from a legacy nested property dictionary onto a ScriptBlock under new property
 * names, passing enum values through LegacyToEnumValueConverter. Both methods return whether they
 * wrote anything, which separates a migrated property from an absent one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Scripting;

namespace Domain.Core.Common.Compatibility
{
    internal static class ScriptBlockMigrationExtensions
    {
        public static bool SetPropertyValueIfExist(this ScriptBlock block, string sourcePropertyFullName, string targetPropertyFullName, IDictionary<string, object> propertyDictionary)
        {
            var sourcePaths = sourcePropertyFullName.Split('.').ToList();

            var properties = propertyDictionary;
            while (sourcePaths.Count > 0)
            {
                // Walks one dotted segment per level: "A.B" looks up A, then B inside A's
                // dictionary, and a missing segment leaves the block unchanged.
                if (!properties.TryGetValue(sourcePaths.First(), out var value))
                {
                    // Early exit
                    break;
                }

                if (value is IDictionary<string, object> dictValue)
                {
                    // Next level
                    properties = dictValue;
                    sourcePaths.RemoveAt(0);
                }
                else
                {
                    // The first non-dictionary value is written even if segments remain, so for
                    // "A.B.C" a scalar at A.B is copied and C is ignored; a path that ends on a
                    // dictionary empties the list and returns false.
                    block.SetValue(targetPropertyFullName, value);
                    return true;
                }
            }

            return false; // No change happened
        }

        public static bool SetEnumPropertyValueIfExist(this ScriptBlock block, string sourcePropertyName, string targetPropertyName, IDictionary<string, object> propertyDictionary, string enumName)
        {
            // Looks up sourcePropertyName as a single key without splitting on dots, and writes
            // whatever the converter returns, including null for a null value, still returning
            // true.
            if (propertyDictionary.TryGetValue(sourcePropertyName, out var value))
            {
                // Do a conversion for remapped names
                var enumValue = LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault(enumName, value);

                block.SetValue(targetPropertyName, enumValue);
                return true;
            }

            return false;
        }
        
    }
}
