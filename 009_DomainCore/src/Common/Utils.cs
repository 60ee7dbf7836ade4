/*
 * Helpers for database text and variable types, grouped in one static class. One group converts
 * GUID collections to and from comma-separated uppercase text. Another quotes and escapes strings
 * for SQL or brace-sensitive text. A third swaps the $ and @ characters only outside quoted spans.
 * The last maps variable type names to their minimum and maximum values and checks a range against
 * them.
 */
namespace Domain.Core.Common
{
    using ValidationSystem;
    using PropertySystem;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Bellero.Shared;
    using Bellero.Shared.Extensions;

    /// <summary>
    /// Utility class.
    /// </summary>
    public static class Utils
    {
        #region Fields
        /// <summary>
        /// Length of a GUID in ToString() form, 32 hex digits plus four hyphens; the id list
        /// parsing and buffer sizing all depend on it.
        /// </summary>
        private const int GuidLength = 36;
        #endregion

        /// <summary>
        /// Joins ids with commas and no spaces, giving a null result for null or empty input. Two
        /// ids give 36+1+36 = 73 characters, the 2 × 37 buffer less one.
        /// </summary>
        public static string ConvertIdsToDbString(ICollection<Guid> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return null;
            }

            var sb = new StringBuilder(ids.Count * (GuidLength + 1));
            var isFirst = true;
            foreach (var id in ids)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sb.Append(',');
                }

                sb.Append(id.ToDbString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads fixed 36-character slices every 37 characters, so the separator character is never
        /// checked. Input of length 73 parses at i = 0 and i = 37 and stops at i = 74, since 74 +
        /// 36 &gt; 73. Malformed slices make Guid.Parse throw FormatException.
        /// </summary>
        public static IList<Guid> ConvertStringToIds(this string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return null;
            }

            if (ids.Length == GuidLength)
            {
                return new List<Guid>
                       {
                           Guid.Parse(ids)
                       };
            }

            var returnIds = new List<Guid>((int)Math.Ceiling(ids.Length / (double)(GuidLength + 1)));
            for (var i = 0; (i + GuidLength) <= ids.Length; i += GuidLength + 1)
            {
                returnIds.Add(Guid.Parse(ids.Substring(i, GuidLength)));
            }

            return returnIds;
        }

        /// <summary>
        /// Takes a sequence and returns a comma separated string with each item wrapped in quotes.
        /// </summary>
        /// <param name="ids">List of ids to be converted</param>
        /// <returns>Comma seperated string</returns>
        public static string ToDbDelimitedStringWrappedInQuotes(this IEnumerable<Guid> ids)
        {
            if (ids == null)
            {
                throw Exceptions.ArgumentNull("ids");
            }

            // Each GUID becomes its uppercase form before being quoted by the string overload.
            return Utils.ToDbDelimitedStringWrappedInQuotes(ids.Select(id => id.ToDbString()));
        }
        
        /// <summary>
        /// Converts a string to a mysql db valid string
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <returns>A valid mysql db string</returns>
        public static string ToDbString(this string input)
        {
            // For example, O'Neil becomes O''Neil; null stays null.
            return input?.Replace("'", "''");   // Replace single quotes with two single quotes in SQL.
        }

        /// <summary>
        /// Handling SqLite specific special characters such as { and }
        /// </summary>
        /// <param name="input">Original string</param>
        /// <returns>A formatted string that can be inserted in SqLite</returns>
        public static string EscapeSqLiteSpecialCharacters(this string input)
        {
            // For example, "{a}" becomes "{{a}}"; null becomes an empty string, not null.
            return input?.Replace("{", "{{").Replace("}", "}}") ?? string.Empty;
        }

        /// <summary>
        /// Takes a sequence and returns a comma separated string with each item wrapped in quotes.
        /// </summary>
        /// <param name="strings">List of strings to be converted</param>
        /// <returns>Comma seperated string</returns>
        public static string ToDbDelimitedStringWrappedInQuotes(this IEnumerable<string> strings)
        {
            if (strings == null)
            {
                throw Exceptions.ArgumentNull("strings");
            }

            // A single enumerator is used, so the sequence is read once, and the first item is
            // handled separately to avoid a leading separator.
            using (var enumerator = strings.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return string.Empty;
                }

                var result = Bellero.Shared.StringBuilderCache.Acquire();
                if (strings is ICollection<string> collection)
                {
                    // Sizes for one quoted GUID plus a comma per item when the count is known
                    // without enumerating.
                    result.EnsureCapacity(collection.Count * (GuidLength + "''".Length + 1));
                }

                result.Append('\'');
                if (enumerator.Current != null)
                {
                    result.Append(enumerator.Current.ToDbString());
                }

                while (enumerator.MoveNext())
                {
                    result.Append("','");
                    if (enumerator.Current != null)
                    {
                        result.Append(enumerator.Current.ToDbString());
                    }
                }

                result.Append('\'');
                // The builder came from StringBuilderCache.Acquire and is handed back here as the
                // text is taken.
                return Bellero.Shared.StringBuilderCache.GetStringAndRelease(result);
            }
        }

        /// <summary>
        /// Converts a guid to its Upper case mysql db representation.
        /// </summary>
        /// <param name="id">The guid.</param>
        public static string ToDbString(this Guid id)
        {
            // Guid.ToString() gives the 36-character hyphenated form, which ConvertStringToIds
            // expects.
            return id.ToString().ToUpperInvariant();
        }

        public static Guid? CheckScreenId(ObjectType objectType, Guid? screenId, Guid? objectId)
        {
            // Screen elements must name their screen. Screens, contents and master screens fall
            // back to their own objectId when no screenId is given. Every other type gets null.
            if (objectType.IsScreenElementType())
            {
                if (!screenId.HasValue)
                {
                    throw Exceptions.ArgumentNull("screenId", "ScreenId is required.");
                }

                return screenId;
            }

            if (objectType == ObjectType.Screen || objectType == ObjectType.Content || objectType == ObjectType.MasterScreen)
            {
                // When both screenId and objectId are null, this throws the same exception as the
                // screen-element branch.
                Guid id = screenId ?? (objectId ?? throw Exceptions.ArgumentNull("screenId", "ScreenId is required."));
                screenId = id;
                return screenId;
            }

            return null;
        }

        /// <summary>
        /// Throws on null; otherwise collects each change's ObjectId through ToHashedSet.
        /// </summary>
        public static ICollection<Guid> GetIdsFromChanges(IReadOnlyCollection<ChangeInfo> changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException("changes");
            }

            return changes.Select(c => c.ObjectId).ToHashedSet();
        }
        
        /// <summary>
        /// Turns $ into @ outside quoted spans. A leading $ is always replaced here, and a single
        /// character is handled without scanning. For example, "a$b'$c'" becomes "a@b'$c'".
        /// </summary>
        internal static string ReplaceDollar(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            if (input.Length == 1)
            {
                return input[0] == '$' ? "@" : input;
            }

            var replaced = false;
            var array = input.ToCharArray();
            if (array[0] == '$')
            {
                array[0] = '@';
                replaced = true;
            }

            return ReplaceChar(input, array, replaced, '$', '@');
        }

        /// <summary>
        /// Mirror of ReplaceDollar: @ becomes $ outside quoted spans, with the same handling of the
        /// first character and of single-character input.
        /// </summary>
        internal static string ReplaceAtTheRate(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            if (input.Length == 1)
            {
                return input[0] == '@' ? "$" : input;
            }

            var replaced = false;
            var array = input.ToCharArray();
            if (array[0] == '@')
            {
                array[0] = '$';
                replaced = true;
            }

            return ReplaceChar(input, array, replaced, '@', '$');
        }

        /// <summary>
        /// Scans once and tracks quote state. A double quote opens a span unless it follows a
        /// single quote. A single quote opens a span only outside double quotes. Either span closes
        /// on its quote unless that quote follows a backslash. Returns the original string when
        /// nothing was replaced, including the first-character swap passed in.
        /// </summary>
        private static string ReplaceChar(string input, char[] array, bool replaced, char oldChar, char newChar)
        {
            var inDoubleQuote = false;
            var inSingleQuote = false;
            var lastCharacter = '\0';

            for (var i = 0; i < array.Length; i++)
            {
                var previous = lastCharacter;
                var current = lastCharacter = array[i];
                if (current == '\"')
                {
                    if (!inDoubleQuote)
                    {
                        inDoubleQuote = previous != '\'';
                    }
                    else
                    {
                        if (previous != '\\')
                        {
                            inDoubleQuote = false;
                        }
                    }
                }
                else if (current == '\'')
                {
                    if (!inSingleQuote)
                    {
                        inSingleQuote = !inDoubleQuote;
                    }
                    else
                    {
                        if (previous != '\\')
                        {
                            inSingleQuote = false;
                        }
                    }
                }
                else if (!inSingleQuote && !inDoubleQuote && current == oldChar)
                {
                    array[i] = newChar;
                    replaced = true;
                }
            }

            return replaced ? new string(array) : input;
        }

        /// <summary>
        /// Matching is case-sensitive and exact, and unknown or empty names give null. Numeric
        /// types return a boxed value of the matching .NET type, e.g. INT gives short 32767 and
        /// UDINT gives uint. Time and date types return preformatted text instead.
        /// </summary>
        public static object GetMaxValue(string variableType)
        {
            if (string.IsNullOrEmpty(variableType))
            {
                return null;
            }

            switch (variableType)
            {
                case "SINT":
                    return sbyte.MaxValue;

                case "USINT":
                case "BYTE":
                    return byte.MaxValue;

                case "INT":
                    return short.MaxValue;

                case "DINT":
                    return int.MaxValue;

                case "LINT":
                    return long.MaxValue;

                case "WORD":
                case "UINT":
                    return ushort.MaxValue;

                case "DWORD":
                case "UDINT":
                    return uint.MaxValue;

                case "LWORD":
                case "ULINT":
                    return ulong.MaxValue;

                case "REAL":
                    return float.MaxValue;

                case "LREAL":
                    return double.MaxValue;
                
                case "TIME":
                    return "24 20:31:23.647";
                
                case "TIME_OF_DAY":
                    // Gives "23:59:59".
                    return new TimeSpan(23, 59, 59).ToString(@"hh\:mm\:ss",CultureInfo.InvariantCulture);
                
                case "DATE":
                    return DateTimeFunctions.MaxDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                case "DATE_AND_TIME":
                    // Uses the invariant culture's 12-hour clock with an AM/PM marker, so the text
                    // does not depend on the machine's culture.
                    return DateTimeFunctions.MaxDate.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Counterpart of GetMaxValue with the same names and the same null cases. Unsigned types
        /// give 0, and REAL and LREAL give the most negative finite float and double.
        /// </summary>
        public static object GetMinValue(string variableType)
        {
            if (string.IsNullOrEmpty(variableType))
            {
                return null;
            }

            switch (variableType)
            {
                case "SINT":
                    return sbyte.MinValue;

                case "USINT":
                case "BYTE":
                    return byte.MinValue;

                case "INT":
                    return short.MinValue;

                case "DINT":
                    return Int32.MinValue;

                case "LINT":
                    return Int64.MinValue;

                case "WORD":
                case "UINT":
                    return UInt16.MinValue;

                case "DWORD":
                case "UDINT":
                    return UInt32.MinValue;

                case "LWORD":
                case "ULINT":
                    return UInt64.MinValue;

                case "REAL":
                    return float.MinValue;

                case "LREAL":
                    return double.MinValue;
                
                case "TIME":
                    return "-24 20:31:23.648";

                case "TIME_OF_DAY":
                    // Gives "00:00:00".
                    return new TimeSpan(0, 0, 0).ToString(@"hh\:mm\:ss",CultureInfo.InvariantCulture);
                
                case "DATE":
                    return DateTimeFunctions.MinDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                case "DATE_AND_TIME":
                    return DateTimeFunctions.MinDate.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Method to check whether the Min and Max values lies in the range of the dataType specified
        /// </summary>
        /// <param name="dataType">string</param>
        /// <param name="min">object</param>
        /// <param name="max">object</param>
        /// <returns>bool</returns>
        public static bool IsMinAndMaxInRange(string dataType, object min, object max)
        {
            var minTypeValue = GetMinValue(dataType);
            var maxTypeValue = GetMaxValue(dataType);
            // The parse result is ignored; when the name does not parse, type keeps its default
            // value.
            dataType.TryParseToEnum(out VariableTypes type);
            var minInRange = OperatorEvaluator.Between(min, minTypeValue, maxTypeValue, type.ToPrimitiveType(), false, true, true);
            var maxInRange = OperatorEvaluator.Between(max, minTypeValue, maxTypeValue, type.ToPrimitiveType(), false, true, true);
            return minInRange && maxInRange;
        }
    }
}
