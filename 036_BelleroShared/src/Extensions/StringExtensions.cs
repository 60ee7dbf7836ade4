using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Parsing and trimming helpers over strings. Numbers, dates and booleans are read with the
    /// invariant culture, so the result never depends on the machine's regional settings; a null
    /// or unparsable text fails instead of throwing.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Separator between the elements of a full name, e.g. "Parent.Child".
        /// </summary>
        private const char ElementSeparator = '.';

        /// <summary>
        /// Case-sensitive: the text must match a member name (or an integer value) of the enum.
        /// </summary>
        public static bool TryParseToEnum<TEnum>(this string value, out TEnum result) where TEnum : struct
        {
            return Enum.TryParse(value, false, out result);
        }

        public static TEnum TryParseToEnumOrDefault<TEnum>(this string value, TEnum defaultValue) where TEnum : struct
        {
            return TryParseToEnum(value, out TEnum result) ? result : defaultValue;
        }

        public static bool TryParseToInt32(this string value, out int result)
        {
            return int.TryParse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out result);
        }

        public static int TryParseToInt32OrDefault(this string value, int defaultValue = 0)
        {
            return TryParseToInt32(value, out var result) ? result : defaultValue;
        }

        public static bool TryParseToInt64(this string value, out long result)
        {
            return long.TryParse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out result);
        }

        public static long TryParseToInt64OrDefault(this string value, long defaultValue = 0)
        {
            return TryParseToInt64(value, out var result) ? result : defaultValue;
        }

        public static bool TryParseToUInt32(this string value, out uint result)
        {
            return uint.TryParse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out result);
        }

        public static uint TryParseToUInt32OrDefault(this string value, uint defaultValue = 0)
        {
            return TryParseToUInt32(value, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// The result is only written when the text parses; otherwise it keeps its value.
        /// </summary>
        public static bool TryParseToUInt16(this string value, ref ushort result)
        {
            if (!ushort.TryParse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out var parsed))
            {
                return false;
            }

            result = parsed;
            return true;
        }

        public static ushort TryParseToUInt16OrDefault(this string value, ushort defaultValue = 0)
        {
            return ushort.TryParse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out var result) ? result : defaultValue;
        }

        public static bool TryParseToByte(this string value, out byte result)
        {
            return byte.TryParse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out result);
        }

        public static bool TryParseToSingle(this string value, out float result)
        {
            return float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out result);
        }

        public static bool TryParseToDouble(this string value, out double result)
        {
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Accepts "true" and "false" in any letter case.
        /// </summary>
        public static bool TryParseToBoolean(this string value, out bool result)
        {
            return bool.TryParse(value, out result);
        }

        /// <summary>
        /// Reads the round-trip "O" form first (keeping its kind) and then any invariant-culture
        /// date and time text.
        /// </summary>
        public static bool TryParseToDateTime(this string value, out DateTime result)
        {
            return DateTime.TryParseExact(value, "O", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind, out result)
                   || DateTime.TryParse(value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result);
        }

        public static bool TryParseToDateTimeOffset(this string value, out DateTimeOffset result)
        {
            return DateTimeOffset.TryParseExact(value, "O", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result)
                   || DateTimeOffset.TryParse(value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// Reads a Guid as the database stores it (upper-case "D" form); the other Guid text forms
        /// are accepted too.
        /// </summary>
        public static bool TryParseToGuidFromDbString(this string value, out Guid result)
        {
            return Guid.TryParse(value, out result);
        }

        public static string RemoveIfStartsWith(this string value, string prefix, StringComparison comparisonType = StringComparison.Ordinal)
        {
            if (value == null || string.IsNullOrEmpty(prefix) || !value.StartsWith(prefix, comparisonType))
            {
                return value;
            }

            return value.Substring(prefix.Length);
        }

        public static string RemoveIfEndsWith(this string value, string suffix, StringComparison comparisonType = StringComparison.Ordinal)
        {
            if (value == null || string.IsNullOrEmpty(suffix) || !value.EndsWith(suffix, comparisonType))
            {
                return value;
            }

            return value.Substring(0, value.Length - suffix.Length);
        }

        /// <summary>
        /// The trailing digits of the text as a number, used for natural sorting: "Screen10"
        /// gives 10 and "E123" gives 123. Text without trailing digits gives 0.
        /// </summary>
        public static double NumericPart(this string value)
        {
            var start = GetTrailingDigitsStart(value);
            if (value == null || start == value.Length)
            {
                return 0;
            }

            return double.Parse(value.Substring(start), NumberStyles.None, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// The text without its trailing digits, used for natural sorting: "Screen10" gives
        /// "Screen".
        /// </summary>
        public static string TextPart(this string value)
        {
            return value?.Substring(0, GetTrailingDigitsStart(value));
        }

        private static int GetTrailingDigitsStart(string value)
        {
            if (value == null)
            {
                return 0;
            }

            var start = value.Length;
            while (start > 0 && value[start - 1] >= '0' && value[start - 1] <= '9')
            {
                start--;
            }

            return start;
        }

        /// <summary>
        /// The first element of a full name: "Array[1].Member" gives "Array[1]". A name without
        /// separator is returned whole.
        /// </summary>
        public static string GetFirstElement(this string value)
        {
            var index = value?.IndexOf(ElementSeparator) ?? -1;
            return index < 0 ? value : value.Substring(0, index);
        }

        /// <summary>
        /// Turns a plain search text into a "contains" wildcard pattern: "abc" gives "*abc*".
        /// </summary>
        public static string ToWildCharFilterString(this string value)
        {
            if (value == null)
            {
                return null;
            }

            if (!value.StartsWith("*", StringComparison.Ordinal))
            {
                value = "*" + value;
            }

            if (value.Length == 1 || !value.EndsWith("*", StringComparison.Ordinal))
            {
                value += "*";
            }

            return value;
        }

        /// <summary>
        /// The SHA-256 hash of the UTF-8 text as lower-case hexadecimal; null stays null.
        /// </summary>
        public static string GenerateHashHexString(this string value)
        {
            if (value == null)
            {
                return null;
            }

            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }
    }
}
