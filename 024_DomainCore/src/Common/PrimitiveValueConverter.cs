/*
 * Converts loosely typed values (strings, boxed numbers, dates, time spans, GUIDs, enums and
 * entries of enum definitions from a store) into the kinds named by PrimitiveType, and back into
 * culture-invariant strings. Most typed entry points route through TryConvert(PrimitiveType,
 * object), which dispatches to one TryConvertTo* helper per kind and returns a boxed IComparable,
 * or null on failure, so callers test for null instead of catching exceptions. Number parsing uses
 * a shared table of TryParse delegates keyed by PrimitiveType. Enum-definition lookups take the
 * kind of a definition's first value, convert both the input and every member value to it, and
 * compare by name or by value. ToPrimitiveType relies on PrimitiveType's numeric values matching
 * TypeCode.
 */
using Domain.Core.PropertySystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Domain.Core.Common
{
    public static class PrimitiveValueConverter
    {
        /// <summary>
        /// Matches the (string, NumberStyles, IFormatProvider, out T) overload that the numeric
        /// TryParse methods share, so each can be stored as a Delegate and invoked generically once
        /// cast back to TryParseFunc&lt;T&gt;.
        /// </summary>
        private delegate bool TryParseFunc<T>(
            string input, NumberStyles numberStyles, IFormatProvider formatProvider, out T result);

        private static Dictionary<PrimitiveType, Delegate> GetNumberParseMethods()
        {
            // Each key must pair with the TryParse of the same CLR type, because the generic
            // parser casts the stored delegate to TryParseFunc<T> and a mismatch fails with
            // InvalidCastException. Boolean, string and date kinds have no entry.
            return new Dictionary<PrimitiveType, Delegate>
            {
                {PrimitiveType.SByte, (TryParseFunc<sbyte>) sbyte.TryParse},
                {PrimitiveType.Int16, (TryParseFunc<short>) short.TryParse},
                {PrimitiveType.Int32, (TryParseFunc<int>) int.TryParse},
                {PrimitiveType.Int64, (TryParseFunc<long>) long.TryParse},
                {PrimitiveType.Byte, (TryParseFunc<byte>) byte.TryParse},
                {PrimitiveType.UInt16, (TryParseFunc<ushort>) ushort.TryParse},
                {PrimitiveType.UInt32, (TryParseFunc<uint>) uint.TryParse},
                {PrimitiveType.UInt64, (TryParseFunc<ulong>) ulong.TryParse},
                {PrimitiveType.Single, (TryParseFunc<float>) float.TryParse},
                {PrimitiveType.Double, (TryParseFunc<double>) double.TryParse},
                {PrimitiveType.Decimal, (TryParseFunc<decimal>) decimal.TryParse}
            };
        }

        /// <summary>
        /// Built once by the static initializer and only read afterwards, by the private number
        /// parser.
        /// </summary>
        private static readonly Dictionary<PrimitiveType, Delegate> NumberParseFunctions = GetNumberParseMethods();

        /// <summary>
        /// Produces an invariant, round-trippable text form: null becomes an empty string, double
        /// and float use the "R" format, booleans are lowercase, and DateTime and DateTimeOffset
        /// are moved to UTC and written in the ISO 8601 "O" pattern. Everything else goes through
        /// Convert.ToString with the invariant culture, so output does not depend on the thread's
        /// culture.
        /// </summary>
        public static string ConvertToString(this object input)
        {
            if (input == null)
                return string.Empty;
            // Each as-cast to a nullable type matches only that exact boxed type, so a boxed float
            // is not caught by the double test.
            var doubleValue = input as double?;
            if (doubleValue.HasValue)
            {
                return doubleValue.Value.ToString("R", (IFormatProvider) NumberFormatInfo.InvariantInfo);
            }
            var floatValue = input as float?;
            if (floatValue.HasValue)
            {
                return floatValue.Value.ToString("R", (IFormatProvider) NumberFormatInfo.InvariantInfo);
            }
            var boolValue = input as bool?;
            if (boolValue.HasValue)
            {
                return boolValue.Value ? "true" : "false";
            }
            var dateTime = input as DateTime?;
            if (dateTime.HasValue)
            {
                // ToUniversalTime treats an Unspecified-kind value as local time, so such values
                // shift by the machine's offset before formatting.
                return dateTime.Value.ToUniversalTime().ToString("O", (IFormatProvider) DateTimeFormatInfo.InvariantInfo);
            }
            var dateTimeOffset = input as DateTimeOffset?;
            if (dateTimeOffset.HasValue)
            {
                return dateTimeOffset.Value.ToUniversalTime().ToString("O", (IFormatProvider) DateTimeFormatInfo.InvariantInfo);
            }
            return Convert.ToString(input, (IFormatProvider) CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns true with the value unchanged when the input already is T; null input gives
        /// false and default(T). Enum targets accept a member name or an Int32-convertible value;
        /// other targets are mapped to a PrimitiveType and converted by the non-generic TryConvert,
        /// whose boxed result is unboxed to T. Types with no primitive kind fail with default(T).
        /// </summary>
        public static bool TryConvert<T>(this object input, out T result)
        {
            if (input != null)
            {
                if (input is T t)
                {
                    result = t;
                    return true;
                }
            }
            else
            {
                result = default(T);
                return false;
            }
            var type = typeof(T);
            // The enum check must precede ToPrimitiveType, because an enum type reports its
            // underlying integer type code and would otherwise be parsed as a plain number without
            // any name lookup.
            if (type.IsEnum)
            {
                return TryConvertToEnum<T>(type, input, out result);
            }
            var primitiveType = type.ToPrimitiveType();
            if (primitiveType.HasValue)
            {
                var primitiveValue = TryConvert(primitiveType.Value, input);
                if (primitiveValue != null)
                {
                    // Nullable<T> targets work because ToPrimitiveType unwraps Nullable<> and a
                    // boxed value unboxes to its nullable form. The cast relies on each kind's
                    // converter returning exactly the CLR type that ToPrimitiveType mapped from T.
                    result = (T) primitiveValue;
                    return true;
                }
            }
            result = default;
            return false;
        }

        /// <summary>
        /// First tries the input, or an IStringify's ToString, as an exact case-sensitive member
        /// name, then converts the input to Int32 and wraps it with Enum.ToObject. For an enum with
        /// members Red and Blue, "Blue" matches by name, "1" and 1L reach Int32 1, and "blue" fails
        /// both the name test and the Int32 parse, returning false.
        /// </summary>
        private static bool TryConvertToEnum<T>(Type tType, object input, out T result)
        {
            var name = input as string ?? (input as IStringify)?.ToString();
            if ((name != null) && Enum.GetNames(tType).Contains(name))
            {
                result = (T)Enum.Parse(tType, name);
                return true;
            }
            var providedValue = TryConvert(PrimitiveType.Int32, input);
            if (providedValue == null)
            {
                result = default;
                return false;
            }
            result = (T)Enum.ToObject(tType, providedValue);
            return true;
        }

        /// <summary>
        /// Returns the converted value boxed as IComparable, or null when the input is null, empty
        /// or not convertible. Time yields total milliseconds as a long while TimeOfDay yields a
        /// TimeSpan; None always yields null, and a value outside the listed kinds throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static IComparable TryConvert(this PrimitiveType targetType, object input)
        {
            switch (targetType)
            {
                case PrimitiveType.None:
                    return null;
                case PrimitiveType.Boolean:
                    return TryConvertToBool(input);
                case PrimitiveType.Byte:
                    return TryConvertToNumber<byte>(input);
                case PrimitiveType.SByte:
                    return TryConvertToNumber<sbyte>(input);
                case PrimitiveType.Int16:
                    return TryConvertToNumber<short>(input);
                case PrimitiveType.Int32:
                    return TryConvertToNumber<int>(input);
                case PrimitiveType.Int64:
                    return TryConvertToNumber<long>(input);
                case PrimitiveType.UInt16:
                    return TryConvertToNumber<ushort>(input);
                case PrimitiveType.UInt32:
                    return TryConvertToNumber<uint>(input);
                case PrimitiveType.UInt64:
                    return TryConvertToNumber<ulong>(input);
                case PrimitiveType.Single:
                    return TryConvertToNumber<float>(input);
                case PrimitiveType.Double:
                    return TryConvertToNumber<double>(input);
                case PrimitiveType.Decimal:
                    return TryConvertToNumber<decimal>(input);
                case PrimitiveType.String:
                    return TryConvertToString(input);
                case PrimitiveType.DateTime:
                    return TryConvertToDateTime(input);
                case PrimitiveType.Date:
                    return TryConvertToDate(input);
                case PrimitiveType.Time:
                    return TryConvertTimeToMilliSeconds(input);
                case PrimitiveType.TimeOfDay:
                    return TryConvertToTimeSpan(input);
                case PrimitiveType.Guid:
                    return TryConvertToGuid(input);
                default:
                    throw new ArgumentOutOfRangeException(nameof(targetType), targetType, "Value for PrimitiveType not supported.");
            }
        }

        /// <summary>
        /// Null gives null, strings and IStringify values pass through as text, and values whose
        /// type code is Object are converted only when IsKnownType accepts them. DBNull gives null;
        /// primitive, DateTime and decimal values go to ConvertToString for the invariant form.
        /// </summary>
        private static IComparable TryConvertToString(object input)
        {
            if (input != null)
            {
                if (input is string s)
                    return s;
            }
            else
                return null;
            if (input is IStringify stringify)
                return stringify.ToString();
            switch (Type.GetTypeCode(input.GetType()))
            {
                case TypeCode.Object:
                    return IsKnownType(input) ? ConvertToString(input) : null;
                case TypeCode.DBNull:
                    return null;
                default:
                    return ConvertToString(input);
            }
        }

        /// <summary>
        /// Public counterpart with different edge cases: null and DBNull succeed with an empty
        /// string, and an unrecognised object type fails with result set to null. It has no
        /// IStringify branch, so such values reach only the type-code switch.
        /// </summary>
        public static bool TryConvertToString(this object input, out string result)
        {
            if (input != null)
            {
                if (input is string s)
                {
                    result = s;
                    return true;
                }
            }
            else
            {
                result = String.Empty;
                return true;
            }
            result = String.Empty;
            switch (Type.GetTypeCode(input.GetType()))
            {
                case TypeCode.Object:
                    if (IsKnownType(input))
                    {
                        result = ConvertToString(input);
                        return true;
                    }
                    result = null;
                    return false;
                case TypeCode.DBNull:
                    result = String.Empty;
                    return true;
                default:
                    result = ConvertToString(input);
                    return true;
            }
        }

        /// <summary>
        /// Names the only types with type code Object that the string converters pass to
        /// ConvertToString; any other object type is refused.
        /// </summary>
        private static bool IsKnownType(object value)
        {
            if (value is Guid || value is TimeSpan || value is DateTimeOffset || value is Version)
                return true;
            return false;
        }

        /// <summary>
        /// Throws ArgumentException unless T maps to a kind between SByte and Decimal, a range test
        /// that depends on those PrimitiveType values being contiguous. Null or empty string gives
        /// null and a T input is returned as is. Anything else is formatted with its own ToString,
        /// trimmed and reparsed, so a long 300 converted to byte gives null because byte.TryParse
        /// overflows, while a double 3 converted to int becomes "3" and then 3.
        /// </summary>
        public static T? TryConvertToNumber<T>(this object input) where T : struct, IComparable<T>, IComparable, IConvertible
        {
            var numberType = typeof(T).ToPrimitiveType();
            if (!numberType.HasValue || numberType.Value < PrimitiveType.SByte || numberType.Value > PrimitiveType.Decimal)
            {
                throw new ArgumentException("T is not a number.");
            }
            if (input == null || IsEmpty(input))
                return null;
            if (input is T t)
                return t;
            var str = input.ToString().Trim();
            // A "0x" prefix anywhere in the text selects hexadecimal parsing; the search ignores
            // case, so "0X1F" qualifies too.
            var hexPos = str.IndexOf("0x", StringComparison.OrdinalIgnoreCase);
            if (hexPos < 0)
                return TryConvertToNumber<T>(numberType.Value, str, hexPos);
            var fullName = typeof(T).FullName;
            // Floating-point and decimal TryParse throw ArgumentException for hexadecimal number
            // styles, so hex text for these kinds is read as Int64 and then converted: "0x1F"
            // becomes 31 as a double.
            if (fullName == "System.Decimal" || fullName == "System.Single" || fullName == "System.Double")
            {
                var rawValue = TryConvertToNumber<long>(PrimitiveType.Int64, str, hexPos);
                return rawValue.HasValue ? (T?)Convert.ChangeType(rawValue.Value, typeof(T), CultureInfo.InvariantCulture) : null;
            }
            return TryConvertToNumber<T>(numberType.Value, str, hexPos);
        }

        /// <summary>
        /// The caller must pass a kind that has an entry in NumberParseFunctions and matches T, or
        /// the dictionary lookup or the delegate cast throws.
        /// </summary>
        private static T? TryConvertToNumber<T>(PrimitiveType toType, string str, int hexPos) where T : struct, IComparable<T>, IConvertible
        {
            if (hexPos >= 0)
            {
                // Drops the two prefix characters; a minus written before the prefix stays at the
                // start of the string.
                str = str.Remove(hexPos, 2);
            }
            var parseMethod = (TryParseFunc<T>)NumberParseFunctions[toType];
            if (hexPos >= 0)
            {
                var isNegative = str.StartsWith("-", StringComparison.OrdinalIgnoreCase);
                // A leading minus is stripped only when it stood before "0x", as in "-0x10", which
                // leaves "10" to parse as 16. Text such as "0x-10" keeps its minus and fails the
                // hexadecimal parse.
                if ((isNegative && hexPos > 0) && (str.Length > 1))
                {
                    str = str.Substring(1).TrimStart();
                }
                // HexNumber allows surrounding white space and hex digits only, with no sign.
                if (!parseMethod(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result))
                    return null;
                if (!isNegative)
                    return result;
                // Negation goes through text: the positive result is printed in decimal with a
                // minus prefix and parsed again as Integer, so "-0x10" ends as -16, while unsigned
                // kinds fail this second parse and return null.
                if (parseMethod("-" + result.ToString(CultureInfo.InvariantCulture), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out result))
                    return result;
                return null;
            }
            // Integral kinds accept only an optional sign and digits with surrounding white space,
            // so "1.5" and "1,000" fail; the floating kinds use Float, which adds a decimal point
            // and exponent, so "1e3" parses as 1000, but thousands separators are still rejected.
            var numberStyles = NumberStyles.Integer;
            switch (toType)
            {
                case PrimitiveType.Double:
                case PrimitiveType.Decimal:
                case PrimitiveType.Single:
                    numberStyles = NumberStyles.Float;
                    break;
            }
            if (parseMethod(str, numberStyles, CultureInfo.InvariantCulture, out var parsedNumber))
                return parsedNumber;
            return null;
        }

        /// <summary>
        /// Booleans pass through; the listed numeric types map to true only when greater than zero,
        /// so 0 and -1 both give false. Strings and IStringify values go to TryParseBoolean; null,
        /// an empty string and any other type give null.
        /// </summary>
        public static bool? TryConvertToBool(this object input)
        {
            if (input == null || IsEmpty(input))
                return null;
            var boolValue = input as bool?;
            if (boolValue.HasValue)
            {
                return boolValue.Value;
            }
            var intValue = input as int?;
            if (intValue.HasValue)
            {
                return intValue.Value > 0;
            }
            var longValue = input as long?;
            if (longValue.HasValue)
            {
                return longValue.Value > 0L;
            }
            var text = input as string;
            if (text != null)
            {
                return TryParseBoolean(text);
            }
            var stringifiable = input as IStringify;
            if (stringifiable != null)
            {
                return TryParseBoolean(stringifiable.ToString());
            }
            var sbyteValue = input as sbyte?;
            if (sbyteValue.HasValue)
            {
                return sbyteValue.Value > 0;
            }
            var byteValue = input as byte?;
            if (byteValue.HasValue)
            {
                return byteValue.Value > 0;
            }
            var shortValue = input as short?;
            if (shortValue.HasValue)
            {
                return shortValue.Value > 0;
            }
            var ushortValue = input as ushort?;
            if (ushortValue.HasValue)
            {
                return ushortValue.Value > 0;
            }
            var uintValue = input as uint?;
            if (uintValue.HasValue)
            {
                return uintValue.Value > 0U;
            }
            var ulongValue = input as ulong?;
            if (ulongValue.HasValue)
            {
                return ulongValue.Value > 0UL;
            }
            var doubleValue = input as double?;
            if (doubleValue.HasValue)
            {
                return doubleValue.Value > 0.0;
            }
            var floatValue = input as float?;
            if (floatValue.HasValue)
            {
                return floatValue.Value > 0.0;
            }
            var decimalValue = input as decimal?;
            if (decimalValue.HasValue)
            {
                return decimalValue.Value > 0M;
            }

            return null;
        }

        /// <summary>
        /// Accepts "true" or "false" in any letter case with surrounding white space, then an
        /// invariant Int32 where positive means true, so "2" is true, "0" and "-3" are false, and
        /// "yes" gives null.
        /// </summary>
        private static bool? TryParseBoolean(string input)
        {
            if (bool.TryParse(input, out var result))
            {
                return result;
            }
            if (int.TryParse(input, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out var num))
            {
                return num > 0;
            }
            return null;
        }

        /// <summary>
        /// DateTime values pass through and a DateTimeOffset gives its clock time without the
        /// offset. Other values are formatted with ToString and tried against the exact round-trip
        /// "O" pattern first, then against the general invariant parser; null, empty or unparsable
        /// input gives null.
        /// </summary>
        public static DateTime? TryConvertToDateTime(object value)
        {
            if (value == null || IsEmpty(value))
            {
                return null;
            }
            if (value is DateTime dateTime)
            {
                return dateTime;
            }
            if (value is DateTimeOffset dateTimeOffset)
            {
                return dateTimeOffset.DateTime;
            }
            var str = value.ToString();
            if (DateTime.TryParseExact(str, "O", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dateTime))
            {
                return dateTime;
            }
            if (DateTime.TryParse(str, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dateTime))
            {
                return dateTime;
            }
            return null;
        }

        /// <summary>
        /// Handles DateTime, DateTimeOffset and "O" text like TryConvertToDateTime, but in place of
        /// the general parser it accepts only the month-first patterns MM/dd/yyyy and MM/dd/yyyy
        /// HH:mm:ss. Any time of day in the input is kept rather than cut to midnight.
        /// </summary>
        public static DateTime? TryConvertToDate(object value)
        {
            if (value == null || IsEmpty(value))
            {
                return null;
            }
            if (value is DateTime dateTime)
            {
                return dateTime;
            }
            var dateTimeOffset = value as DateTimeOffset?;
            if (dateTimeOffset.HasValue)
            {
                return dateTimeOffset.Value.DateTime;
            }
            var str = value.ToString();
            if (DateTime.TryParseExact(str, "O", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dateTime))
            {
                return dateTime;
            }
            if (DateTime.TryParseExact(str, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                return dateTime;
            }
            return
                DateTime.TryParseExact(str, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime)
                    ? dateTime
                    : (DateTime?) null;
        }

        /// <summary>
        /// TimeSpan values pass through; others are formatted and read by the invariant TimeSpan
        /// parser, so "1.02:03:04" gives one day, two hours, three minutes and four seconds, and
        /// "5" gives five days.
        /// </summary>
        public static TimeSpan? TryConvertToTimeSpan(this object value)
        {
            if (value == null || IsEmpty(value))
            {
                return null;
            }
            if (value is TimeSpan timeSpan1)
            {
                return timeSpan1;
            }
            if (TimeSpan.TryParse(value.ToString(), CultureInfo.InvariantCulture, out var timeSpan))
            {
                return timeSpan;
            }
            return null;
        }

        /// <summary>
        /// Renders a Time value, taken as milliseconds from TryConvertTimeToMilliSeconds, as
        /// hh:mm:ss.fff, with a day count and a space in front when the day part is non-zero.
        /// Negative spans are first normalised so only the day count is negative: -1500 ms becomes
        /// "-1 23:59:58.500", which TryConvertToTimeSpanMilliseconds reads back as -1500.
        /// Inconvertible input gives null.
        /// </summary>
        public static string TryConvertTimeToTimeSpanString(this object value)
        {
            var timeMilliseconds = TryConvertTimeToMilliSeconds(value);
            if (timeMilliseconds == null)
            {
                return null;
            }
            var (days, timeSpan) = AdjustNegativeTimeSpanToDays(TimeSpan.FromMilliseconds(timeMilliseconds.Value));
            if (days == 0)
            {
                // For example 3723004 ms prints as "01:02:03.004".
                return string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}.{3:D3}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
            }
            // For example 90061001 ms has one day, one hour, one minute, one second and one
            // millisecond and prints as "1 01:01:01.001".
            return string.Format(CultureInfo.InvariantCulture, "{0:D} {1:D2}:{2:D2}:{3:D2}.{4:D3}", days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
        }

        /// <summary>
        /// Borrows across units so that hours, minutes, seconds and milliseconds become
        /// non-negative while the total stays the same. For -1500 ms the parts are 0 d, 0 h, 0 min,
        /// -1 s and -500 ms; borrowing gives 500 ms and -2 s, then 58 s and -1 min, then 59 min and
        /// -1 h, then 23 h and -1 day. Positive spans pass through unchanged.
        /// </summary>
        private static (int Days, TimeSpan Time) AdjustNegativeTimeSpanToDays(TimeSpan timeSpan)
        {
            var days = timeSpan.Days;
            var hours = timeSpan.Hours;
            var minutes = timeSpan.Minutes;
            var seconds = timeSpan.Seconds;
            var milliseconds = timeSpan.Milliseconds;
            if (milliseconds < 0)
            {
                seconds--;
                milliseconds = 1000 + milliseconds;
            }
            if (seconds < 0)
            {
                minutes--;
                seconds = 60 + seconds;
            }
            if (minutes < 0)
            {
                hours--;
                minutes = 60 + minutes;
            }
            if (hours < 0)
            {
                days--;
                hours = 24 + hours;
            }
            return (Days: days, Time: new TimeSpan(0, hours, minutes, seconds, milliseconds));
        }

        /// <summary>
        /// Produces a signed total in milliseconds: a long is taken as is, a string holding an
        /// invariant Int64 is read as milliseconds, and any other value is formatted with the
        /// invariant culture and parsed as a time span. Null or empty string gives null.
        /// </summary>
        public static long? TryConvertTimeToMilliSeconds(this object value)
        {
            if (value == null || IsEmpty(value))
            {
                return null;
            }
            switch (value)
            {
                case long num:
                    return num;
                // A numeric string counts as milliseconds before any time-span parsing, so "1500"
                // yields 1500 and is not read as 1500 days.
                case string strValue when long.TryParse(strValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out var parsed):
                    return parsed;
                default:
                    var str = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return str != null ? TryConvertToTimeSpanMilliseconds(str) : null;
            }
        }

        /// <summary>
        /// Guid values pass through; other values are formatted and handed to Guid.TryParse.
        /// </summary>
        public static Guid? TryConvertToGuid(object value)
        {
            if (value == null || IsEmpty(value))
            {
                return null;
            }
            if (value is Guid guid1)
            {
                return guid1;
            }
            if (Guid.TryParse(value.ToString(), out var guid))
            {
                return guid;
            }
            return null;
        }

        /// <summary>
        /// Only null and a zero-length string count as empty; white space and every non-string
        /// value are not empty.
        /// </summary>
        public static bool IsEmpty(this object value)
        {
            if (value == null)
            {
                return true;
            }

            var str = value as string;
            return (str != null) && (str.Length == 0);
        }

        /// <summary>
        /// Maps a CLR type to its primitive kind, unwrapping Nullable&lt;&gt; first. The final cast
        /// reinterprets the TypeCode number as a PrimitiveType, so Int32 maps to
        /// PrimitiveType.Int32 and DateTime to PrimitiveType.DateTime only as long as both enums
        /// share those values; Date and Time are never produced. Char, DBNull and Empty give null,
        /// and Object-coded types give null except TimeSpan and Guid.
        /// </summary>
        public static PrimitiveType? ToPrimitiveType(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (type.GetTypeInfo().IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
                type = type.GetGenericArguments()[0];
            // An enum type reports its underlying integer code here, so enum types map to a
            // numeric kind such as Int32.
            var typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                case TypeCode.Char:
                    return null;
                default:
                    if (type.FullName == "System.TimeSpan")
                        return PrimitiveType.TimeOfDay;
                    if (type.FullName == "System.Guid")
                        return PrimitiveType.Guid;
                    if (typeCode == TypeCode.Object)
                        return null;
                    return (PrimitiveType)typeCode;
            }
        }

        /// <summary>
        /// Materialises the expansion at once, so range and format errors from string input are
        /// thrown from this call.
        /// </summary>
        public static IList<EnumValueDefinition> ConvertToEnumValueDefinitions(EnumDefinition enumDefinition, object value)
        {
            return EnumerateEnumValueDefinitions(enumDefinition, value).ToList();
        }

        /// <summary>
        /// Returns each matched definition's raw Value, not the form converted to the definition's
        /// kind.
        /// </summary>
        public static IList<object> ConvertToEnumValues(EnumDefinition enumDefinition, object value)
        {
            return EnumerateEnumValueDefinitions(enumDefinition, value).Select(e => e.Value).ToList();
        }

        /// <summary>
        /// Null and an unmatched single value give an empty sequence; unmatched elements of a list
        /// or string are dropped. The string case must precede IEnumerable, because a string is
        /// itself an enumerable of characters.
        /// </summary>
        private static IEnumerable<EnumValueDefinition> EnumerateEnumValueDefinitions(EnumDefinition enumDefinition, object value)
        {
            if (enumDefinition == null)
                throw new ArgumentNullException(nameof(enumDefinition));
            if (value == null)
                return Enumerable.Empty<EnumValueDefinition>();
            switch (value)
            {
                case string str:
                    return ToEnumValueDefinitions(enumDefinition, ExtractEnumValuesFromString(str));
                case IEnumerable enumerable:
                    return ToEnumValueDefinitions(enumDefinition, enumerable);
                default:
                    var definition = GetEnumValueDefinition(enumDefinition, value);
                    if (definition == null)
                        return Enumerable.Empty<EnumValueDefinition>();
                    IEnumerable<EnumValueDefinition> definitions = new[] { definition };
                    return definitions;
            }
        }

        /// <summary>
        /// Lazily splits a comma-separated list with EnumerateSubstring and trims each part. A part
        /// containing ".." is an inclusive integer range, so "1, 3..5, Red" yields "1", 3, 4, 5 and
        /// "Red", and a range whose start exceeds its end yields nothing. Plain parts stay strings
        /// and are matched later by name or by converted value.
        /// </summary>
        private static IEnumerable ExtractEnumValuesFromString(string enumValues)
        {
            foreach (var value in enumValues.EnumerateSubstring(',', true).Select(s => s.Trim()))
            {
                var index = value.IndexOf("..", StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                {
                    yield return value;
                }
                else
                {
                    // A range with nothing before ".." raises FormatException; bounds that do not
                    // convert to int raise NotSupportedException below.
                    if (index == 0 || index >= value.Length - 1)
                    {
                        throw new FormatException("Invalid range format.");
                    }
                    var start = value.Substring(0, index);
                    var strEnd = value.Substring(index + "..".Length);
                    // Bounds go through TryConvert<int>, so hexadecimal bounds such as "0x1..0x3"
                    // are accepted too.
                    if (!TryConvert(start, out int startIndex) || !TryConvert(strEnd, out int endIndex))
                    {
                        throw new NotSupportedException("Non integer index is not supported.");
                    }
                    for (var i = startIndex; i <= endIndex; i++)
                        yield return i;
                }
            }
        }

        /// <summary>
        /// OfType&lt;object&gt; skips null elements; each remaining element is looked up on its own
        /// and misses are filtered out. The sequence is lazy and repeats the lookups each time it
        /// is enumerated.
        /// </summary>
        private static IEnumerable<EnumValueDefinition> ToEnumValueDefinitions(EnumDefinition enumDefinition, IEnumerable values)
        {
            return values.OfType<object>().Select(value => GetEnumValueDefinition(enumDefinition, value)).Where(value => value != null);
        }

        /// <summary>
        /// When propertyType is a PrimitiveType name (matched case-sensitively), the input is
        /// converted to that kind; any other name is used as an enum definition key in the store.
        /// Success means a non-null converted value, reported together with the kind used.
        /// </summary>
        public static ValueConversionResult ConvertToPrimitiveOrEnum(string propertyType, IEnumDefinitionStore enumDefinitionStore, object input)
        {
            if (propertyType == null)
                throw new ArgumentNullException(nameof(propertyType));
            if (enumDefinitionStore == null)
                throw new ArgumentNullException(nameof(enumDefinitionStore));
            if (!Enum.TryParse(propertyType, out PrimitiveType type))
            {
                return ConvertToEnumCore(propertyType, enumDefinitionStore, input);
            }
            var convertedValue = TryConvert(type, input);
            return new ValueConversionResult(convertedValue != null, type, convertedValue);
        }

        /// <summary>
        /// Converts the input to the widest kind of its family, as given by ToSuperType. For the
        /// Int64 family a failed conversion is retried as UInt64, so "18446744073709551615" given
        /// for a UInt32 type still succeeds as a ulong. Kinds that have no super type fail with a
        /// null value.
        /// </summary>
        public static bool TryConvertToSuperType(PrimitiveType type, object input, out object value)
        {
            var superType = ToSuperType(type);
            if (superType == PrimitiveType.None)
            {
                value = null;
                return false;
            }
            value = TryConvert(superType, input);
            if ((value == null) && (superType == PrimitiveType.Int64))
            {
                superType = PrimitiveType.UInt64;
            }
            // Runs on every path past the None check, using the possibly switched kind; this
            // result decides the return value.
            value = TryConvert(superType, input);
            return value != null;
        }

        /// <summary>
        /// Small signed and unsigned integers widen to Int64 and every floating or decimal kind to
        /// Double; the other listed kinds map to themselves, and anything else, including None,
        /// gives None.
        /// </summary>
        public static PrimitiveType ToSuperType(PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.SByte:
                case PrimitiveType.Byte:
                case PrimitiveType.Int16:
                case PrimitiveType.Int32:
                case PrimitiveType.UInt16:
                case PrimitiveType.UInt32:
                    return PrimitiveType.Int64;
                case PrimitiveType.Single:
                case PrimitiveType.Double:
                case PrimitiveType.Decimal:
                    return PrimitiveType.Double;
                case PrimitiveType.Boolean:
                case PrimitiveType.Int64:
                case PrimitiveType.UInt64:
                case PrimitiveType.String:
                case PrimitiveType.Time:
                case PrimitiveType.DateTime:
                case PrimitiveType.Date:
                case PrimitiveType.TimeOfDay:
                case PrimitiveType.Guid:
                    return type;
                default:
                    return PrimitiveType.None;
            }
        }

        /// <summary>
        /// Always treats propertyType as an enum definition key, even when it equals a
        /// PrimitiveType name.
        /// </summary>
        public static ValueConversionResult ConvertToEnum(string propertyType, IEnumDefinitionStore enumDefinitionStore, object input)
        {
            if (propertyType == null)
                throw new ArgumentNullException(nameof(propertyType));
            if (enumDefinitionStore == null)
                throw new ArgumentNullException(nameof(enumDefinitionStore));
            return ConvertToEnumCore(propertyType, enumDefinitionStore, input);
        }

        /// <summary>
        /// An unknown key yields a failed result with no value type; otherwise the value type is
        /// the kind of the definition's values even when no member matched.
        /// </summary>
        private static ValueConversionResult ConvertToEnumCore(string propertyType, IEnumDefinitionStore enumDefinitionStore, object input)
        {
            object convertedValue;
            PrimitiveType? enumValueType;
            var enumDefinition = enumDefinitionStore.GetEnumDefinition(propertyType);
            if (enumDefinition == null)
            {
                enumValueType = null;
                convertedValue = null;
            }
            else
            {
                convertedValue = ConvertToEnumValue(enumDefinition, input, out var type);
                enumValueType = type;
            }
            return new ValueConversionResult(convertedValue != null, enumValueType, convertedValue);
        }

        /// <summary>
        /// Returns the matching member's value converted to the definition's kind, or null when
        /// nothing matches; type receives that kind either way.
        /// </summary>
        public static object ConvertToEnumValue(EnumDefinition enumDefinition, object providedValue, out PrimitiveType type)
        {
            var (_, value, primitiveType) = GetEnumValueInfo(enumDefinition, providedValue);
            type = primitiveType;
            return value;
        }

        public static EnumValueDefinition GetEnumValueDefinition(EnumDefinition enumDefinition, object providedValue)
        {
            return GetEnumValueInfo(enumDefinition, providedValue).Item1;
        }

        /// <summary>
        /// Requires at least one member and a non-null first value, whose CLR type fixes the kind
        /// used for all comparisons, for example Int32 when that value is a boxed int. A null
        /// input, or one whose type has no primitive kind, returns no match instead of throwing.
        /// Enum inputs match by member name only; other inputs match by their string form as a name
        /// and by their conversion to the definition's kind.
        /// </summary>
        private static (EnumValueDefinition, object, PrimitiveType) GetEnumValueInfo(EnumDefinition enumDefinition, object providedValue)
        {
            if (enumDefinition == null)
                throw new ArgumentNullException(nameof(enumDefinition));
            if ((enumDefinition.ValueDefinitions.Count == 0) || (enumDefinition.ValueDefinitions[0].Value == null))
                throw new ArgumentException("EnumDefinition with zero value definitions and values with null are not supported.", nameof(enumDefinition));
            // The first value was checked for null above, so First always returns the first
            // member.
            var primitiveValueType = enumDefinition.ValueDefinitions.First(d => d.Value != null).Value.GetType().ToPrimitiveType();
            if (!primitiveValueType.HasValue)
                throw new ArgumentException("EnumType value must be of type boolean, number or string.", nameof(enumDefinition));
            var primitiveType = primitiveValueType.Value;
            var providedValueType = providedValue?.GetType();
            if ((providedValueType == null) || !providedValueType.ToPrimitiveType().HasValue)
                return (null, null, primitiveType);
            string name;
            object convertedInput;
            if (providedValueType.IsEnum)
            {
                name = providedValue.ToString();
                convertedInput = null;
            }
            else
            {
                name = providedValue as string;
                // A string such as "2" serves both as a candidate name and, converted, as
                // candidate value 2; a number gives only a value.
                convertedInput = TryConvert(primitiveType, providedValue);
                if ((name == null) && (convertedInput == null))
                    return (null, null, primitiveType);
            }
            var (enumValueDefinition, enumValue) = GetEnumValue(enumDefinition, name, primitiveType, convertedInput);
            return (enumValueDefinition, enumValue, primitiveType);
        }

        /// <summary>
        /// Scans members in order, converting each value to the common kind. A case-insensitive
        /// name match ends the scan at once, while a value match ends it only when no name was
        /// given, so a later name match can replace it: with members A = 1 and "1" = 5, input "1"
        /// first matches A by value and then returns 5 through the name "1". When a name was given
        /// but never matched, the last value match wins.
        /// </summary>
        private static(EnumValueDefinition, object) GetEnumValue(EnumDefinition enumDefinition, string name, PrimitiveType type, object convertedInput)
        {
            object enumValue = null;
            EnumValueDefinition enumValueDefinition = null;
            foreach (var d in enumDefinition.ValueDefinitions)
            {
                var enumComparableValue = TryConvert(type, d.Value);
                if ((name != null) && name.Equals(d.Name, StringComparison.OrdinalIgnoreCase))
                {
                    enumValueDefinition = d;
                    enumValue = enumComparableValue;
                    break;
                }
                if ((convertedInput != null) && Equals(enumComparableValue, convertedInput))
                {
                    enumValueDefinition = d;
                    enumValue = enumComparableValue;
                    if (name == null)
                        break;
                }
            }
            return (enumValueDefinition, enumValue);
        }

        /// <summary>
        /// Tries the invariant TimeSpan parser first, then exact patterns with a space between days
        /// and time, as written by TryConvertTimeToTimeSpanString. In the exact patterns a leading
        /// minus negates only the day count, so "-1 23:59:58.500" becomes -1 day plus 23:59:58.500,
        /// which is -1500 ms. Returns null when no pattern fits.
        /// </summary>
        private static long? TryConvertToTimeSpanMilliseconds(string strValue)
        {
            int sign = 1;
            if (TimeSpan.TryParse(strValue, CultureInfo.InvariantCulture, out var timeSpan))
                return (long) timeSpan.TotalMilliseconds;
            if (strValue.StartsWith("-", StringComparison.Ordinal))
            {
                strValue = strValue.Remove(0, 1);
                sign = -1;
            }
            if (TimeSpan.TryParseExact(strValue, @"d\ hh\:mm\:ss", CultureInfo.InvariantCulture,
                out timeSpan))
                return (long) new TimeSpan(timeSpan.Days*sign, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds)
                    .TotalMilliseconds;
            if (TimeSpan.TryParseExact(strValue, @"d\ hh\:mm\:ss\.fff", CultureInfo.InvariantCulture,
                out timeSpan))
                return (long) new TimeSpan(
                        timeSpan.Days*sign, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds)
                    .TotalMilliseconds;
            return null;
        }
    }
}
