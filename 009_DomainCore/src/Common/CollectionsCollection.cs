/*
 * Presents several collections as one without copying them. Single items go into an internal list,
 * while whole collections are kept by reference and read through on each enumeration or Count
 * call, so later edits to those sources show up here. Only adding and enumerating are supported;
 * Clear, Contains, CopyTo and Remove throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;

#nullable enable

namespace Domain.Core.Common
{
    internal class CollectionsCollection<T> : ICollection<T>, IReadOnlyCollection<T>
    {
        private const string OperationNotSupported = "Operation not supported.";
        private readonly List<T> _items;
        /// <summary>
        /// Read-only sources and writable sources are kept apart but enumerated alike. _collections
        /// always holds _items as its first entry.
        /// </summary>
        private readonly List<IReadOnlyCollection<T>> _readOnlyCollections = new List<IReadOnlyCollection<T>>();
        private readonly List<ICollection<T>> _collections = new List<ICollection<T>>();

        public CollectionsCollection()
        {
            _items = new List<T>();
            _collections.Add(_items);
        }

        /// <summary>
        /// Counted afresh on each call by summing every source, so a source added twice counts
        /// twice.
        /// </summary>
        public int Count => _collections.Sum(c => (int) c.Count) + _readOnlyCollections.Sum(c => c.Count);

        public void Add(T item)
        {
            _items.Add(item);
        }

        public void Add(IReadOnlyCollection<T> collection)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));

            _readOnlyCollections.Add(collection);
        }

        public void Add(ICollection<T> collection)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));

            _collections.Add(collection);
        }

        public void AddRange(IEnumerable<T> collection)
        {
            if (collection != null)
            {
                // The order of cases matters: a List<T> implements both interfaces and so lands in
                // _readOnlyCollections. Only other sequences, such as a LINQ query, are copied
                // item by item into _items.
                switch (collection)
                {
                    case IReadOnlyCollection<T> readOnlyCollection:
                        _readOnlyCollections.Add(readOnlyCollection);
                        return;

                    case ICollection<T> c:
                        _collections.Add(c);
                        return;

                    default:
                        _items.AddRange(collection);
                        break;
                }
            }
            else
            {
                throw new ArgumentNullException(nameof(collection));
            }
        }

        #region IEnumerable implementation

        public IEnumerator<T> GetEnumerator()
        {
            // Read-only sources come first, then the writable ones, so the order is not insertion
            // order. For example, Add(x) followed by AddRange of the list [a, b] enumerates a, b,
            // x.
            return _readOnlyCollections.SelectMany((c) => c)
                .Concat(_collections.SelectMany((c) => c))
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection<T> Not Supported API

        void ICollection<T>.Clear()
        {
            throw Exceptions.NotSupported(OperationNotSupported);
        }

        bool ICollection<T>.Contains(T item)
        {
            throw Exceptions.NotSupported(OperationNotSupported);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            throw Exceptions.NotSupported(OperationNotSupported);
        }

        bool ICollection<T>.Remove(T item)
        {
            throw Exceptions.NotSupported(OperationNotSupported);
        }

        bool ICollection<T>.IsReadOnly => false;

        #endregion
    }
}
