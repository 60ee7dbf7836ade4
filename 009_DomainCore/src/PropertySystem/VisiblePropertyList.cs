using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Lists, per object type, the properties that are visible and available on every object of
    /// that type, so their status needs no per-object condition check. A property is listed when it
    /// is shown at instance level and neither it nor any parent has conditions (conditions can
    /// hide, disable or make read-only). Properties inside lists are not listed, since which list
    /// elements exist depends on the object.
    /// </summary>
    internal static class VisiblePropertyList
    {
        private static readonly IReadOnlyCollection<string> Empty = new HashSet<string>();

        /// <summary>
        /// Property definitions are loaded once and frozen, so the lists are built once per store
        /// and type.
        /// </summary>
        private static readonly ConcurrentDictionary<(IPropertyDefinitionStore Store, TypeKey Type), IReadOnlyCollection<string>> Cache = new();

        /// <summary>
        /// Returns the full names of the properties that are always visible for the given type.
        /// A type without property definitions has none.
        /// </summary>
        public static IReadOnlyCollection<string> GetVisibleProperties(ObjectType objectType, string subType)
        {
            var store = PropertyHelper.PropertyDefinitionStore;
            return Cache.GetOrAdd((store, TypeKey.Create(objectType, subType)), key => CreateVisibleProperties(key.Store, objectType, subType));
        }

        /// <summary>
        /// True when the property is available on every object of the given type, regardless of
        /// the object's values.
        /// </summary>
        public static bool IsPropertyAlwaysAvailable(ObjectType objectType, string subType, string propertyFullName)
        {
            return propertyFullName != null && GetVisibleProperties(objectType, subType).Contains(propertyFullName);
        }

        private static IReadOnlyCollection<string> CreateVisibleProperties(IPropertyDefinitionStore store, ObjectType objectType, string subType)
        {
            // Definitions of stored objects depend on the store, so nothing is static for them.
            if (objectType == ObjectType.Store)
            {
                return Empty;
            }

            PropertyDefinitionCollection definitions;
            try
            {
                definitions = store.GetPropertyDefinitions(objectType, subType);
            }
            catch (PropertyDefinitionNotFoundException)
            {
                return Empty;
            }

            var result = new HashSet<string>(StringComparer.Ordinal);
            AddVisibleProperties(definitions, result);
            return result;
        }

        private static void AddVisibleProperties(PropertyDefinitionCollection definitions, HashSet<string> result)
        {
            foreach (var definition in definitions)
            {
                if (!definition.ShowAtInstance || definition.Conditions.Count > 0)
                {
                    // The children follow their parent's status, so they are skipped too.
                    continue;
                }

                result.Add(definition.PropertyFullName);
                if (!definition.IsList)
                {
                    AddVisibleProperties(definition.Children, result);
                }
            }
        }
    }
}
