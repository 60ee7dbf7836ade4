using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
	/// <summary>
	/// A collection that can be make read-only and do not allow any modification on the collection.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{" + nameof(DebuggerDisplay) + "}")]
	public class FreezableList<T> : IList<T>, IList, IReadOnlyList<T>, IFreezableCollection, ISerializable
	{
		/// <summary>
		/// Gets a value indicating whether it is read-only.
		/// </summary>
		[IgnoreDataMember]
		public bool IsFrozen { get; private set; }

		/// <summary>
		/// Makes it read-only.
		/// </summary>
		public void Freeze()
		{
			// Freezing is one-way and idempotent; a second call returns here so dependent items
			// are not asked to freeze again.
			if (IsFrozen)
				return;

			// Dependents are frozen before the flag is set, so an override can still touch the
			// list while it runs.
			FreezeOverride();

			IsFrozen = true;
		}

		/// <summary>
		/// Orders dependent freezable objects to freeze.
		/// </summary>
		protected virtual void FreezeOverride()
		{
			// The type check skips the loop when T cannot hold freezable items; when T is an
			// interface or base type, items that do not implement it are skipped by the
			// null-conditional call.
			if (!typeof(IFreezable).IsAssignableFrom(typeof(T)))
				return;

			foreach (var freezable in Items)
			{
				var item = freezable as IFreezable;
				item?.Freeze();
			}
		}

		/// <summary>
		/// Checks if freezed and raises an exception.
		/// </summary>
		protected void CheckFrozen()
		{
			if (IsFrozen)
				throw new InvalidOperationException("Items cannot be added when object is frozen.");
		}

		/// <summary>
		/// Tries to allocate more emory to add more items but does not add any of it.
		/// </summary>
		/// <param name="additionalItemsCount">Specify how many more items you want to add.</param>
		public void EnsureCapacity(int additionalItemsCount)
		{
			// The new capacity is the exact count needed, e.g. 10 items plus 5 more gives capacity
			// 15, rather than the doubling List<T> does on its own. This call does not check the
			// frozen state.
			var newCount = Items.Count + additionalItemsCount;
			if (Items.Capacity < newCount)
				Items.Capacity = newCount;
		}

		/// <summary>
		/// Gets the inner list.
		/// </summary>
		protected List<T> Items { get; } = new List<T>();

		/// <summary>
		/// Instantiates a new empty instance of <see cref="FreezableList{T}"/>.
		/// </summary>
		public FreezableList()
		{
		}

		/// <summary>
		/// Instantiates a new instance of <see cref="FreezableList{T}"/>.
		/// </summary>
		/// <param name="items">Specify initial items.</param>
		/// <exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
		public FreezableList(IEnumerable<T> items)
		{
			// The list is new and not frozen, so this only fails when items is null.
			AddRange(items);
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the list.
		/// </summary>
		/// <param name="items">Specify a collection.</param>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
		public void AddRange(IEnumerable<T> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			// The frozen check runs before enumeration, so a frozen list throws even for an empty
			// sequence.
			CheckFrozen();

			// Each item goes through InsertItem, so overrides see every added item. Unlike Add,
			// null items are not rejected here.
			foreach (var item in items)
				InsertItem(Count, item);
		}

		/// <summary>
		/// Instantiates a new instance of <see cref="FreezableList{T}"/>.
		/// </summary>
		/// <param name="context">Specify context of serialization.</param>
		/// <param name="info">Specify serialization info.</param>
		protected FreezableList(SerializationInfo info, StreamingContext context) :
			this(info?.GetValueOrNull("Items", typeof(IEnumerable<T>)) as IEnumerable<T> ?? Enumerable.Empty<T>())
		{
		}

		/// <summary>
		/// Serializes the list into specified serialization info.
		/// </summary>
		/// <param name="info">Specify serialization info.</param>
		/// <param name="context">Specify streaming context.</param>
		/// <exception cref="ArgumentNullException"><paramref name="info"/> is <c>null</c>.</exception>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			// An empty list writes no "Items" entry; the serialization constructor then falls back
			// to an empty sequence.
			if (Items.Count > 0)
				info.AddValue("Items", Items);
		}

		/// <summary>
		/// Gets the count of items.
		/// </summary>
		public virtual int Count => Items.Count;

		/// <summary>
		/// Gets or sets item of specified index.
		/// </summary>
		/// <param name="index">Specify the index.</param>
		public virtual T this[int index]
		{
			get => Items[index];
			set
			{
				CheckFrozen();

				// Setting at index Count is rejected; the indexer replaces items and never
				// appends.
				if (index < 0 || index >= Count)
					throw new ArgumentOutOfRangeException(nameof(index));

				SetItem(index, value);
			}
		}

		/// <summary>
		/// Adds an item to the end of the list.
		/// </summary>
		/// <param name="item">Specify the item.</param>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		public void Add(T item)
		{
            // Null is rejected before the frozen check, so a null argument throws
            // ArgumentNullException even on a frozen list.
            if (ReferenceEquals(item, null))
		        throw new ArgumentNullException(nameof(item));

			CheckFrozen();

			InsertItem(Count, item);
		}

		/// <summary>
		/// Removes all items from the list.
		/// </summary>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		public void Clear()
		{
			CheckFrozen();

			ClearItems();
		}

		/// <summary>
		/// Copies the elements of the list to the specified array.
		/// </summary>
		/// <param name="array">Specify the destination array.</param>
		/// <param name="arrayIndex">Specify the index to start writing items in the <paramref name="array"/>.</param>
		public virtual void CopyTo(T[] array, int arrayIndex)
		{
			Items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets a value indicating whether the specified item is in the list.
		/// </summary>
		/// <param name="item">Specify the item.</param>
		/// <returns>
		/// <c>true</c> if the item is in the list, otherwise <c>false</c>.
		/// </returns>
		public virtual bool Contains(T item)
		{
		    // The list never holds null through Add or Insert, so a null lookup is answered
		    // without searching.
		    if (ReferenceEquals(item, null))
		        return false;

			return Items.Contains(item);
		}

		/// <summary>
		/// Returns an <see cref="IEnumerator{T}"/> that iterates through the list.
		/// </summary>
		public virtual IEnumerator<T> GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		/// <summary>
		/// Gets index of specified item.
		/// </summary>
		/// <param name="item">Specify the item.</param>
		/// <returns>The item index.</returns>
        public virtual int IndexOf(T item)
		{
            return Items.IndexOf(item);
		}

		/// <summary>
		/// Inserts an element into the list at specified index.
		/// </summary>
		/// <param name="index">Specify the index in which item is added.</param>
		/// <param name="item">Specify the item.</param>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is invalid.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		public void Insert(int index, T item)
		{
			CheckFrozen();

			// Index equal to Count is allowed here and appends at the end.
			if (index < 0 || index > Count)
				throw new ArgumentOutOfRangeException(nameof(index));

            if (ReferenceEquals(item, null))
		        throw new ArgumentNullException(nameof(item));

			InsertItem(index, item);
		}

		/// <summary>
		/// Removes the first occurrence of specified item from the list.
		/// </summary>
		/// <param name="item">Specify the item.</param>
		/// <returns><c>true</c> if item is successfully removed, otherwise <c>false</c>.</returns>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		public bool Remove(T item)
		{
            // Unlike Contains, which returns false for null, Remove throws for null.
            if (ReferenceEquals(item, null))
		        throw new ArgumentNullException(nameof(item));

			CheckFrozen();

			var index = IndexOf(item);
			if (index < 0)
				return false;

			RemoveItem(index);
			return true;
		}

		/// <summary>
		/// Removes an item that has specified index.
		/// </summary>
		/// <param name="index">Specify the index.</param>
		/// <exception cref="InvalidOperationException">Object is frozen.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is invalid.</exception>
		public void RemoveAt(int index)
		{
			CheckFrozen();

			if (index < 0 || index >= Count)
				throw new ArgumentOutOfRangeException(nameof(index));

			RemoveItem(index);
		}

		/// <summary>
		/// Clears the inner items.
		/// </summary>
		protected virtual void ClearItems()
		{
			Items.Clear();
		}

		/// <summary>
		/// Adds an item to the inner items list.
		/// </summary>
		/// <param name="index">Specify the index in which item is to add.</param>
		/// <param name="item">Specify the item.</param>
		protected virtual void InsertItem(int index, T item)
		{
			Items.Insert(index, item);
		}

		/// <summary>
		/// Removes an item from the inner items list.
		/// </summary>
		/// <param name="index">Specify the item index to remove.</param>
		protected virtual void RemoveItem(int index)
		{
			Items.RemoveAt(index);
		}

		/// <summary>
		/// Sets the specified item on the inner items list.
		/// </summary>
		/// <param name="index">Specify the index.</param>
		/// <param name="item">Specify the item.</param>
		protected virtual void SetItem(int index, T item)
		{
			Items[index] = item;
		}

		/// <summary>
		/// Gets a value indicating whether it is read only.
		/// </summary>
		public bool IsReadOnly => IsFrozen;

		/// <summary>
		/// Returns an enumerator that iterates through the items.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets a value indicating whether access to this collection is synchronized (thread safe).
		/// </summary>
		bool ICollection.IsSynchronized => false;

		/// <summary>
		/// Gets an object that can be used to synchronize access to inner collection.
		/// </summary>
		object ICollection.SyncRoot => ((ICollection)Items).SyncRoot;

		/// <summary>
		/// Copies the items in the current list into compatible one-dimensional array, starting at a particular index.
		/// </summary>
		/// <param name="array">Specifies the array to which to copy the items.</param>
		/// <param name="index">Specifies the zero-based index in the array at which copying items begins.</param>
		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)Items).CopyTo(array, index);
		}

		/// <summary>
		/// Gets or sets an object in the list.
		/// </summary>
		/// <param name="index">Specify the index.</param>
		object IList.this[int index]
		{
			get => this[index];
			set
			{
				// A null on a reference-type list is silently ignored and does not reach the typed
				// indexer.
				if (value == null)
				{
					if (typeof(T).IsValueType)
						throw new InvalidCastException("Value cannot be null.");
				}
				else
					this[index] = (T)value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IList" /> is read-only.
		/// </summary>
		bool IList.IsReadOnly => IsFrozen || ((IList)Items).IsReadOnly;

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IList" /> has a fixed size.
		/// </summary>
		bool IList.IsFixedSize => IsFrozen || ((IList)Items).IsFixedSize;

		/// <summary>
		/// Adds an item to the <see cref="T:System.Collections.IList" />.
		/// </summary>
		/// <param name="value">Specify the item.</param>
		/// <returns>The position index into which the new element was inserted.</returns>
		int IList.Add(object value)
		{
			// A value of the wrong type throws InvalidCastException from the cast before Add runs.
			Add((T)value);
			// The new item is always appended, so its index is the last one.
			return Count - 1;
		}

		/// <summary>
		/// Determines whether the <see cref="T:System.Collections.IList" /> contains a specific value.
		/// </summary>
		/// <param name="value">Specify the item.</param>
		bool IList.Contains(object value)
		{
			// The compatibility check keeps a wrong-typed value from throwing; such a value is
			// reported as absent.
			return IsCompatibleObject(value) && Contains((T)value);
		}

		/// <summary>
		/// Determines the index of a specific item in the <see cref="T:System.Collections.IList" />.
		/// </summary>
		/// <param name="value">Specify the item.</param>
		int IList.IndexOf(object value)
		{
			if (!IsCompatibleObject(value))
				return -1;

			return IndexOf((T)value);
		}

		/// <summary>
		/// Inserts an item to the <see cref="T:System.Collections.IList" /> at the specified index.
		/// </summary>
		/// <param name="index">Specify the index.</param>
		/// <param name="value">Specify the item.</param>
		void IList.Insert(int index, object value)
		{
			Insert(index, (T)value);
		}

		/// <summary>
		/// Removes the first occurrence of a specific item from the <see cref="T:System.Collections.IList" />.
		/// </summary>
		/// <param name="value">Specify the item.</param>
		void IList.Remove(object value)
		{
			if (IsCompatibleObject(value))
				Remove((T)value);
		}

		/// <summary>
		/// Determines whether specified value is a compatible with generic list.
		/// </summary>
		private static bool IsCompatibleObject(object value)
		{
			// Null is compatible only when T accepts null, i.e. for reference or nullable types.
			return (value is T || (value == null && default(T) == null));
		}

		/// <summary>
		/// Gets string representing of object. 
		/// </summary>
		private string DebuggerDisplay => $"Count: {Count}, {Environment.NewLine}{string.Join(Environment.NewLine, this)}";
	}
}
