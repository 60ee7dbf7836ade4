/*
 * Wraps the caller's collection by reference, not as a copy, so later changes made through the
 * original still show through this view. Count, Contains, CopyTo and enumeration forward to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Read-only view of a collection: lookups go to the wrapped collection (so a case-insensitive
    /// set stays case-insensitive), and every change throws.
    /// </summary>
    public sealed class ImmutableCollection<T> : ICollection<T>, IReadOnlyCollection<T>
    {
        private readonly ICollection<T> _items;

        public ImmutableCollection(ICollection<T> items)
        {
            // A null collection is refused here so that every forwarding member can rely on
            // _items.
            _items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public int Count => _items.Count;

        public bool IsReadOnly => true;

        public bool Contains(T item) => _items.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The mutators are explicit implementations, reachable only through an
        /// ICollection&lt;T&gt; reference, and each one throws.
        /// </summary>
        void ICollection<T>.Add(T item) => throw new NotSupportedException("The collection is read-only.");

        void ICollection<T>.Clear() => throw new NotSupportedException("The collection is read-only.");

        bool ICollection<T>.Remove(T item) => throw new NotSupportedException("The collection is read-only.");
    }
}
