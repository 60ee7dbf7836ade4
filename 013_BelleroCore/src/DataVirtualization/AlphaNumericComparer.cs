using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Bellero.Core.DataVirtualization
{
    /// <summary>
    /// Natural order of strings: runs of digits compare by value and other text case-insensitively,
    /// so "Item2" comes before "Item10". Given a separator, the strings are first split on it and
    /// compared segment by segment (1.2 before 1.10), the shorter one first when the leading
    /// segments are equal. Null comes before everything.
    /// </summary>
    public class AlphaNumericComparer : IComparer<string>
    {
        private static readonly Regex Chunks = new Regex(@"\d+|\D+", RegexOptions.Compiled);
        private readonly char? _separator;

        public AlphaNumericComparer()
        {
        }

        public AlphaNumericComparer(char separator)
        {
            _separator = separator;
        }

        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            var xParts = _separator.HasValue ? x.Split(_separator.Value) : new[] { x };
            var yParts = _separator.HasValue ? y.Split(_separator.Value) : new[] { y };
            for (var i = 0; i < Math.Min(xParts.Length, yParts.Length); i++)
            {
                var result = CompareNatural(xParts[i], yParts[i]);
                if (result != 0)
                {
                    return result;
                }
            }

            return xParts.Length.CompareTo(yParts.Length);
        }

        private static int CompareNatural(string x, string y)
        {
            var xChunks = Chunks.Matches(x);
            var yChunks = Chunks.Matches(y);
            for (var i = 0; i < Math.Min(xChunks.Count, yChunks.Count); i++)
            {
                var xChunk = xChunks[i].Value;
                var yChunk = yChunks[i].Value;
                int result = char.IsDigit(xChunk[0]) && char.IsDigit(yChunk[0]) &&
                             decimal.TryParse(xChunk, NumberStyles.None, CultureInfo.InvariantCulture, out var xNumber) &&
                             decimal.TryParse(yChunk, NumberStyles.None, CultureInfo.InvariantCulture, out var yNumber)
                    ? xNumber.CompareTo(yNumber)
                    : string.Compare(xChunk, yChunk, StringComparison.CurrentCultureIgnoreCase);
                if (result != 0)
                {
                    return result;
                }
            }

            return xChunks.Count.CompareTo(yChunks.Count);
        }
    }
}
