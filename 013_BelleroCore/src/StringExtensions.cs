/*
 * Case-insensitive ordinal string checks used by the highlighting code; both return false when
 * either string is null or empty.
 */
namespace Bellero.Core
{
    using System;

    public static class StringExtensions
    {
        public static bool ContainsIgnoreCase(this string sourceString, string stringToMatch)
        {
            if (string.IsNullOrEmpty(sourceString) || string.IsNullOrEmpty(stringToMatch))
            {
                return false;
            }

            // The match string is trimmed first, so " cat " is found in "concatenate"; a
            // whitespace-only match string trims to "", which IndexOf finds at 0, so the result is
            // true.
            return sourceString.IndexOf(stringToMatch.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool EqualsIgnoreCase(this string sourceString, string stringToCompare)
        {
            if (string.IsNullOrEmpty(sourceString) || string.IsNullOrEmpty(stringToCompare))
            {
                return false;
            }

            // Returns whether the supplied string is the same or not
            return sourceString.Equals(stringToCompare, StringComparison.OrdinalIgnoreCase);
        }
    }
}
