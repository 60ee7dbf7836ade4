/*
 * Keeps a set of index ranges in an ObservableCollection and re-raises its change events with this
 * collection as the sender. Add folds each new range into the stored ones, dropping the ranges it
 * covers and merging the ones it overlaps or touches, so stored ranges stay apart. Remove cuts a
 * range out, trimming or splitting stored ranges. Items keep insertion order rather than sorted
 * order, because merged and split pieces are appended at the end. Each single insert, removal or
 * replacement raises its own event, so one call can notify several times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Domain.Core.Common
{
    public class RangeCollection : ICollection<Range>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ObservableCollection<Range> _items;

        public event PropertyChangedEventHandler? PropertyChanged;
        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        public int Count
        {
            get => this._items.Count;
        }

        public bool IsReadOnly
        {
            get => false;
        }

        public RangeCollection()
        {
            this._items = new ObservableCollection<Range>();

            // Forwarding handlers give listeners this instance as the sender instead of the inner
            // collection.
            this._items.CollectionChanged += (_, e) => this.OnCollectionChanged(e);
            ((INotifyPropertyChanged)this._items).PropertyChanged += (_, e) => this.OnPropertyChanged(e);
        }

        public RangeCollection(IEnumerable<Range> ranges) : this()
        {
            if(ranges is null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }

            this.AddRange(ranges);
        }

        public void AddRange(IEnumerable<Range> ranges)
        {
            if(ranges is null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }

            foreach (var toAdd in ranges)
            {
                this.Add(toAdd);
            }
        }

        public void Add(Range newIndex)
        {
            int i = 0;
            while (i < this._items.Count)
            {
                var current = this._items[i];
                // The new range is already covered, so nothing changes and no event is raised.
                if (current.Contains(newIndex))
                {
                    return;
                }

                if (newIndex.Contains(current))
                {
                    this._items.RemoveAt(i);
                    // i stays put because the removal shifted the next item into slot i.
                    continue;
                }

                var merged = current.TryMerge(newIndex);

                if (merged != null)
                {
                    this._items.RemoveAt(i);
                    // The widened range keeps scanning from the same slot; earlier items touched
                    // neither it nor the removed item, so they need no second look.
                    newIndex = merged.Value;
                    continue;
                }
                ++i;
            }

            // Example: adding 3..4 to [1..2, 6..8] merges with 1..2 into 1..4, finds no match in
            // 6..8, then appends, giving [6..8, 1..4].
            this._items.Add(newIndex);
        }

        public void Add(int index) => this.Add(new Range(index, index));

        public void Add(int startIndex, int endIndex) => this.Add(new Range(startIndex, endIndex));

        public void Clear()
        {
            // Removing one item at a time raises a Remove event for each item rather than a single
            // Reset.
            while (this._items.Count > 0)
            {
                this._items.RemoveAt(0);
            }
        }

        public bool Contains(Range item)
        {
            // True only when one stored range covers the whole argument; with [1..4], Contains(2,
            // 3) is true and Contains(3, 6) is false.
            return this._items.Any(c => c.Contains(item));
        }

        public bool Contains(int startIndex, int endIndex)
        {
            // The Range constructor swaps reversed bounds and throws for negative ones.
            var index = new Range(startIndex, endIndex);
            return this._items.Any(c => c.Contains(index));
        }

        public bool Contains(int index) => this.Contains(index, index);

        public void CopyTo(Range[] array, int arrayIndex) => this._items.CopyTo(array, arrayIndex);

        public bool Remove(Range indexToRemove)
        {
            int i = 0;
            bool removed = false;

            while (i < this._items.Count)
            {
                var oldItem = this._items[i];
                // Case 1: the stored range lies wholly inside the removed one and is dropped; i is
                // not advanced.
                if (indexToRemove.Contains(oldItem))
                {
                    removed = true;
                    this._items.RemoveAt(i);
                    continue;
                }

                // Case 2: the removal covers the stored start, so 2..6 minus 0..3 leaves 4..6.
                if (indexToRemove.StartIndex <= oldItem.StartIndex && indexToRemove.EndIndex >= oldItem.StartIndex)
                {
                    removed = true;
                    int newStart = indexToRemove.EndIndex + 1;
                    this._items[i] = new Range(newStart, oldItem.EndIndex);
                }
                else if (indexToRemove.StartIndex <= oldItem.EndIndex && indexToRemove.EndIndex >= oldItem.EndIndex)
                {
                    // Case 3: the removal covers the stored end, so 2..6 minus 5..9 leaves 2..4.
                    removed = true;
                    int newEnd = indexToRemove.StartIndex - 1;
                    this._items[i] = new Range(oldItem.StartIndex, newEnd);
                }
                else if (indexToRemove.StartIndex > oldItem.StartIndex && indexToRemove.EndIndex < oldItem.EndIndex)
                {
                    // Case 4: the removal lies strictly inside, so 0..10 minus 3..5 keeps 0..2 in
                    // place and appends 6..10; the loop later reaches that piece and leaves it
                    // alone because it lies past the removed span.
                    removed = true;
                    this._items[i] = new Range(oldItem.StartIndex, indexToRemove.StartIndex - 1);
                    this._items.Add(new Range(indexToRemove.EndIndex + 1, oldItem.EndIndex));
                }
                ++i;
            }
            // True when any stored range was dropped, trimmed or split; false when nothing
            // overlapped.
            return removed;
        }

        public bool Remove(int index) => this.Remove(new Range(index, index));

        public bool Remove(int startIndex, int endIndex) => this.Remove(new Range(startIndex, endIndex));

        public IEnumerator<Range> GetEnumerator() => this._items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            this.CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Prints like "1..1, 3..5", which Range.Parse reads back because comma and space are both
        /// separators.
        /// </summary>
        public override string ToString() => string.Join(", ", this);
    }
}
