using System;
using System.Globalization;

namespace Domain.Core.Common
{
    /// <summary>
    /// A range of indexes from StartIndex to the inclusive EndIndex. Two ranges are equal when
    /// both bounds are equal.
    /// </summary>
    public class IndexRange : IEquatable<IndexRange>
    {
        public IndexRange(int startIndex, int endIndex)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public int StartIndex { get; }

        /// <summary>
        /// The last index in the range (inclusive).
        /// </summary>
        public int EndIndex { get; }

        public bool Equals(IndexRange other) => other != null && StartIndex == other.StartIndex && EndIndex == other.EndIndex;

        public override bool Equals(object obj) => obj is IndexRange other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(StartIndex, EndIndex);

        /// <summary>
        /// "3-7" for the range from 3 to 7.
        /// </summary>
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0}-{1}", StartIndex, EndIndex);
    }
}
