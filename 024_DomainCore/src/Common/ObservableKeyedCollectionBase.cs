using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.Common
{
    /// <summary>
    /// ObservableCollection where items also have uniqueness constraint induced by keys generated for each item.
    /// </summary>    
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "This is an observable collection, overrides needs to go down the chain.")]
    public abstract class ObservableKeyedCollectionBase<TKey, TValue> : ObservableCollection<TValue>, ICanConfigureCapacity
        where TValue : class
    {
        // Private Fields

        private Dictionary<TKey, TValue>? _keyValueMap;

        // Abstract Methods

        protected abstract TKey GetKey(TValue item);

        // Properties

        protected Dictionary<TKey, TValue> KeyValueMap
        {
            get
            {
                // Created lazily so that a GetEqualityComparer override is in effect on first use
                // rather than during base construction.
                return _keyValueMap ?? (_keyValueMap = CreateDictionary());
            }
        }

        public virtual TValue this[TKey key]
        {
            get
            {
                if (key == null)
                    throw new ArgumentNullException(paramName: "key");

                TValue value;
                if (!KeyValueMap.TryGetValue(key, out value))
                    throw new KeyNotFoundException();

                return value;
            }
        }

        // Constructors

        protected ObservableKeyedCollectionBase()
        {
        }

        protected ObservableKeyedCollectionBase(ObservableKeyedCollectionBase<TKey, TValue> collection)
            : base(collection)
        {
            // Rebuilt from the source's items using this instance's GetKey and comparer. A
            // duplicate key throws ArgumentException here.
            _keyValueMap = CreateDictionary();
            foreach (TValue item in collection)
                _keyValueMap.Add(GetKey(item), item);
        }

        private Dictionary<TKey, TValue> CreateDictionary()
        {
            var comparer = GetEqualityComparer();
            return comparer == null ? new Dictionary<TKey, TValue>() : new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        /// Make sure the underlying list's capacity is big enough to handle the next # of items -- as the list can grow fast.
        /// Caller would call this method only if confirms the underlying collection is a List implementation.
        /// </summary>
        /// <param name="additionalCount"></param>
        public void EnsureCapacity(int additionalCount)
        {
            if (!(Items is List<TValue> list))
            {
                return;
            }

            // For example, with 10 items and additionalCount 5, capacity is raised to 15 only if
            // it is below that. It never shrinks.
            int count = this.Items.Count + additionalCount;
            if (list.Capacity < count)
            {
                list.Capacity = count;
            }
        }

        // Public Methods

        public bool ContainsKey(TKey key)
        {
            if (key == null)
                throw new ArgumentNullException(paramName: "key");

            return KeyValueMap.ContainsKey(key);
        }

        public bool TryAdd(TValue item)
        {
            // Never throws on a duplicate key, but still throws on a null item or a null key.
            return InsertItem(Items.Count, item, false);
        }

        public bool TryInsert(int index, TValue item)
        {
            // index == Count is allowed and appends.
            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException(paramName: "index");
            return InsertItem(index, item, false);
        }

        /// <summary>
        /// Performs a read only search of a value matching a key. Returns false if not found.
        /// </summary>
        /// <param name="key"> to search with</param>
        /// <param name="value">the found value - is set only if found. Set to null otherwise.</param>
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (key == null)
                throw new ArgumentNullException(paramName: "key");

            return KeyValueMap.TryGetValue(key, out value);
        }

        public bool RemoveByKey(TKey key)
        {
            if (key == null)
                throw new ArgumentNullException(paramName: "key");

            int index = -1;

            IEqualityComparer<TKey> equalityComparer = GetEqualityComparer();

            // A linear scan by key rather than a map lookup, so the item is located by its current
            // key; RemoveItem then removes it from the map.
            for (int i = 0; i < Items.Count; i++)
            {
                TKey keyOfItem = GetKey(Items[i]);
                bool isMatch = equalityComparer != null ? equalityComparer.Equals(keyOfItem, key) : Equals(keyOfItem, key);
                if (isMatch)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
                return false;

            RemoveItem(index);
            return true;
        }

        protected virtual IEqualityComparer<TKey> GetEqualityComparer()
        {
            return null;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Runs after base.ClearItems has already raised the Reset notification, so handlers
            // can still see the old keys through the map.
            KeyValueMap.Clear();
        }

        /// <summary>
        /// Sealed so that every path through Collection.Insert or Add keeps the map in step;
        /// subclasses override the three-argument overload instead.
        /// </summary>
        protected override sealed void InsertItem(int index, TValue item)
        {
            InsertItem(index, item, true);
        }


        protected virtual bool InsertItem(int index, TValue item, bool throwException)
        {
            if (item == null)
                throw new ArgumentNullException(paramName: "item");

            TKey key = GetKey(item);

            if (key == null)
                throw new NotSupportedException("GetKey method must not return null.");

            
            // Before adding the value to the base list, which generates events attempt
            // to add the value to the key value map first.

            if (KeyValueMap.ContainsKey(key))
            {
                if (throwException)
                    throw new NotSupportedException("Items with same key is not supported.");
                return false;
            }
            // Added before base.InsertItem, so if the base insert throws, for example on
            // reentrancy, the key stays in the map without an item in the list.
            KeyValueMap.Add(key, item);
            
            base.InsertItem(index, item);

            return true;

        }

        protected override void RemoveItem(int index)
        {
            TValue item = Items[index];
            // Keys must not change while an item is in the collection; if one does, removal fails
            // with the exceptions below. Use ChangeKey when a key changes.
            TKey key = GetKey(item);
            if (key == null)
                throw new InvalidOperationException("GetKey method must not return null. The key may be modified after it is added to the collection.");

            // First attempt to remove the value from the map
            if (!KeyValueMap.Remove(key))
                throw new InvalidOperationException("Collection does not contains element with the key. The key may be modified after it is added to the collection.");
            // The key is gone from the map before CollectionChanged fires.
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, TValue item)
        {
            if (item == null)
                throw new ArgumentNullException(paramName: "item");

            TKey newItem = GetKey(item);
            if (newItem == null)
                throw new InvalidOperationException("GetKey method must not return null.");

            TValue oldItem = Items[index];
            TKey oldKey = GetKey(oldItem);
            if (oldKey == null)
                throw new InvalidOperationException("GetKey method must not return null. The key may be modified after it is added to the collection.");

            // First attempt to remove the value from the map
            if (!KeyValueMap.Remove(oldKey))
                throw new InvalidOperationException("Collection does not contains element with the key. The key may be modified after it is added to the collection.");

            // Make sure the dictionary does not contain the key we are about to add, then attempt to add it.
            if (KeyValueMap.ContainsKey(newItem))
            {
                // First add the value back for the old key, and then throw an exception.
                KeyValueMap.Add(oldKey, oldItem);
                throw new NotSupportedException("Items with same key is not supported.");
            }

            KeyValueMap.Add(newItem, item);

            base.SetItem(index, item);
        }

        /// <summary>
        /// Changes the key associated with a value, without changing the object order, or raising
        /// a CollectionChanged notification.
        /// </summary>
        /// <param name="oldKey"> to lookup the associated value by.</param>
        /// <param name="newKey"> to replace the old key.</param>
        protected void ChangeKey(TKey oldKey, TKey newKey)
        {
            if (oldKey == null)
                throw new ArgumentNullException(paramName: "oldKey");
            if (newKey == null)
                throw new ArgumentNullException(paramName: "newKey");

            // Throws KeyNotFoundException when oldKey is absent, and ArgumentException when newKey
            // is already present; in that second case oldKey has already been removed.
            TValue item = KeyValueMap[oldKey];
            KeyValueMap.Remove(oldKey);
            KeyValueMap.Add(newKey, item);
        }
    }

}
