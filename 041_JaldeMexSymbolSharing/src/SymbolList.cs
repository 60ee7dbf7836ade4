using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
	/// <summary>
	///	SymbolList
	/// </summary>
	/// <remarks>
	/// <b>Supported platforms: </b> Windows
	/// </remarks>
	public class SymbolList : System.Collections.ICollection, IEnumerable<SymbolsListItem>, IDisposable
	{

		#region " Variables "

		SymbolsGroup											_GroupOwner = null;
		BaseSymbolsLink											_AttachedToLink = null;

		/// <summary>
		/// Keyed by item ID, so two items with the same ID cannot sit in one list, and enumeration
		/// order follows the dictionary, not any name order.
		/// </summary>
		Dictionary<string, SymbolsListItem>						_InternalList = new Dictionary<string, SymbolsListItem>();

		#endregion

		#region "Constructor/Destructor"

		/// <summary>
		/// SymbolList Constructor
		/// </summary>
		/// <param name="WithAttachedToLink">The ISymbolsLink the instance belongs to</param>
		/// <param name="WithBelongToGroup">The owner of the SymbolList</param>
		public SymbolList(ISymbolsLink WithAttachedToLink, SymbolsGroup WithBelongToGroup)
		{
			// The link must derive from BaseSymbolsLink; otherwise the field becomes null and the
			// first member that uses the link throws.
			_AttachedToLink = WithAttachedToLink as BaseSymbolsLink;

			_GroupOwner = WithBelongToGroup;
		}

		#endregion

		#region "Public properties"

		/// <summary>
		/// Gets the encapsulating Group "Owner"
		/// </summary>
		public SymbolsGroup GroupOwner
		{
			get
			{
				return _GroupOwner;
			}
		}

		/// <summary>
		/// Gets the attached ISymbolsLink "Owner"
		/// </summary>
		public ISymbolsLink AttachedToLink
		{
			get
			{
				return _AttachedToLink;
			}
		}

		/// <summary>
		/// ! DO NOT USE... SYSTEM USE ONLY 
		/// </summary>
		public object ReferenceTag
		{
			get;
			set;
		}

		#endregion

		#region "Public overridable properties"

		/// <summary>
		/// Gets the count of elements present in the list, the list may not be synchronized
		/// </summary>
		public int Count
		{
			get
			{
				return _InternalList.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether access to the ICollection is synchronized 
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the ICollection.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region "Public overridable methods"

		/// <summary>
		/// Returns an enumerator that iterates through a collection (SymbolsListItem)
		/// </summary>
		public IEnumerator<SymbolsListItem> GetEnumerator()
		{
			return _InternalList.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Copies the elements of the list to an System.Array, starting at a particular System.Array index.
		/// </summary>
		/// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from System.Collections.ICollection. The System.Array must have zero-based indexing.</param>
		/// <param name="index">index is null, is equal to or greater than the length of array. -or- The number of elements in the source System.Collections.ICollection is greater than the available space from index to the end of the destination array.</param>
		public void CopyTo(System.Array array, int index)
		{
			// Always throws, so ICollection copy helpers and LINQ methods that call CopyTo cannot
			// be used on this list.
			throw new InvalidOperationException();
		}

		#endregion

		#region "Public methods"

		/// <summary>
		///  Retrieve (locally) the SymbolsListItem associated to a given Name (only symbols!)!
		/// </summary>
		/// <param name="WithTheName">The name of the item we are looking for.</param>
		/// <returns> Returns the SymbolsListItem</returns>
		public SymbolsListItem GetLocalSymbolByName(string WithTheName)
		{
			foreach (SymbolsListItem TheSymbol in _InternalList.Values)
			{
				if (!(TheSymbol is SymbolsGroup))
				{
					if (TheSymbol.Name == WithTheName)
					{
						return TheSymbol;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Retrieve (locally) the SymbolsGroup associated to a given Name!
		/// </summary>
		/// <param name="WithTheName">Name of the group to find</param>
		/// <returns> Returns the SymbolsGroup</returns>
		public SymbolsGroup GetLocalSymbolsGroupByName(string WithTheName)
		{
			foreach (SymbolsListItem TheGroup in _InternalList.Values)
			{
				if (TheGroup is SymbolsGroup)
				{
					if (TheGroup.Name == WithTheName)
					{
						return TheGroup as SymbolsGroup;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Retrieve the SymbolsListItem associated to a given Name, all the hierarchy is analyzed.
		/// </summary>
		/// <param name="Name">Name of the SymbolList to find</param>
		/// <returns>Returns the SymbolList</returns>
		public SymbolsListItem GetByName(string Name)
		{
			SymbolsListItem TheItem;

			foreach (string TheKey in _InternalList.Keys)
			{
				TheItem = _InternalList[TheKey];

				// Items that manage sub-elements match by name unless they are groups; groups are
				// skipped here and searched in the second pass.
				if (!TheItem.ManageSubElements)
				{
					if (TheItem.Name == Name)
					{
						return TheItem;
					}
				}
				else
				{
					if (!(TheItem is SymbolsGroup))
					{
						if (TheItem.Name == Name)
						{
							return TheItem;
						}
					}
				}
			}

			// Breadth first: every direct item is tried before any nested group, so a local match
			// wins over a deeper one.
			foreach (string TheKey in _InternalList.Keys)
			{
				SymbolsGroup					TheGroup = _InternalList[TheKey] as SymbolsGroup;

				if (TheGroup != null)
				{
					TheItem = TheGroup.Symbols.GetByName(Name);

					if (TheItem != null)
					{
						return TheItem;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Retrieve the Symbol associated to a given ID, all the hierarchy is analyzed.
		/// </summary>
		/// <param name="WithID">ID of the Symbol to find.</param>
		/// <returns>Returns the Symbol</returns>
		public Symbol GetByID(string WithID)
		{
			// Looked up through the link's ID cache, so an ID that belongs to another group in the
			// same link is found too, not only items of this list.
			return _AttachedToLink.IdGenerator.GetSymbolAssociatedToID(WithID);
		}

		/// <summary>
		/// Retrieve the SymbolsGroup associated to a given ID, all the hierarchy is analyzed.
		/// </summary>
		/// <param name="WithID">ID of the Symbol to find.</param>
		/// <returns> Returns the SymbolsGroup</returns>
		public SymbolsGroup GetSymbolsGroupByID(string WithID)
		{
			return _AttachedToLink.IdGenerator.GetSymbolsGroupAssociatedToID(WithID);
		}

		/// <summary>
		/// Retrieve the SymbolsListItem associated to a given ID, all the hierarchy is analyzed.
		/// </summary>
		public IItemCommonProperties GetItemByID(string WithID)
		{
			IItemCommonProperties			TheItem = null;

			TheItem = _AttachedToLink.IdGenerator.GetSymbolAssociatedToID(WithID);

			if (TheItem == null)
			{
				TheItem = _AttachedToLink.IdGenerator.GetSymbolsGroupAssociatedToID(WithID);
			}

			return TheItem;
		}

		/// <summary>
		/// Get the list of Ids used by the item contained in the list 
		/// </summary>
		public System.Collections.IList GetIDsUsedByContainedItems()
		{
			return _InternalList.Keys.ToList();
		}

		/// <summary>
		/// Get the list of SymbolsGroup contained (locally) in the SymbolList.
		/// </summary>
		/// <returns>Returns list of SymbolsGroup</returns>
		public System.Collections.IList GetListOfSymbolsGroups()
		{
			List<SymbolsGroup>				TheList = new List<SymbolsGroup>();

			foreach (SymbolsListItem TheItem in _InternalList.Values)
			{
				if (TheItem is SymbolsGroup)
				{
					TheList.Add(TheItem as SymbolsGroup);
				}
			}

			return TheList;
		}

		/// <summary>
		/// Create a new SymbolsGroup object and add it to the SymbolList.
		/// </summary>
		/// <remarks>if publishable id ),  creates and adds a new group with type inherited from the parent or normal type if parent group type is unkonown, Otherwize Creates and add a new group for subscriber simple symbol group</remarks>
		/// <returns> Returns SymbolsGroup</returns>
		public SymbolsGroup AddNewSymbolGroup()
		{
			if (_AttachedToLink.ReadOnly)
			{
				throw new LinkAccessException(_AttachedToLink);
			}

			// The group adds itself to the owning container in its constructor, so it is not added
			// here.
			SymbolsGroup					TheValue = new SymbolsGroup(_AttachedToLink, _GroupOwner);
			return TheValue;
		}

		/// <summary>
		/// Create a new Symbol object and add it to the SymbolList.
		/// </summary>
		/// <returns>Returns the SymbolsListItem</returns>
		public Symbol AddNewSymbol()
		{
			if (_AttachedToLink.ReadOnly)
			{
				throw new LinkAccessException(_AttachedToLink);
			}

			// The new symbol already puts itself in the root list of the link in its constructor.
			// Adding it here too places it in two lists, and for the root list the same ID is
			// added twice, which throws ArgumentException.
			Symbol							TheValue = new Symbol(_AttachedToLink);

			_InternalList.Add(TheValue.ID, TheValue);
			return TheValue;
		}

		/// <summary>
		/// Clear all the internal allocations
		/// </summary>
		public void Dispose()
		{
			_InternalList.Clear();
			_InternalList = null;

			_GroupOwner = null;
			_AttachedToLink = null;
		}

		/// <summary>
		/// Compare two lists
		/// </summary>
		/// <param name="TheCompareList">List to compare</param>
		/// <returns>Return True when equals</returns>
		public bool Equals(SymbolList TheCompareList)
		{
			if (TheCompareList == null)
			{
				throw new ArgumentNullException("TheCompareList");
			}

			if (_InternalList.Count != TheCompareList.Count)
			{
				return false;
			}

			// The count check runs first, so each item only needs to be found in the other list by
			// ID; type and content must then both match.
			foreach (SymbolsListItem TheItem in this)
			{
				SymbolsListItem				TheCompare = null;

				if (TheItem is Symbol)
				{
					TheCompare = TheCompareList.GetByID(TheItem.ID);
				}
				else
				{
					TheCompare = TheCompareList.GetSymbolsGroupByID(TheItem.ID);
				}

				if (TheCompare == null)
				{
					return false;
				}

				if (TheCompare.GetType() != TheItem.GetType())
				{
					return false;
				}

				if (!TheItem.Equals(TheCompare))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Compare two lists
		/// </summary>
		/// <param name="TheCompareList">List to compare</param>
		/// <param name="OnlyUserDefined">If True compare only user defined items</param>
		/// <returns>Return True when equals</returns>
		public bool Equals(SymbolList TheCompareList, bool OnlyUserDefined = false)
		{
			if (TheCompareList == null)
			{
				throw new ArgumentNullException("TheCompareList");
			}

			// With OnlyUserDefined, total counts may differ; only the counts of user items are
			// compared after the loop.
			if (!OnlyUserDefined && (_InternalList.Count != TheCompareList.Count))
			{
				return false;
			}

			int								MyUserCount = 0;

			foreach (IItemCommonProperties TheItem in this)
			{
				if (!OnlyUserDefined || TheItem.Origin == OriginType.DefinedByUser)
				{
					MyUserCount++;

					SymbolsListItem				TheCompare = null;

					if (TheItem is SymbolsGroup)
					{
						TheCompare = TheCompareList.GetSymbolsGroupByID(TheItem.ID);
					}
					else
					{
						TheCompare = TheCompareList.GetByID(TheItem.ID);
					}

					if (TheCompare == null)
					{
						return false;
					}

					if (TheCompare.GetType() != TheItem.GetType())
					{
						return false;
					}

					if (!TheItem.Equals(TheCompare))
					{
						return false;
					}
				}
			}

			if (OnlyUserDefined)
			{
				int							CompareUserCount = 0;

				foreach (IItemCommonProperties TheItem in TheCompareList)
				{
					if (TheItem.Origin == OriginType.DefinedByUser)
					{
						CompareUserCount++;
					}
				}

				if (MyUserCount != CompareUserCount)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Add a SymbolsListItem associated to a given TheItem.
		/// </summary>
		/// <param name="Item">SymbolsListItem Item to add</param>
		public void Add(SymbolsListItem Item)
		{
			if (Item == null)
			{
				throw new ArgumentNullException("Item", "SymbolsListItem argument cannot be null!");
			}

			// Rejects the same instance, or an instance already held inside a sub-element, before
			// the name check and before anything is stored, so a failed Add leaves the list
			// unchanged.
			EnsureUniqueReference(Item);

			EnsureUniqueSymbolName(Item);

			_InternalList.Add(Item.ID, Item);

			SubscribeToItemModifiedEvent(Item);

			RaiseAddedEvent(Item);
		}

		/// <summary>
		/// Clears the list of all content, used by the Dispose method for example.
		/// </summary>
		public void Clear()
		{
			if (Count == 0)
			{
				return;
			}

			// Tells each item's Dispose that the list is clearing itself, so it does not remove
			// itself from the dictionary during the loop.
			InternalDispose = true;


			// Items are removed through a snapshot because Remove changes the dictionary, which
			// would break a live enumeration.
			SymbolsListItem[]				TheCopy = new SymbolsListItem[Count];

			_InternalList.Values.CopyTo(TheCopy, 0);

			foreach (SymbolsListItem TheItem in TheCopy)
			{
				TheItem.Remove();
			}

			TheCopy = null;

			InternalDispose = false;
			_InternalList.Clear();
		}

		/// <summary>
		/// Get a free ID from the associated to the list attached ISymbolsLink
		/// </summary>
		/// <returns>Return the next ID</returns>
		public string GetFreeID()
		{
			return _AttachedToLink.IdGenerator.GetNextSymbolID();
		}

		#endregion

		#region "Public events"

		public event SymbolListEventHandler OnElementAdded;

		public event SymbolListEventHandler OnElementModified;

		public event SymbolListEventHandler OnElementRemoving;

		#endregion

		#region "Internal properties"

		internal bool InternalDispose
		{
			get;
			set;
		}

		#endregion

		#region "Internal methods"

		internal void Remove(SymbolsListItem TheItem)
		{
			if (TheItem == null)
			{
				throw new ArgumentNullException("TheItem", "Item argument cannot be null!");
			}

            // An unknown ID is ignored, so removing twice, once from Remove and once from Dispose,
            // is harmless.
            if (!_InternalList.ContainsKey(TheItem.ID))
            {
                return;
            }

		    // Unsubscribe comes before the removing event so handler reactions do not come back as
		    // modification events from this list.
		    UnsubscribeFromItemModifiedEvent(TheItem);

		    RaiseRemovingEvent(TheItem);

            _InternalList.Remove(TheItem.ID);
		}

		internal void InternalAdd(SymbolsListItem Item, bool CheckName = true)
		{
			// Unlike Add there is no unique reference check, and UpdateAfterOwnerAdded runs after
			// the item is stored but before the added event fires. An item put back into the list
			// it left (CheckName false) skips the name check too.
			if (CheckName)
				EnsureUniqueSymbolName(Item);

			_InternalList.Add(Item.ID, Item);

			Item.UpdateAfterOwnerAdded();

			SubscribeToItemModifiedEvent(Item);

			RaiseAddedEvent(Item);
		}

		internal void ResetModifiedFlag()
		{
			// ElementAt on the key collection makes each step linear in the count, so the loop is
			// quadratic on large lists.
			for (int Index = 0; Index < _InternalList.Keys.Count; ++Index)
			{
				_InternalList[_InternalList.Keys.ElementAt(Index)].ResetModifiedFlag();
			}
		}

		internal void CloneTo(ISymbolsLink DestinationLink, SymbolsGroup TheParentGroup)
		{
			if (DestinationLink == null)
			{
				if (TheParentGroup != null)
				{
					DestinationLink = TheParentGroup.AttachedToLink;
				}
				else
				{
					throw new CloneOperationException("Clone(ISymbolsLink DestinationLink,SymbolsGroup TheParentGroup) can't be called with both null parameter");
				}
			}

			SymbolList						TheList;

			if (TheParentGroup == null)
			{
				TheList = DestinationLink.Symbols;
			}
			else
			{
				TheList = TheParentGroup.Symbols;
			}

			// The target list is emptied first, so its previous items are removed and disposed and
			// their IDs released before the copies arrive.
			TheList.Clear();

			foreach (SymbolsListItem TheItem in this)
			{
				SymbolsListItem				TheNewItem = TheItem.Clone(DestinationLink, TheParentGroup);
				TheList.InternalAdd(TheNewItem);
			}
		}

		internal SymbolList Clone(SymbolsGroup TheParentGroup)
		{
			SymbolList						TheClone = new SymbolList(_AttachedToLink, TheParentGroup);

			foreach (SymbolsListItem TheItem in this)
			{
				TheClone.Add(TheItem.Clone(_AttachedToLink, TheParentGroup));
			}

			return TheClone;
		}

		#endregion

		#region "Private methods"

		private void EnsureUniqueSymbolName(SymbolsListItem TheItem)
		{
			if (TheItem == null)
			{
				throw new ArgumentNullException("EnsureUniqueSymbolName, Item can't be null");
			}

			if (_AttachedToLink.EnsureUniqueSymbolNames)
			{
				foreach (SymbolsListItem Item in this)
				{
					if (TheItem != Item)
					{
						// A clash with a name used inside an item's sub-elements is also refused,
						// not only a direct name match.
						if ((Item.Name == TheItem.Name) || Item.IsSubElementIsUsingName(TheItem.Name))
						{
							if (_GroupOwner == null)
							{
								throw new ArgumentException("Root of the link already contains item with name " + TheItem.Name + ". Item is " + TheItem.GetType().Name, TheItem.Name);
							}
							else
							{
								throw new ArgumentException(_GroupOwner.FullName + " item list already contains item with name " + TheItem.Name + ". Item is " + TheItem.GetType().Name, TheItem.Name);
							}
						}
					}
				}
			}
		}

		private void EnsureUniqueReference(SymbolsListItem TheItem)
		{
			foreach (SymbolsListItem Item in this)
			{
				if (TheItem == Item || Item.SubElementContainsReferenceTo(TheItem))
				{
					throw new ArgumentException("The Item is already in the list");
				}
			}
		}

		private void SubscribeToItemModifiedEvent(SymbolsListItem TheItem)
		{
			TheItem.OnItemModified += Item_OnItemModified;
		}

		private void UnsubscribeFromItemModifiedEvent(SymbolsListItem TheItem)
		{
			TheItem.OnItemModified -= Item_OnItemModified;
		}

		private void Item_OnItemModified(IItemCommonProperties TheItem)
		{
			// Owner moves switch OwnerIsChanging on, so modifications made during a move are not
			// reported by this list.
			if (!TheItem.OwnerIsChanging)
			{
				if (OnElementModified != null)
				{
					OnElementModified(this, TheItem);
				}
			}
		}

		private void RaiseAddedEvent(SymbolsListItem TheItem)
		{
			if (OnElementAdded != null)
			{
				OnElementAdded(this, TheItem);
			}
		}

		private void RaiseRemovingEvent(SymbolsListItem TheItem)
		{
			if (OnElementRemoving != null)
			{
				OnElementRemoving(this, TheItem);
			}
		}

		#endregion
	}
}
