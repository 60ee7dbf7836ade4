#pragma warning disable IDE0060
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Domain.Core.Common
{
	/// <summary>
	/// Represents keyed read-only collection.
	/// </summary>
	/// <typeparam name="TKey">Specifies the type of key.</typeparam>
	/// <typeparam name="TValue">Specifies the type of values.</typeparam>
	[Serializable]
	[DebuggerDisplay("{Count}")]
	public abstract class KeyedFreezableCollection<TKey, TValue> : FreezableBase, ISerializable,
		ICollection<TValue>, IFreezableCollection, ICollection, IFreezable, IReadOnlyCollection<TValue>
	{
		/// <summary>
		/// Gets inner dictionary capacity.
		/// </summary>
		private readonly int _initialCapacity;

		/// <summary>
		/// Key-value pairs dictionary.
		/// </summary>
		private Dictionary<TKey, TValue> _items;

		private object _syncRoot;

		/// <summary>
		/// Gets key of specified item.
		/// </summary>
		/// <param name="value">Specify the item.</param>
		protected abstract TKey GetKey(TValue value);

		/// <summary>
		/// Gets comparer of keys.
		/// </summary>
		/// <returns>
		/// Returns comparer of keys. Or <c>null</c> if collection is using <see cref="IEqualityComparer{T}.Default"/> comparer.
		/// </returns>
		protected abstract IEqualityComparer<TKey> GetKeyComparer();


		public virtual TValue this[TKey key]
		{
			get
			{
				// The inner dictionary is created lazily, so reading before any write throws
				// KeyNotFoundException without creating it.
				if (_items == null)
					throw new KeyNotFoundException();

				return _items[key];
			}
			set
			{
				CheckFrozen();

				if (value == null)
					throw new ArgumentNullException(nameof(value));

				// Setting through the indexer adds or replaces by the given key; it does not check
				// that the key matches GetKey(value).
				Items[key] = value;
			}
		}

		/// <summary>
		/// Gets a collection holding keys of all elements in this dictionary.
		/// </summary>
		public ICollection<TKey> Keys => Items.Keys;

		/// <summary>
		/// Gets a collection holding all elements in this dictionary.
		/// </summary>
		public ICollection<TValue> Values => Items.Values;

		/// <summary>
		/// Gets the internal dictionary items.
		/// </summary>
		protected internal Dictionary<TKey, TValue> Items
		{
			get
			{
				if (_items != null)
					return _items;

				// Create IEquatable<TKey> default comparer by null parameter
				var comparer = GetKeyComparer();
				// The dictionary is built on first write. A null comparer means the default
				// equality comparer for TKey.
				_items = comparer == null ? new Dictionary<TKey, TValue>(_initialCapacity) : new Dictionary<TKey, TValue>(_initialCapacity, comparer);

				return _items;
			}
		}

		/// <summary>
		/// Gets the number of items contained within the collection.
		/// </summary>
		public virtual int Count => _items?.Count ?? 0;

		/// <summary>
		/// Gets a value indicating whether this collection is read-only.
		/// </summary>
		public bool IsReadOnly => IsFrozen;

		/// <summary>
		/// Instantiates a new instance of <see cref="KeyedFreezableCollection{TKey, TValue}"/> class.
		/// </summary>
		protected KeyedFreezableCollection()
		{
		}

		/// <summary>
		/// Instantiates a new instance of <see cref="KeyedFreezableCollection{TKey, TValue}"/> class.
		/// </summary>
		/// <param name="initialCapacity">Specify inner items initial capacity.</param>
		protected KeyedFreezableCollection(int initialCapacity)
		{
			_initialCapacity = initialCapacity;
		}

		/// <summary>
		/// Instantiates a new instance of <see cref="KeyedFreezableCollection{TKey, TValue}"/> class.
		/// </summary>
		/// <param name="items">Specify initial items.</param>
		protected KeyedFreezableCollection(IEnumerable<TValue> items)
		{
			// A null sequence gives an empty collection here, unlike AddRange, which throws.
			if (items != null)
				AddRange(items);
		}

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		/// <param name="info">Specify serialization info.</param>
		/// <param name="context">Specify the streaming context.</param>
		/// <exception cref="ArgumentNullException"><paramref name="info"/> is <c>null</c>.</exception>
		protected KeyedFreezableCollection(SerializationInfo info, StreamingContext context) :
			this(GetItems(info))
		{
		}

		/// <summary>
		/// Gets enumerable items for serialization constructor to use.
		/// </summary>
		/// <param name="info">Specify serialization info.</param>
		private static IEnumerable<TValue> GetItems(SerializationInfo info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			// The value written is Items.Values. A missing entry or a value that is not a
			// sequence of TValue gives null, and the constructor then treats null as empty.
			return info.GetValueOrNull("Items", typeof(object)) as IEnumerable<TValue>;
		}

		/// <summary>
		/// Serializes object data into an specified serialization info.
		/// </summary>
		/// <param name="info">Specify the serialization info.</param>
		/// <param name="context">Specify the streaming context.</param>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// An empty collection writes no "Items" entry.
			if (Count > 0)
				info.AddValue("Items", Items.Values);
		}


        /// <summary>
        /// Adds an item to the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">Specify the item.</param>
        /// <exception cref="InvalidOperationException">The object is read-only or has fixed size.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
        public void Add(TValue item)
		{
            if (ReferenceEquals(item, null))
				throw new ArgumentNullException(nameof(item));

			CheckFrozen();

			AddItem(item);
		}

		/// <summary>
		/// Adds an item to the inner dictionary.
		/// </summary>
		/// <param name="item">Specify the item to add.</param>
		protected virtual void AddItem(TValue item)
		{
			// Dictionary.Add throws ArgumentException when the key is already present, so
			// duplicate keys are rejected.
			Items.Add(GetKey(item), item);
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the <see cref="KeyedFreezableCollection{TKey, TValue}"/>.
		/// </summary>
		/// <param name="items">Specify a collection.</param>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">There are duplicated keys.</exception>
		/// <exception cref="ArgumentException">One of <paramref name="items"/> is <c>null</c>.</exception>
		public void AddRange(IEnumerable<TValue> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			CheckFrozen();

			foreach (var item in items)
			{
                // Each item is checked as it comes, so items added before a null or duplicate stay
                // in the collection.
                if (ReferenceEquals(item, null))
					throw new ArgumentException("Collection contains null entries.", nameof(items));

				AddItem(item);
			}
		}

		/// <summary>
		/// Removes all items from the <see cref="ICollection{T}" />.
		/// </summary>
		/// <exception cref="InvalidOperationException">The object is read-only or has fixed size.</exception>
		public void Clear()
		{
			CheckFrozen();

			ClearItems();
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="ICollection{T}" /> contains a specific value.
		/// </summary>
		/// <param name="item">Specify the item.</param>
		public bool Contains(TValue item)
		{
			// Membership is by key only: a different object with an equal key counts as contained.
			return ContainsKey(GetKey(item));
		}

		/// <summary>
		/// Gets a value indicating whether collection contains a key.
		/// </summary>
		/// <param name="key">Specify a key.</param>
		public virtual bool ContainsKey(TKey key)
		{
            return _items != null && _items.ContainsKey(key);
		}

		/// <summary>
		/// Gets value of specified key.
		/// </summary>
		/// <param name="key">Specify the key.</param>
		/// <param name="value">Returns value of specified key if found; otherwise returns default value for the type.</param> 
		/// <returns>Returns <c>true</c> if key is found; otherwise returns <c>false</c>.</returns>
		public virtual bool TryGetValue(TKey key, out TValue value)
		{
			if (_items != null)
				return _items.TryGetValue(key, out value);

			value = default(TValue);
			return false;
		}

		/// <summary>
		/// Copies the elements of the list to the specified <see cref="Array"/>, starting at a particular index.
		/// </summary>
		/// <param name="array">Specify a destination array.</param>
		/// <param name="arrayIndex">Specify an index.</param>
		public void CopyTo(TValue[] array, int arrayIndex)
		{
            // Nothing is copied while the inner dictionary is not yet created.
            _items?.Values.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes the first occurrence of a specific item from <see cref="IList" />.
		/// </summary>
		/// <param name="item">Specify the item.</param>
		/// <returns>Returns <c>true</c> if item is successfully removed. Otherwise, <c>false</c>.</returns>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		public bool Remove(TValue item)
		{
            // Null is rejected before CheckFrozen, so null throws ArgumentNullException even on a
            // frozen collection.
            if (ReferenceEquals(item, null))
				throw new ArgumentNullException(nameof(item));

			return RemoveByKey(GetKey(item));
		}

		/// <summary>
		/// Removes specified key and its value.
		/// </summary>
		/// <param name="key">Specify key to remove.</param>
		/// <returns>Returns <c>true</c> if item is successfully removed. Otherwise, <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="key"/> is <c>null</c>.</exception>
		public bool RemoveByKey(TKey key)
		{
			// For value-type keys this null check never fires.
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			CheckFrozen();

			return RemoveItem(key);
		}

		/// <summary>
		/// Removes item with specified key from inner dictionary.
		/// </summary>
		/// <param name="key">Specify the key.</param>
		/// <returns>Returns <c>true</c> if specified key where found in the inner dictionary; otherwise returns <c>false</c>.</returns>
		protected virtual bool RemoveItem(TKey key)
		{
            return _items != null && _items.Remove(key);
        }

		/// <summary>
		/// Clears items in internal dictionary.
		/// </summary>
		protected virtual void ClearItems()
		{
            _items?.Clear();
        }

		/// <summary>
		/// Returns an enumerator that iterates through the items on <see cref="ICollection{T}" /> in the <see cref="KeyedFreezableCollection{TKey, TValue}" />.
		/// </summary>
		public virtual IEnumerator<TValue> GetEnumerator()
		{
            var items = _items?.Values;
			return (items ?? Enumerable.Empty<TValue>()).GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the items on <see cref="IList" /> in the <see cref="KeyedFreezableCollection{TKey, TValue}" />.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Copies the items on the <see cref="KeyedFreezableCollection{TKey, TValue}" /> to compatible one-dimensional array.
		/// </summary>
		/// <param name="array">Specify a destination array.</param>
		/// <param name="index">Specify destination index of copy.</param>
		void ICollection.CopyTo(Array array, int index)
		{
            var items = _items?.Values;
            ((ICollection)items)?.CopyTo(array, index);
		}

		/// <summary>
		/// Gets a value indicating whether access to this collection is synchronized (thread safe).
		/// </summary>
		bool ICollection.IsSynchronized => false;

		/// <summary>
		/// Gets an object that can be used to synchronize the inner collection.
		/// </summary>
		object ICollection.SyncRoot
		{
			get
			{
				// CompareExchange lets racing callers agree on one lock object; a losing thread's
				// object is discarded.
				if (_syncRoot == null)
					Interlocked.CompareExchange(ref _syncRoot, new object(), null);

				return _syncRoot;
			}
		}

		/// <summary>
		/// Causes freezable objects to freeze.
		/// </summary>
		protected override void FreezeOverride()
		{
			if (_items == null)
				return;

			if (!typeof(IFreezable).IsAssignableFrom(typeof(TValue)))
				return;

			// The type check above guarantees the cast succeeds for every stored value.
			foreach (var item in _items)
				((IFreezable)item.Value).Freeze();
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this <see cref="KeyedFreezableCollection{TKey, TValue}" />.
		/// </summary>
		public override string ToString()
		{
			return Count.ToString(NumberFormatInfo.CurrentInfo);
		}
	}
}
