using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    /// <summary>
    /// Hash-based freezable collection without keys.
    /// </summary>
    /// <typeparam name="T">Type of the item in freezable collection.</typeparam>
    [Serializable]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class FreezableCollection<T> : ICollection<T>, IReadOnlyCollection<T>, ICollection, IFreezableCollection, IFreezable, ISerializable
    {
        protected HashSet<T> Items { get; }

        /// <summary>
        /// Instantiates a new empty collection.
        /// </summary>
        public FreezableCollection()
            : this(null)
        {
        }

        /// <summary>
        /// Instantiates a new collection holding the given items; a null sequence gives an empty
        /// collection.
        /// </summary>
        /// <param name="items">Items to add.</param>
        public FreezableCollection(IEnumerable<T> items)
        {
            Items = InitializeItems(items);
        }

        #region IFreezable

        /// <summary>
        /// <see cref="FreezableBase.IsFrozen"/>
        /// </summary>
        [IgnoreDataMember]
        public bool IsFrozen { get; private set; }

        /// <summary>
        /// <see cref="FreezableBase.Freeze"/>
        /// </summary>
        public void Freeze()
        {
            if (IsFrozen)
            {
                return;
            }

            FreezeOverride();
            IsFrozen = true;
        }

        /// <summary>
        /// When inherited in a derived class freezes every item if necessary.
        /// </summary>
        protected virtual void FreezeOverride()
        {
            // Items are frozen only when T itself implements IFreezable. For other T, such as
            // object, items are not frozen even if they implement it.
            if (!typeof(IFreezable).IsAssignableFrom(typeof(T)))
            {
                return;
            }

            foreach (var item in Items)
            {
                if (item is IFreezable freezable)
                {
                    freezable.Freeze();
                }
            }
        }

        /// <summary>
        /// Checks if the object is frozen and if so throws an exception informing what type failed to be modified.
        /// </summary>
        protected void CheckFrozen()
        {
            if (IsFrozen)
            {
                throw new InvalidOperationException(
                    string.Format(null, "Object cannot be modified once frozen."));
            }
        }

        /// <summary>
        /// Gets a frozen version of of the specified freezable collection.
        /// </summary>
        /// <param name="items">Non-frozen collection.</param>
        /// <returns>Frozen copy of the collection.</returns>
        public static FreezableCollection<T> GetAsFrozen(IEnumerable<T> items)
        {
            var result = new FreezableCollection<T>(items);
            result.Freeze();
            return result;
        }

        #endregion IFreezable

        #region ISerializable

        /// <summary>
        /// Constructs a new collection from serialized information.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected FreezableCollection(SerializationInfo info, StreamingContext context)
            : this(info?.GetValueOrNull("Items", typeof(IEnumerable<T>)) as IEnumerable<T>)
        {
        }

        /// <summary>
        /// Gets value to be serialized.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // An empty collection writes no "Items" entry; the serialization constructor then
            // gives an empty collection.
            if (Items.Count > 0)
            {
                info.AddValue("Items", Items);
            }
        }

        #endregion ISerializable

        /// <summary>
        /// Returns equality comparer to be used when checking for item equality.
        /// </summary>
        /// <returns>Equality comparer if any.</returns>
        protected virtual IEqualityComparer<T> GetEqualityComparer()
        {
            // Returning null makes the HashSet use the default comparer. An override must not rely
            // on instance state, because it may run during construction.
            return null;
        }

        /// <summary>
        /// Adds a new item to the collection.
        /// </summary>
        /// <param name="item">Item to add.</param>
        protected virtual void AddItem(T item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// Removes a item from the collection.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        protected virtual bool RemoveItem(T item)
        {
            return Items.Remove(item);
        }

        /// <summary>
        /// Clears all items from the collection.
        /// </summary>
        protected virtual void ClearItems()
        {
            Items.Clear();
        }

        /// <summary>
        /// The comparer is read before the set is built, because HashSet cannot change its comparer
        /// afterwards.
        /// </summary>
        private HashSet<T> InitializeItems(IEnumerable<T> items)
        {
            var comparer = GetEqualityComparer();

            if (items == null)
            {
                return comparer != null ? new HashSet<T>(comparer) : new HashSet<T>();
            }
            else
            {
                return comparer != null ? new HashSet<T>(items, comparer) : new HashSet<T>(items);
            }
        }

        #region ICollection<T>

        /// <summary>
        /// <see cref="ICollection{T}.Count"/>
        /// </summary>
        public virtual int Count => Items.Count;

        /// <summary>
        /// <see cref="ICollection{T}.IsReadOnly"/>
        /// </summary>
        bool ICollection<T>.IsReadOnly => IsFrozen;

        /// <summary>
        /// <see cref="ICollection{T}.Add"/>
        /// </summary>
        public void Add(T item)
        {
            CheckFrozen();
            AddItem(item);
        }

        /// <summary>
        /// <see cref="ICollection{T}.Clear"/>
        /// </summary>
        public void Clear()
        {
            CheckFrozen();
            ClearItems();
        }

        /// <summary>
        /// <see cref="ICollection{T}.Contains"/>
        /// </summary>
        public virtual bool Contains(T item)
        {
            return Items.Contains(item);
        }

        /// <summary>
        /// <see cref="ICollection{T}.Remove"/>
        /// </summary>
        public bool Remove(T item)
        {
            CheckFrozen();
            return RemoveItem(item);
        }

        /// <summary>
        /// <see cref="ICollection{T}.CopyTo"/>
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            Items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// <see cref="IEnumerable{T}.GetEnumerator"/>
        /// </summary>
        public virtual IEnumerator<T> GetEnumerator()
        {
            // HashSet's struct enumerator is boxed through this cast.
            return (IEnumerator<T>)Items.GetEnumerator();
        }

        /// <summary>
        /// <see cref="IEnumerable.GetEnumerator"/>
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion ICollection<T>

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // The null check and the frozen check both run before any item is added.
            CheckFrozen();

            foreach (var item in items)
            {
                AddItem(item);
            }
        }

        #region ICollection

        /// <summary>
        /// Copies through a temporary List so that the non-generic CopyTo gets Array type checking.
        /// </summary>
        void ICollection.CopyTo(Array array, int index) => ((ICollection)new List<T>(Items)).CopyTo(array, index);

        bool ICollection.IsSynchronized => false;

        /// <summary>
        /// SyncRoot is never assigned, so it is always null.
        /// </summary>
        object ICollection.SyncRoot { get; }

        #endregion ICollection

        public override string ToString() => PrimitiveValueConverter.ConvertToString(Count);

        private string DebuggerDisplay =>
            $"Count: {Count}, {Environment.NewLine}{string.Join(Environment.NewLine, this)}";
    }
}
