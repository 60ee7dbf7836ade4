/*
 * Represents an inclusive, non-negative span of integer indices and parses text such as "1,3..5"
 * into a RangeCollection. TryParse splits the input into tokens and hands each to TryParseRange.
 * RangeCollection.Add then absorbs or merges the results using Contains and TryMerge. ToString
 * writes the same "start..end" form that TryParseRange reads.
 */
using System;

namespace Domain.Core.Common
{
    public readonly struct Range : IEquatable<Range>
    {
        /// <summary>
        /// Characters that separate tokens; a run of them counts as one because empty entries are
        /// dropped.
        /// </summary>
        private static readonly char[] IndexSeparator = new char[]
        {
            ',', ' ', ';'
        };

        private static readonly string[] RangeSeparator = new string[]
        {
            ".."
        };

        public int StartIndex { get; }

        public int EndIndex { get; }

        public int Count
        {
            get
            {
                // Both ends are inclusive, so 3..5 gives 3 and a single index gives 1.
                return this.EndIndex - this.StartIndex + 1;
            }
        }

        public Range(int index) : this(index, index)
        { }

        public Range(int startIndex, int endIndex)
        {
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex", "Value for startIndex must be a +ve number.");
            }

            if (endIndex < 0)
            {
                throw new ArgumentOutOfRangeException("endIndex", "Value for endIndex must be a +ve number.");
            }

            // Reversed arguments are swapped, so new Range(5, 2) is 2..5 and StartIndex never
            // exceeds EndIndex.
            if (startIndex > endIndex)
            {
                this.StartIndex = endIndex;
                this.EndIndex = startIndex;
            }
            else
            {
                this.StartIndex = startIndex;
                this.EndIndex = endIndex;
            }
        }

        public override bool Equals(object obj) => base.Equals(obj);

        public bool Equals(Range other) => this.StartIndex == other.StartIndex && this.EndIndex == other.EndIndex;

        public override int GetHashCode() => HashCode.Combine(this.StartIndex, this.EndIndex);

        public bool Contains(Range other)
        {
            return this.StartIndex <= other.StartIndex && this.EndIndex >= other.EndIndex;
        }

        public Range? TryMerge(Range other)
        {
            // True when the spans overlap or touch: 2..4 and 5..7 merge into 2..7 because 4 + 1
            // reaches 5, while 2..4 and 6..7 leave a gap and give null.
            bool shouldMerge = (other.StartIndex <= this.EndIndex && other.EndIndex + 1 >= this.StartIndex)
                || (this.StartIndex <= other.EndIndex && this.EndIndex + 1 >= other.StartIndex);

            if (shouldMerge)
            {
                return new Range(Math.Min(this.StartIndex, other.StartIndex), Math.Max(this.EndIndex, other.EndIndex));
            }

            return null;
        }

        public static RangeCollection Parse(string input)
        {
            if(TryParse(input, out var range))
            {
                return range;
            }

            throw new FormatException("Input format is not valid.");
        }

        public static bool TryParse(string input, out RangeCollection ranges)
        {
            // Stays null on every failing path; it is set only after all tokens have parsed.
            ranges = null;

            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            var rangeCollection = new RangeCollection();

            // Input made only of separators, such as "  ", leaves no tokens and succeeds with an
            // empty collection.
            var splittedInput = input.Split(IndexSeparator, StringSplitOptions.RemoveEmptyEntries);

            foreach (var index in splittedInput)
            {
                var capturedRange = TryParseRange(index);

                if(capturedRange == null)
                {
                    return false;
                }

                // Add merges as it goes, so "1,3..5;4 8" yields 1..1, 3..5 and 8..8, with 4
                // absorbed by 3..5.
                rangeCollection.Add(capturedRange.Value);
            }

            ranges = rangeCollection;
            
            return true;
        }

        public static Range? TryParseRange(string input)
        {
            if(string.IsNullOrEmpty(input))
            {
                return null;
            }

            // Empty parts are dropped, so "3.." and "..3" both read as the single index 3, while
            // "1..2..3" gives three parts and fails.
            var splittedValues = input.Split(RangeSeparator, System.StringSplitOptions.RemoveEmptyEntries);

            if (splittedValues.Length > 2 ||
                splittedValues.Length < 1)
            {
                return null;
            }

            if (splittedValues.Length == 1)
            {
                // Negative numbers are rejected here, so the constructor's range check never
                // throws while parsing.
                if(Common.PrimitiveValueConverter.TryConvert<int>(splittedValues[0], out int val) && val >= 0)
                {
                    return new Range(val);
                }

                return null;
            }

            if (Common.PrimitiveValueConverter.TryConvert<int>(splittedValues[0], out int value1) && value1 >= 0 &&
                Common.PrimitiveValueConverter.TryConvert<int>(splittedValues[1], out int value2) && value2 >= 0)
            {
                return new Range(value1, value2);
            }

            return null;
        }

        /// <summary>
        /// A single index prints as "3..3", which TryParseRange reads back as the same range.
        /// </summary>
        public override string ToString() => $"{this.StartIndex}{RangeSeparator[0]}{this.EndIndex}";

        public static bool operator ==(Range left, Range right) => left.Equals(right);

        public static bool operator !=(Range left, Range right) => !(left == right);
    }
}
