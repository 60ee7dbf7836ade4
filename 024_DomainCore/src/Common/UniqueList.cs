/*
 * Keeps items in a List for order and index access and mirrors them in a HashSet for fast
 * membership tests. Every change updates both, so they always hold the same items. Add and Insert
 * check the set first and silently drop duplicates, so Count can be smaller than the number of
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Domain.Core.Common
{
    /// <summary>
    /// List in insertion order that keeps no duplicates: adding or inserting an item that is
    /// already in the list leaves the list unchanged.
    /// </summary>
    /// <typeparam name="T">Type of the items.</typeparam>
    [Serializable]
    public class UniqueList<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// Order and positions; holds the same items as _set, each once.
        /// </summary>
        private readonly List<T> _items = new List<T>();
        private readonly HashSet<T> _set = new HashSet<T>();

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// Setting a value that another position already holds leaves the list unchanged.
        /// </summary>
        public T this[int index]
        {
            get => _items[index];
            set
            {
                var current = _items[index];
                if (EqualityComparer<T>.Default.Equals(current, value) || _set.Contains(value))
                {
                    return;
                }

                // Update the set entry before the list slot so that both still match afterwards.
                _set.Remove(current);
                _set.Add(value);
                _items[index] = value;
            }
        }

        public void Add(T item)
        {
            if (_set.Add(item))
            {
                _items.Add(item);
            }
        }

        public void Insert(int index, T item)
        {
            // The range is checked before the set is touched; otherwise a failed List.Insert would
            // leave the item in _set but not in _items.
            if (index < 0 || index > _items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (_set.Add(item))
            {
                _items.Insert(index, item);
            }
        }

        public bool Remove(T item)
        {
            if (!_set.Remove(item))
            {
                return false;
            }

            _items.Remove(item);
            return true;
        }

        public void RemoveAt(int index)
        {
            // The item is read before it is removed so that its set entry can be dropped too.
            var item = _items[index];
            _items.RemoveAt(index);
            _set.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
            _set.Clear();
        }

        public bool Contains(T item) => _set.Contains(item);

        /// <summary>
        /// The set check answers absent items without scanning the list.
        /// </summary>
        public int IndexOf(T item) => _set.Contains(item) ? _items.IndexOf(item) : -1;

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
