using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common
{
    /// <summary>
    /// A collection of <see cref="IndexRange" />. Collection items will not be overlapping.
    /// </summary>
    public class IndexRangeCollection : IEnumerable<IndexRange>
    {
        /// <summary>
        /// The ranges are kept unsorted and in the order they were merged, not ordered by start
        /// index.
        /// </summary>
        private readonly List<IndexRange> _items;

        /// <summary>
        /// Returns an empty index range.
        /// </summary>
        public IndexRangeCollection()
        {
            _items = new List<IndexRange>();
        }

        /// <summary>
        /// Initializes new instance of <see cref="IndexRangeCollection" /> and adds items to newly created collection.
        /// </summary>
        /// <param name="indexRanges">Collection of <see cref="IndexRange" />.</param>
        /// <exception cref="ArgumentException" />
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="ArgumentOutOfRangeException" />
        public IndexRangeCollection(IEnumerable<IndexRange> indexRanges)
            : this()
        {
            if (indexRanges == null)
                throw new ArgumentNullException(nameof(indexRanges));

            AddRange(indexRanges);
        }

        /// <summary>
        /// Gets current count of <see cref="IndexRange" /> in this collection.
        /// </summary>
        public int Count => _items.Count;

        public IEnumerator<IndexRange> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds range of <see cref="IndexRange" /> values to this collection.
        /// </summary>
        /// <param name="indexRanges">Collection of <see cref="IndexRange" />.</param>
        /// <exception cref="ArgumentException" />
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="ArgumentOutOfRangeException" />
        public void AddRange(IEnumerable<IndexRange> indexRanges)
        {
            if (indexRanges == null)
                throw new ArgumentNullException(nameof(indexRanges));

            foreach (var indexRange in indexRanges)
                Add(indexRange);
        }

        /// <summary>
        /// Adds a new index range to collection.
        /// </summary>
        /// <param name="newIndex">The value to add.</param>
        /// <exception cref="ArgumentException" />
        /// <exception cref="ArgumentOutOfRangeException" />
        /// <remarks>
        /// <para>
        /// This method is an O(n) operation, where n is count of index ranges in this collection.
        /// </para>
        /// </remarks>
        public void Add(IndexRange newIndex)
        {
            // Validation also normalizes the range, so a reversed range such as (7, 3) is stored
            // as (3, 7).
            newIndex = ValidateIndexRange(newIndex);

            var i = 0;

            while (i < _items.Count)
            {
                var currentIndex = _items[i];

                // A duplicate or an already covered range leaves the collection unchanged.
                if (currentIndex.Equals(newIndex))
                    return;

                if (newIndex.StartIndex >= currentIndex.StartIndex
                    && newIndex.EndIndex <= currentIndex.EndIndex)
                    return;

                // A stored range fully inside the new one is dropped. i is not advanced because
                // the list has shifted down.
                if (currentIndex.StartIndex >= newIndex.StartIndex
                    && currentIndex.EndIndex <= newIndex.EndIndex)
                    _items.RemoveAt(i);
                else if (currentIndex.StartIndex > newIndex.EndIndex || currentIndex.EndIndex < newIndex.StartIndex)
                    ++i;
                else if (currentIndex.StartIndex < newIndex.StartIndex && currentIndex.EndIndex <= newIndex.EndIndex)
                {
                    _items.RemoveAt(i);
                    newIndex = new IndexRange(currentIndex.StartIndex, newIndex.EndIndex);
                } else
                {
                    _items.RemoveAt(i);
                    newIndex = new IndexRange(newIndex.StartIndex, currentIndex.EndIndex);
                }
            }

            // The merged range goes at the end, so Count can drop after an Add that merges several
            // stored ranges.
            _items.Add(newIndex);
        }

        private static IndexRange ValidateIndexRange(IndexRange newIndex)
        {
            // Negative bounds are rejected before the swap, so reversed ranges are only accepted
            // when both ends are non-negative.
            if (newIndex.StartIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(newIndex), "Value for StartIndex must be greater than or equal to zero.");

            if (newIndex.EndIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(newIndex), "Value for EndIndex must be greater than or equal to zero.");

            if (newIndex.StartIndex > newIndex.EndIndex)
                newIndex = new IndexRange(newIndex.EndIndex, newIndex.StartIndex);

            return newIndex;
        }

        /// <summary>
        /// Adds a new index range to collection.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="endIndex">The inclusive end index.</param>
        /// <exception cref="ArgumentException" />
        /// <exception cref="ArgumentOutOfRangeException" />
        /// <remarks>
        /// <para>
        /// This method is an O(n) operation, where n is count of index ranges in this collection.
        /// </para>
        /// </remarks>
        public void Add(int startIndex, int endIndex)
        {
            Add(new IndexRange(startIndex, endIndex));
        }

        public override string ToString()
        {
            return string.Join(", ", this);
        }
    }
}
