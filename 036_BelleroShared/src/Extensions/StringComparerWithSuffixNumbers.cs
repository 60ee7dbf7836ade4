using System;
using System.Collections.Generic;
using System.Numerics;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Orders strings that end in a number by their text part, then by the number's value, so "Column2" comes before
    /// "Column10". Strings whose text parts differ, or that do not both end in a number, compare as text (current
    /// culture, ignoring case). Null comes before everything.
    /// </summary>
    public class StringComparerWithSuffixNumbers : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            var (xPrefix, xNumber) = SplitSuffixNumber(x);
            var (yPrefix, yNumber) = SplitSuffixNumber(y);

            if (xNumber.HasValue && yNumber.HasValue &&
                string.Compare(xPrefix, yPrefix, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                var result = xNumber.Value.CompareTo(yNumber.Value);
                if (result != 0)
                {
                    return result;
                }
            }

            return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
        }

        private static (string prefix, BigInteger? number) SplitSuffixNumber(string value)
        {
            var start = value.Length;
            while (start > 0 && char.IsAsciiDigit(value[start - 1]))
            {
                start--;
            }

            if (start == value.Length)
            {
                return (value, null);
            }

            return (value.Substring(0, start), BigInteger.Parse(value.Substring(start)));
        }
    }
}
