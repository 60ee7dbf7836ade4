using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Rules shared by global and local variables: array dimensions and element names, default
    /// values and sizes per data type, value formats for display and storage, and the variable
    /// limit.
    /// </summary>
    /// <remarks>
    /// A dimension lists one entry per array dimension, separated by commas. An entry is either an
    /// element count n, meaning the indices 0..n-1, or an inclusive index range "a..b". For example
    /// "3" has the elements [0], [1] and [2], and "2,0..1" has [0,0], [0,1], [1,0] and [1,1].
    /// </remarks>
    public static class VariableHelper
    {
        private const string RangeSeparator = "..";
        private const char DimensionSeparator = ',';

        private const string DisplayDateFormat = "MM/dd/yyyy";
        private const string DisplayDateAndTimeFormat = "MM/dd/yyyy hh:mm tt";
        private const string DbDateAndTimeFormat = "MM/dd/yyyy HH:mm:ss";
        private const string TimeOfDayFormat = @"hh\:mm\:ss";

        /// <summary>
        /// Type names that callers use besides the controller type names.
        /// </summary>
        private static readonly Dictionary<string, PrimitiveType> PrimitiveTypeAliases =
            new Dictionary<string, PrimitiveType>(StringComparer.OrdinalIgnoreCase)
            {
                { "SBYTE", PrimitiveType.SByte },
                { "FLOAT", PrimitiveType.Single },
                { "DOUBLE", PrimitiveType.Double }
            };

        /// <summary>
        /// The most variables a project may hold: the user-defined limit when there is one,
        /// otherwise the application limit.
        /// </summary>
        public static int GetVariableMaxLimit(IApplicationLimits applicationLimits)
        {
            if (applicationLimits == null)
            {
                throw new ArgumentNullException(nameof(applicationLimits));
            }

            return applicationLimits.UserDefinedLimits?.Variables ?? applicationLimits.Variables;
        }

        /// <summary>
        /// Intermediate variables are the array and structure nodes; they hold no value of their own,
        /// only their primitive leaves do.
        /// </summary>
        public static bool IsIntermediateVariable(VariableBase variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException(nameof(variable));
            }

            return !variable.IsPrimitiveType;
        }

        /// <summary>
        /// Counts the primitive variables below the variable, at any depth; array and structure
        /// nodes are not counted.
        /// </summary>
        public static int GetAllChildrenCount(Variable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException(nameof(variable));
            }

            var count = 0;
            foreach (var child in variable.Children)
            {
                count += IsIntermediateVariable(child) ? GetAllChildrenCount(child) : 1;
            }

            return count;
        }

        /// <summary>
        /// Returns the index range of each dimension, or an empty list when the dimension cannot be
        /// read.
        /// </summary>
        public static IList<IndexRange> GetRangeFromDimension(string dimension)
        {
            return TryParseDimension(dimension, out var ranges)
                ? ranges.Select(r => new IndexRange(r.Start, r.End)).ToList()
                : new List<IndexRange>();
        }

        /// <summary>
        /// Total element count of the dimension, the product of the counts of its dimensions; 0 when
        /// the dimension cannot be read.
        /// </summary>
        public static int GetArrayElementCount(string dimension)
        {
            return TryGetArrayElementCount(dimension, out var count) ? count : 0;
        }

        public static bool TryGetArrayElementCount(string dimension, out int count)
        {
            count = 0;
            if (!TryParseDimension(dimension, out var ranges))
            {
                return false;
            }

            long total = 1;
            foreach (var (start, end) in ranges)
            {
                total *= end - start + 1;
                if (total > int.MaxValue)
                {
                    return false;
                }
            }

            count = (int)total;
            return true;
        }

        /// <summary>
        /// Checks that the dimension can be read and that each of its dimensions has at most
        /// <paramref name="maxArrayElements"/> elements; with
        /// <paramref name="validateTotalElementCount"/> the elements of all dimensions together
        /// must also stay within that number, so that all element names can be enumerated.
        /// </summary>
        public static bool ValidateDimension(this string dimension, int maxArrayElements, bool validateTotalElementCount = false)
        {
            if (!TryParseDimension(dimension, out var ranges) ||
                ranges.Any(r => r.End - r.Start + 1 > maxArrayElements))
            {
                return false;
            }

            return !validateTotalElementCount ||
                   (TryGetArrayElementCount(dimension, out var count) && count <= maxArrayElements);
        }

        /// <summary>
        /// Names of the array elements in index order, the last dimension running fastest: name "A"
        /// with dimension "2,2" gives A[0,0], A[0,1], A[1,0] and A[1,1]. At most
        /// <paramref name="maxNumberOfElements"/> names are returned, and none when the dimension
        /// cannot be read.
        /// </summary>
        public static IReadOnlyCollection<string> EnumerateElementNames(string name, string dimension, int maxNumberOfElements)
        {
            var names = new List<string>();
            if (!TryParseDimension(dimension, out var ranges) || maxNumberOfElements <= 0)
            {
                return names;
            }

            var indices = ranges.Select(r => r.Start).ToArray();
            while (names.Count < maxNumberOfElements)
            {
                names.Add(string.Concat(name, "[", string.Join(",", indices.Select(i => i.ToString(CultureInfo.InvariantCulture))), "]"));

                // Advances the indices like an odometer; when the first dimension runs past its
                // end, every element has been named.
                var position = indices.Length - 1;
                while (position >= 0 && indices[position] == ranges[position].End)
                {
                    indices[position] = ranges[position].Start;
                    position--;
                }

                if (position < 0)
                {
                    break;
                }

                indices[position]++;
            }

            return names;
        }

        /// <summary>
        /// The type name shown for a variable: the data type itself, or for an array
        /// "ARRAY[a..b] OF type" with one range per dimension, such as "ARRAY[0..9,0..2] OF INT".
        /// </summary>
        public static string GetDataTypeName(string dataType, string dimension)
        {
            if (string.IsNullOrEmpty(dimension))
            {
                return dataType;
            }

            var dimensionText = TryParseDimension(dimension, out var ranges)
                ? string.Join(DimensionSeparator.ToString(), ranges.Select(r => string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", r.Start, RangeSeparator, r.End)))
                : dimension;
            return string.Format(CultureInfo.InvariantCulture, "ARRAY[{0}] OF {1}", dimensionText, dataType);
        }

        /// <summary>
        /// Initial value of a new variable of the data type, in the text form that both the model
        /// and the database read; null for types that hold no value of their own, such as user
        /// defined types.
        /// </summary>
        public static string GetDefaultInitialValue(string dataType)
        {
            if (!Enum.TryParse(dataType, out VariableTypes variableType))
            {
                return null;
            }

            switch (variableType)
            {
                case VariableTypes.BOOL:
                    return "false";
                case VariableTypes.STRING:
                case VariableTypes.WSTRING:
                    return string.Empty;
                case VariableTypes.DATE:
                    return "01/01/1970";
                case VariableTypes.DATE_AND_TIME:
                    return "01/01/1970 00:00:00";
                case VariableTypes.TIME_OF_DAY:
                    return "00:00:00";
                default:
                    return variableType.IsNumericVariableType() || variableType == VariableTypes.TIME ? "0" : null;
            }
        }

        /// <summary>
        /// Size of a new STRING or WSTRING variable; other types have no size and give 0.
        /// </summary>
        public static int GetDefaultSize(string dataType)
        {
            switch (dataType)
            {
                case PropertyTypeMapper.String:
                    return VariableExtensions.InitialStringLength;
                case PropertyTypeMapper.WString:
                    return VariableExtensions.InitialWStringLength;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Lowest value of the type; an empty string for types without a range.
        /// </summary>
        public static object GetMinValue(VariableTypes variableType) => variableType.Min();

        /// <summary>
        /// Highest value of the type; an empty string for types without a range.
        /// </summary>
        public static object GetMaxValue(VariableTypes variableType) => variableType.Max();

        /// <summary>
        /// Default of a variable property that depends on the variable's data type: the initial
        /// value, the size of strings, and the range limits Min and Max.
        /// </summary>
        public static bool TryGetDefaultValue(VariableBase variable, string propertyFullName, out object value)
        {
            if (variable == null)
            {
                throw new ArgumentNullException(nameof(variable));
            }

            value = null;
            // Only these defaults depend on the data type; reading the data type for its own
            // default would come back here.
            if (propertyFullName is not (nameof(VariableBase.InitialValue) or nameof(VariableBase.Size) or nameof(VariableBase.Min) or nameof(VariableBase.Max)))
            {
                return false;
            }

            Enum.TryParse(variable.DataType, out VariableTypes variableType);
            switch (propertyFullName)
            {
                case nameof(VariableBase.InitialValue):
                    value = GetDefaultInitialValue(variable.DataType);
                    return value != null;
                case nameof(VariableBase.Size) when variable.DataType is PropertyTypeMapper.String or PropertyTypeMapper.WString:
                    value = GetDefaultSize(variable.DataType);
                    return true;
                case nameof(VariableBase.Min):
                    value = GetMinValue(variableType);
                    break;
                case nameof(VariableBase.Max):
                    value = GetMaxValue(variableType);
                    break;
                default:
                    return false;
            }

            // Types without a range, such as strings, give empty text and leave Min and Max to
            // their property definitions.
            if (value is string text && text.Length == 0)
            {
                value = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts text to the value type of a data type, for example "INT" to short and "TIME" to
        /// milliseconds; besides the controller type names SBYTE, FLOAT and DOUBLE are understood, in
        /// any letter case. Returns null when the text does not fit the type, and the text itself for
        /// unknown types.
        /// </summary>
        public static object ConvertStringValueToVariableType(string value, string dataType)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException(nameof(dataType));
            }

            if (!PrimitiveTypeAliases.TryGetValue(dataType, out var primitiveType))
            {
                primitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(dataType.ToUpperInvariant());
            }

            return primitiveType == PrimitiveType.None ? value : PrimitiveValueConverter.TryConvert(primitiveType, value);
        }

        /// <summary>
        /// Turns a stored value into the form the editor shows: TIME as "hh:mm:ss.fff" (with a
        /// leading day count when it has days), DATE as "MM/dd/yyyy", DATE_AND_TIME as
        /// "MM/dd/yyyy hh:mm tt" and TIME_OF_DAY as "hh:mm:ss". Other values, and values that can't
        /// be read, are returned as they are.
        /// </summary>
        public static object GetFormattedDisplayValue(object value, string dataType)
        {
            if (PrimitiveValueConverter.IsEmpty(value))
            {
                return value;
            }

            switch (dataType)
            {
                case nameof(VariableTypes.TIME):
                    return PrimitiveValueConverter.TryConvertTimeToTimeSpanString(value) ?? value;
                case nameof(VariableTypes.DATE):
                    return FormatDateTime(value, DisplayDateFormat);
                case nameof(VariableTypes.DATE_AND_TIME):
                    return FormatDateTime(value, DisplayDateAndTimeFormat);
                case nameof(VariableTypes.TIME_OF_DAY):
                    return FormatTimeOfDay(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Turns a value as the editor holds it into the stored form: TIME as milliseconds, DATE as
        /// "MM/dd/yyyy", DATE_AND_TIME as "MM/dd/yyyy HH:mm:ss" and TIME_OF_DAY as "hh:mm:ss". Other
        /// values, and values that can't be read, are returned as they are.
        /// </summary>
        public static object GetFormattedDbValue(object value, string dataType)
        {
            if (PrimitiveValueConverter.IsEmpty(value))
            {
                return value;
            }

            switch (dataType)
            {
                case nameof(VariableTypes.TIME):
                    return PrimitiveValueConverter.TryConvertTimeToMilliSeconds(value) ?? value;
                case nameof(VariableTypes.DATE):
                    return FormatDateTime(value, DisplayDateFormat);
                case nameof(VariableTypes.DATE_AND_TIME):
                    return FormatDateTime(value, DbDateAndTimeFormat);
                case nameof(VariableTypes.TIME_OF_DAY):
                    return FormatTimeOfDay(value);
                default:
                    return value;
            }
        }

        private static object FormatDateTime(object value, string format)
        {
            var dateTime = PrimitiveValueConverter.TryConvertToDateTime(value);
            return dateTime?.ToString(format, CultureInfo.InvariantCulture) ?? value;
        }

        private static object FormatTimeOfDay(object value)
        {
            var timeOfDay = PrimitiveValueConverter.TryConvertToTimeSpan(value)
                            ?? PrimitiveValueConverter.TryConvertToDateTime(value)?.TimeOfDay;
            return timeOfDay?.ToString(TimeOfDayFormat, CultureInfo.InvariantCulture) ?? value;
        }

        /// <summary>
        /// Reads each dimension as an inclusive index range. Fails for a null or empty dimension, an
        /// entry that is neither a count of at least 1 nor a range "a..b" with 0 &lt;= a &lt;= b, and
        /// an empty entry.
        /// </summary>
        private static bool TryParseDimension(string dimension, out List<(int Start, int End)> ranges)
        {
            ranges = new List<(int Start, int End)>();
            if (string.IsNullOrWhiteSpace(dimension))
            {
                return false;
            }

            foreach (var part in dimension.Split(DimensionSeparator).Select(p => p.Trim()))
            {
                var separatorIndex = part.IndexOf(RangeSeparator, StringComparison.Ordinal);
                if (separatorIndex < 0)
                {
                    if (!int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var count) || count < 1)
                    {
                        return false;
                    }

                    ranges.Add((0, count - 1));
                    continue;
                }

                if (!int.TryParse(part.Substring(0, separatorIndex).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var start) ||
                    !int.TryParse(part.Substring(separatorIndex + RangeSeparator.Length).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var end) ||
                    start > end)
                {
                    return false;
                }

                ranges.Add((start, end));
            }

            return true;
        }
    }
}
