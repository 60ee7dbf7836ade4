/*
 * Supplies a fixed, lazily created set of data type name strings for level alarm support.
 */
using System.Collections.Generic;

namespace Domain.Core.Intellisense
{
    internal static class VariableAutoCompleteDataType
    {
        private static HashSet<string> _supportedTypesForLevelAlarm;

        public static ICollection<string> GetSupportedTypesForLevelAlarm()
        {
            // Built on the first call and kept in the static field; lookups use the default
            // case-sensitive string comparer.
            return _supportedTypesForLevelAlarm ?? (_supportedTypesForLevelAlarm = new HashSet<string>
            {
                "SINT",
                "INT",
                "WORD",
                "UINT",
                "BYTE",
                "LINT",
                "ULINT",
                "DINT",
                "LWORD",
                "REAL",
                "LREAL",
                "UDINT",
                "USINT"
            });
        }
    }
}
