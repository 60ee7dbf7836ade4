using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Domain.Core.Common
{
    /// <summary>
    /// Keys map to inner collections that are never empty after a single-value Remove, because the
    /// key is dropped once its last value goes. Remove(key) drops the key with all its values at
    /// once.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class MultiValueDictionary<TKey, TValue> : FreezableBase, IMultiValueDictionary<TKey, TValue>
    {
        /// <summary>
        /// Called once per new key, so every key gets its own collection instance and no collection
        /// is shared between keys.
        /// </summary>
        private readonly Func<ICollection<TValue>> _collectionFactory;

        /// <summary>
        /// Bumped by every successful mutation and compared by Enumerator on each step, so changing
        /// the dictionary during a foreach throws instead of yielding stale data.
        /// </summary>
        private int _version;

        /// <inheritdoc />
        public int Count
        {
            get { return Items.Count; }
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">key parameter is null</exception>
        /// <remarks>
        ///     If there no items exists then get returns empty collection
        /// </remarks>
        public ICollection<TValue> this[TKey key]
        {
            get
            {
                if (key == null) throw new ArgumentNullException("key");


                // The returned collection is the live inner collection, so later Add or Remove
                // calls on this key show through it. Casting it to ICollection and calling Add
                // throws, because those interface members are read-only.
                if (Items.TryGetValue(key, out var collection))
                    return collection;


                // A missing key yields a shared empty array rather than null, and nothing is
                // stored for it. Adding to that array throws because its size is fixed.
                return Array.Empty<TValue>();
            }
        }

        /// <summary>
        ///     Underling <see cref="Dictionary{TKey,TValue}" /> instance that holds collection by key
        /// </summary>
        protected Dictionary<TKey, InnerCollection> Items { get; }

        /// <inheritdoc />
        public ICollection<TKey> Keys
        {
            get { return Items.Keys; }
        }

        /// <inheritdoc />
        IEnumerable<TKey> IReadOnlyDictionary<TKey, ICollection<TValue>>.Keys
        {
            get { return Items.Keys; }
        }

        /// <inheritdoc />
        public IReadOnlyCollection<ICollection<TValue>> Values
        {
            get { return Items.Values; }
        }

        /// <inheritdoc />
        IEnumerable<ICollection<TValue>> IReadOnlyDictionary<TKey, ICollection<TValue>>.Values
        {
            get { return Items.Values; }
        }

        #region constructors and destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MultiValueDictionary{TKey,TValue}" /> class that is empty,
        ///     has the default initial capacity, then uses default <see cref="EqualityComparer{T}" /> for TKey.
        /// </summary>
        public MultiValueDictionary()
            : this(DefaultFactory)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MultiValueDictionary{TKey,TValue}" /> class that is empty,
        ///     has the default initial capacity, then uses provided <paramref name="equalityComparer" />.
        /// </summary>
        /// <param name="equalityComparer">The <see cref="IEqualityComparer{T}" /> implementation to use when comparing values.</param>
        /// <exception cref="ArgumentNullException"><paramref name="equalityComparer" /> is <c>null</c>.</exception>
        public MultiValueDictionary(IEqualityComparer<TKey> equalityComparer)
            : this(DefaultFactory, equalityComparer)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MultiValueDictionary{TKey,TValue}" /> class that is empty,
        ///     has the default initial capacity, then uses a provided <paramref name="collectionFactory" /> to instantiate
        ///     inner collections.
        /// </summary>
        /// <param name="collectionFactory">The <see cref="Func{ICollection}" /> used to create inner collection for given key.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="collectionFactory" /> is <c>null</c>.
        /// </exception>
        public MultiValueDictionary(Func<ICollection<TValue>> collectionFactory)
        {
            // This constructor keeps the default key comparer, whereas the two-argument overload
            // rejects a null comparer.
            _collectionFactory = collectionFactory ?? throw new ArgumentNullException("collectionFactory");

            Items = new Dictionary<TKey, InnerCollection>();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MultiValueDictionary{TKey,TValue}" /> class that is empty,
        ///     has the default initial capacity, then uses a provided <paramref name="collectionFactory" /> to instantiate
        ///     inner collections
        ///     and <paramref name="equalityComparer" /> to compare keys.
        /// </summary>
        /// <param name="collectionFactory">The <see cref="Func{ICollection}" /> used to create inner collection for given key.</param>
        /// <param name="equalityComparer">The <see cref="IEqualityComparer{T}" /> implementation to use when comparing values.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="collectionFactory" /> is <c>null</c> or <paramref name="equalityComparer" />
        ///     is <c>null</c>.
        /// </exception>
        public MultiValueDictionary(Func<ICollection<TValue>> collectionFactory, IEqualityComparer<TKey> equalityComparer)
        {
            if (equalityComparer == null) throw new ArgumentNullException("equalityComparer");

            _collectionFactory = collectionFactory ?? throw new ArgumentNullException("collectionFactory");

            Items = new Dictionary<TKey, InnerCollection>(equalityComparer);
        }

        #endregion

        /// <summary>
        ///     The default factory used to create inner collection.
        /// </summary>
        /// <returns>New instance of <see cref="System.Collections.Generic.List{T}" />.</returns>
        private static ICollection<TValue> DefaultFactory()
        {
            return new List<TValue>();
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
        {
            // The version is captured when enumeration starts, so a change made between two yields
            // is detected on the next MoveNext.
            var version = _version;
            var dictionary = this;
            var enumerator = new Enumerator(version, dictionary);
            try
            {
                while (enumerator.MoveNext())
                {
                    var element = enumerator.Current;
                    // Each value is the live inner collection, exposed through its read-only
                    // ICollection interface.
                    yield return
                        new KeyValuePair<TKey, ICollection<TValue>>(element.Key, element.Value);
                }
            }
            finally
            {
                ((IDisposable)enumerator).Dispose();
            }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <inheritdoc />
        public IReadOnlyCollection<TValue> Add(TKey key, TValue value)
        {
            if (key == null) throw new ArgumentNullException("key");

            // Checked after the key test, so a null key reports ArgumentNullException even on a
            // frozen dictionary.
            CheckFrozen();
            if (!Items.TryGetValue(key, out var collection))
            {
                // no list for key, create one
                // create via user defined factory method
                collection = new InnerCollection(_collectionFactory);

                // The key is stored before the value is added, so if the factory's collection
                // rejects the value the key stays behind with an empty collection.
                Items.Add(key, collection);
            }

            // Goes through InnerCollection's public Add, because the interface Add throws.
            collection.Add(value);
            _version++;
            // The returned collection is live, so later changes for this key remain visible
            // through it.
            return collection;
        }

        /// <inheritdoc />
        public void AddRange(TKey key, IEnumerable<TValue> values)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (values == null) throw new ArgumentNullException("values");

            CheckFrozen();
            if (!Items.TryGetValue(key, out var collection))
            {
                // no list for key, create one
                // create via user defined factory method
                collection = new InnerCollection(_collectionFactory);

                // A key is created even when values turns out to be empty, leaving it present with
                // zero values; the single-value Remove is the only path that prunes empty keys.
                Items.Add(key, collection);
            }

            // Values are added one by one unless the factory made a List, so a failure partway
            // leaves the earlier values added while _version is still unchanged.
            collection.AddRange(values);
            _version++;
        }

        /// <inheritdoc />
        public bool Remove(TKey key)
        {
            if (key == null) throw new ArgumentNullException("key");

            CheckFrozen();
            if (!Items.Remove(key)) return false;

            _version++;
            return true;
        }

        /// <inheritdoc />
        public bool Remove(TKey key, TValue value)
        {
            if (key == null) throw new ArgumentNullException("key");

            CheckFrozen();
            // Only the first matching value is removed when duplicates exist, which is the
            // behaviour of the underlying ICollection.Remove.
            if (Items.TryGetValue(key, out var collection) && collection.Remove(value))
            {
                // the value may be found in list by key
                // if value removed successfully the list is empty?
                if (collection.Count == 0)
                    Items.Remove(key);

                _version++;
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public void Clear()
        {
            // Clear throws on a frozen dictionary even when it is already empty.
            CheckFrozen();
            Items.Clear();
            _version++;
        }

        /// <inheritdoc />
        public bool ContainsKey(TKey key)
        {
            if (key == null) throw new ArgumentNullException("key");

            return Items.ContainsKey(key);
        }

        /// <inheritdoc />
        public bool ContainsValue(TKey key, TValue value)
        {
            if (key == null) throw new ArgumentNullException("key");

            return TryGetValue(key, out var collection) && collection.Contains(value);
        }

        /// <inheritdoc />
        public bool ContainsValue(TValue value)
        {
            // Scans every key's collection, so the cost grows with the total number of values.
            return Values.Any(collection => collection.Contains(value));
        }

        /// <inheritdoc />
        public bool TryGetValue(TKey key, out ICollection<TValue> value)
        {
            if (key == null) throw new ArgumentNullException("key");

            if (Items.TryGetValue(key, out var collection1))
            {
                value = collection1;
                return true;
            }

            // Unlike the indexer and GetValues, a missing key gives null here, not an empty
            // collection.
            value = null;
            return false;
        }

        /// <inheritdoc />
        public ICollection<TValue> GetValues(TKey key)
        {
            if (key == null) throw new ArgumentNullException("key");

            if (Items.TryGetValue(key, out var collection))
                return collection;

            return Array.Empty<TValue>();

        }

        /// <inheritdoc />
        protected override void FreezeOverride()
        {
        }

        #region nested classes

        /// <summary>
        ///     Enumerator that detects changes to the dictionary while we enumerate over the collection.
        /// </summary>
        private sealed class Enumerator : IEnumerator<KeyValuePair<TKey, InnerCollection>>
        {
            private readonly MultiValueDictionary<TKey, TValue> _dictionary;
            private readonly int _version;
            private Dictionary<TKey, InnerCollection>.Enumerator _enumerator;

            #region constructors and destructors

            /// <summary>
            ///     Initializes a new instance of the <see cref="Enumerator" /> class.
            /// </summary>
            /// <param name="version">
            ///     Dictionary version.
            ///     This field used to check if collection has changed while enumerating.
            /// </param>
            /// <param name="dictionary">Underling dictionary instance.</param>
            public Enumerator(int version, MultiValueDictionary<TKey, TValue> dictionary)
            {
                _version = version;
                _dictionary = dictionary;
                _enumerator = dictionary.Items.GetEnumerator();
            }

            #endregion

            /// <inheritdoc />
            public KeyValuePair<TKey, InnerCollection> Current
            {
                get { return _enumerator.Current; }
            }

            /// <inheritdoc />
            object IEnumerator.Current
            {
                get { return Current; }
            }

            /// <inheritdoc />
            public void Dispose()
            {
                _enumerator.Dispose();
            }

            /// <inheritdoc />
            public bool MoveNext()
            {
                // Both MoveNext and Reset fail once the dictionary has changed, even if
                // enumeration was already finished.
                if (_version != _dictionary._version)
                    throw new InvalidOperationException("Collection modified during enumeration");

                return _enumerator.MoveNext();
            }

            /// <inheritdoc />
            public void Reset()
            {
                if (_version != _dictionary._version)
                    throw new InvalidOperationException("Collection modified during enumeration");

                _enumerator.Dispose();
                _enumerator = _dictionary.Items.GetEnumerator();
            }
        }

        /// <summary>
        ///     The inner implementation of multi value collection.
        /// </summary>
        /// <remarks>
        ///     Instances are created via the user defined create <see cref="Func{ICollection}" /> to provide user defined
        ///     behaviors.
        /// </remarks>
        protected sealed class InnerCollection : ICollection<TValue>, IReadOnlyCollection<TValue>
        {
            private readonly ICollection<TValue> _items;

            #region constructors and destructors

            /// <summary>
            ///     Initializes a new instance of the <see cref="InnerCollection" /> class.
            /// </summary>
            /// <param name="collectionFactory">Factory method that is used to get inner collection.</param>
            public InnerCollection(Func<ICollection<TValue>> collectionFactory)
            {
                // The factory runs once per key. Whatever it returns defines duplicate and
                // ordering behaviour, for example a HashSet silently ignores a repeated value.
                _items = collectionFactory.Invoke();
            }

            #endregion

            /// <summary>
            ///     Returns an enumerator that iterates through the collection.
            /// </summary>
            /// <returns>
            ///     An enumerator over the underlying collection.
            /// </returns>
            public IEnumerator<TValue> GetEnumerator()
            {
                return _items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            ///     Gets the number of elements contained in the collection.
            /// </summary>
            /// <returns>
            ///     The number of elements contained in the collection
            /// </returns>
            public int Count
            {
                get { return _items.Count; }
            }

            /// <summary>
            ///     Gets a value indicating whether the <see cref="ICollection{T}" /> is read-only.
            /// </summary>
            /// <returns>
            ///     <c>true</c> if the <see cref="ICollection{T}" /> is read-only; otherwise, <c>false</c>.
            /// </returns>
            public bool IsReadOnly
            {
                // Always true, because callers see only the interface members and those reject
                // changes. The owning dictionary mutates through the public Add, Remove and
                // AddRange.
                get { return true; }
            }

            /// <summary>
            ///     Adds an item to the <see cref="ICollection{T}" />.
            /// </summary>
            /// <param name="item">The object to add to the <see cref="ICollection{T}" />.</param>
            /// <remarks>
            ///     Because this implementation designed for internal use the publicly visible Add is actually Explicit implemented.
            ///     In addition version of the method with exception declared is created.
            /// </remarks>
            public void Add(TValue item)
            {
                // Used only by the owning dictionary, which updates its version afterwards.
                _items.Add(item);
            }

            void ICollection<TValue>.Add(TValue item)
            {
                throw new NotSupportedException("Collection is read-only");
            }

            void ICollection<TValue>.Clear()
            {
                throw new NotSupportedException("Collection is read-only");
            }

            /// <summary>
            ///     Determines whether the <see cref="ICollection{T}" /> contains a specific value.
            /// </summary>
            /// <returns>
            ///     <c>true</c> if item is found in the <see cref="ICollection{T}" />; otherwise, <c>false</c>.
            /// </returns>
            /// <param name="item">The object to locate in the <see cref="ICollection{T}" />.</param>
            public bool Contains(TValue item)
            {
                return _items.Contains(item);
            }

            /// <summary>
            ///     Copies to.
            /// </summary>
            /// <param name="array">The array.</param>
            /// <param name="arrayIndex">Index of the array.</param>
            public void CopyTo(TValue[] array, int arrayIndex)
            {
                _items.CopyTo(array, arrayIndex);
            }

            /// <summary>
            ///     Removes the <paramref name="item" />.
            /// </summary>
            /// <param name="item">The item to remove.</param>
            public bool Remove(TValue item)
            {
                return _items.Remove(item);
            }

            bool ICollection<TValue>.Remove(TValue item)
            {
                throw new NotSupportedException("Collection is read-only");
            }

            /// <summary>
            ///     Adds the range.
            /// </summary>
            /// <param name="items">The items.</param>
            /// <exception cref="ArgumentNullException">The items is null</exception>
            public void AddRange(IEnumerable<TValue> items)
            {
                if (items == null) throw new ArgumentNullException("items");

                // List.AddRange takes the fast path; any other collection type falls back to
                // adding values one by one.
                if (_items is List<TValue> list)
                {
                    list.AddRange(items);
                    return;
                }

                foreach (var item in items)
                {
                    _items.Add(item);
                }
            }
        }

        #endregion
    }
}
