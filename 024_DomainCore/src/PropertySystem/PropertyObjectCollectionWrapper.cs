/*
 * Strongly typed IList view over a PropertyObjectCollection that stores nothing of its own: every
 * read, write and event subscription is forwarded to the wrapped source. Reads cast the stored
 * PropertyObject to TObject at access time, and enumeration casts lazily through LINQ Cast.
 * Generic members take TObject, but the explicit non-generic IList members accept any object and
 * pass it straight to the source. The wrapper therefore sees every change made to the source, and
 * the source sees every change made through the wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// A strongly-typed, read-through Adapter for <see cref="PropertyObjectCollection"/>.
    /// Exposes TObject (a <see cref="PropertyObject"/>, e.g. <see cref="ScanRate"/> 
    /// or <see cref="SymbolLink"/>) as an <see cref="System.Collections.Generic.IList{T}"/>
    /// capable of mimicking the source collection by dynamically wrapping/unwrapping entries
    /// at access time so no separate TObject cache needed.
    /// </summary>
    public sealed class PropertyObjectCollectionWrapper<TObject>
        : ICanConfigureCapacity,
          IList<TObject>,
          IList,
          ICollection,
          INotifyCollectionChanged,
          INotifyPropertyChanged
       where TObject : PropertyObject
    {
        /// <summary>
        /// The only state of the wrapper; it is set once in the constructor and never null after
        /// that.
        /// </summary>
        private readonly PropertyObjectCollection _source;

        /// <summary>
        /// Handlers are attached to the source itself, so the sender they receive is the source
        /// collection, not this wrapper.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => _source.CollectionChanged += value;
            remove => _source.CollectionChanged -= value;
        }

        [ExcludeFromCodeCoverage]
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => ((INotifyPropertyChanged)_source).PropertyChanged += value;
            remove => ((INotifyPropertyChanged)_source).PropertyChanged -= value;
        }

        /// <summary>
        /// An entry that is not a TObject makes the cast throw InvalidCastException; the outcome
        /// for a missing name depends on the source indexer.
        /// </summary>
        public TObject this[string name] => (TObject)_source[name];

        public TObject this[int index]
        {
            get => (TObject)_source[index];
            // Any TObject is a PropertyObject, so the value is stored as is; the wrapper adds no
            // checks of its own.
            set => _source[index] = value;
        }

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_source).CopyTo(array, index);

        public int Count => _source.Count;

        bool ICollection.IsSynchronized => ((ICollection)_source).IsSynchronized;

        object ICollection.SyncRoot => ((ICollection)_source).SyncRoot;

        public PropertyObject Owner => _source.Owner;

        public PropertyObjectCollectionWrapper(PropertyObjectCollection source)
        {
            // A null source is rejected here, so no member needs to check for null later.
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        /// <summary>
        /// Returns an IEnumerator lazily wrapping child via Cast
        /// </summary>
        public IEnumerator<TObject> GetEnumerator()
            => _source.Cast<TObject>().GetEnumerator();

        [ExcludeFromCodeCoverage]
        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();

        /// <summary>
        /// The count is passed unchanged to the source, which owns the storage.
        /// </summary>
        public void EnsureCapacity(int additionalCount) => _source.EnsureCapacity(additionalCount);

        /// <summary>
        /// Appends child->back 
        /// </summary>
        public void Add(TObject item) => _source.Add(item);

        /// <summary>
        /// The non-generic path does no TObject type check, so a value of another PropertyObject
        /// type can enter here and make later typed reads throw.
        /// </summary>
        int IList.Add(object value) => ((IList)_source).Add(value);

        public void Clear() => _source.Clear();

        bool IList.Contains(object value) => ((IList)_source).Contains(value);

        int IList.IndexOf(object value) => ((IList)_source).IndexOf(value);

        void IList.Insert(int index, object value) => ((IList)_source).Insert(index, value);

        void IList.Remove(object value) => ((IList)_source).Remove(value);

        /// <summary>
        /// A null item returns false without asking the source.
        /// </summary>
        public bool Contains(TObject item) => item != null && _source.Contains(item);

        [ExcludeFromCodeCoverage]
        void ICollection<TObject>.CopyTo(TObject[] array, int arrayIndex) => _source.CopyTo(array, arrayIndex);

        public bool Remove(TObject item) => _source.Remove(item);

        /// <summary>
        /// Read through the non-generic IList, because the source is not known to implement
        /// ICollection of TObject.
        /// </summary>
        public bool IsReadOnly => ((IList)_source).IsReadOnly;

        object IList.this[int index]
        {
            get => ((IList)_source)[index];
            set => ((IList)_source)[index] = value;
        }

        public int IndexOf(TObject item) => _source.IndexOf(item);

        /// <summary>
        /// Inserts child at the given index
        /// </summary>
        public void Insert(int index, TObject item) => _source.Insert(index, item);

        public void RemoveAt(int index) => _source.RemoveAt(index);

        public bool IsFixedSize => ((IList)_source).IsFixedSize;

        public bool ContainsKey(string name) => _source.ContainsKey(name);

        public bool TryAdd(TObject item) => _source.TryAdd(item);

        public bool TryGetValue(string name, out TObject value)
        {
            // A found child is cast to TObject, so a child of another type throws instead of
            // returning false.
            if (_source.TryGetValue(name, out var child))
            {
                value = (TObject)child;
                return true;
            }
            // When the name is absent, value is null, because TObject is a reference type.
            value = default;
            return false;
        }

        /// <summary>
        /// Removes by key
        /// </summary>
        public bool RemoveByKey(string name) => _source.RemoveByKey(name);

        public void Swap(int index1, int index2) => _source.Swap(index1, index2);

    }
}
