/*
 * Extension methods on VariableTypes that give each type's largest and smallest value and classify
 * types as numeric or date/time. Max and Min look the type up in two fixed tables built once; a
 * type missing from a table gives an empty string. The classifiers compare enum values, so they
 * depend on the declaration order of VariableTypes.
 */
using System.Collections.Generic;
using System.Globalization;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Common
{
  public static class VariableExtensions
    {
        public const int InitialStringLength = 32;
        public const int InitialWStringLength = 5;
        public const string InternalSource = "Internal";
        public const string DefaultScanRate = "DefaultScanRate";
        public const string ScanRate = "ScanRate";

        /// <summary>
        /// Numeric limits are boxed in the matching .NET type, such as short for INT and uint for
        /// UDINT, so callers get that runtime type back. TIME limits are fixed strings. Date limits
        /// are invariant-culture text, with a 12-hour clock and an AM/PM marker for DATE_AND_TIME.
        /// </summary>
        private static readonly IDictionary<VariableTypes, object> MaxPairs = new Dictionary<VariableTypes, object>
        {
            {VariableTypes.BOOL, true},
            {VariableTypes.SINT,sbyte.MaxValue},
            {VariableTypes.USINT,byte.MaxValue},
            {VariableTypes.BYTE,byte.MaxValue},
            {VariableTypes.INT,short.MaxValue},
            {VariableTypes.UINT,ushort.MaxValue},
            {VariableTypes.WORD,ushort.MaxValue},
            {VariableTypes.DINT,int.MaxValue},
            {VariableTypes.UDINT,uint.MaxValue},
            {VariableTypes.DWORD,uint.MaxValue},
            {VariableTypes.LINT,long.MaxValue},
            {VariableTypes.ULINT,ulong.MaxValue},
            {VariableTypes.LWORD,ulong.MaxValue},
            {VariableTypes.REAL,float.MaxValue},
            {VariableTypes.LREAL,double.MaxValue},
            {VariableTypes.TIME,"24 20:31:23.647"},
            {VariableTypes.DATE_AND_TIME,DateTimeFunctions.MaxDate.ToString("MM/dd/yyyy hh:mm tt",DateTimeFormatInfo.InvariantInfo)},
            {VariableTypes.DATE,DateTimeFunctions.MaxDate.ToString("MM/dd/yyyy",CultureInfo.InvariantCulture)}
        };

        /// <summary>
        /// Holds the lower limits for the same types as MaxPairs, with the same kinds of values.
        /// </summary>
        private static readonly IDictionary<VariableTypes, object> MinPairs = new Dictionary<VariableTypes, object>
        {
            {VariableTypes.BOOL, false},
            {VariableTypes.SINT,sbyte.MinValue},
            {VariableTypes.USINT,byte.MinValue},
            {VariableTypes.BYTE,byte.MinValue},
            {VariableTypes.INT,short.MinValue},
            {VariableTypes.UINT,ushort.MinValue},
            {VariableTypes.WORD,ushort.MinValue},
            {VariableTypes.DINT,int.MinValue},
            {VariableTypes.UDINT,uint.MinValue},
            {VariableTypes.DWORD,uint.MinValue},
            {VariableTypes.LINT,long.MinValue},
            {VariableTypes.ULINT,ulong.MinValue},
            {VariableTypes.LWORD,ulong.MinValue},
            {VariableTypes.REAL,float.MinValue},
            {VariableTypes.LREAL,double.MinValue},
            {VariableTypes.TIME,"-24 20:31:23.648"},
            {VariableTypes.DATE_AND_TIME,DateTimeFunctions.MinDate.ToString("MM/dd/yyyy hh:mm tt",DateTimeFormatInfo.InvariantInfo)},
            {VariableTypes.DATE,DateTimeFunctions.MinDate.ToString("MM/dd/yyyy",CultureInfo.InvariantCulture)}
        };

        public static object Max(this VariableTypes type)
        {
            // For a type in neither table, such as WSTRING, the result is an empty string rather
            // than null.
            return MaxPairs.TryGetValue(type, out var ret) ? ret : string.Empty;
        }

        public static object Min(this VariableTypes type)
        {
            return MinPairs.TryGetValue(type, out var ret) ? ret : string.Empty;
        }

        public static bool IsNumericVariableType(this VariableTypes type)
        {
            // True for every member whose value lies strictly between BOOL and WSTRING, so BOOL
            // and WSTRING themselves are excluded.
            return type > VariableTypes.BOOL && type < VariableTypes.WSTRING;
        }

        public static bool IsDateTimeVariableType(this VariableTypes type)
        {
            // DATE and DATE_AND_TIME are both included, along with any member declared between
            // them.
            return type >= VariableTypes.DATE && type <= VariableTypes.DATE_AND_TIME;
        }
    }
}
