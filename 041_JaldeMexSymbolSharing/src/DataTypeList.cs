using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Represents a list of data types
    /// </summary>
    public class DataTypeList : IEnumerable, ICollection, IDisposable
    {
        private DataTypesGroup _GroupOwner;
        private BaseSymbolsLink _AttachedToLink;

        private Dictionary<string, DataTypeListItem> _InternalList;

        /// <summary>
        /// Initializes data types list
        /// </summary>
        /// <param name="WithAttachedToLink">Attaching link</param>
        /// <param name="WithBelongToGroup">Member of the group</param>
        public DataTypeList(ISymbolsLink WithAttachedToLink, DataTypesGroup WithBelongToGroup)
        {
            _InternalList = new Dictionary<string, DataTypeListItem>();
            _AttachedToLink = WithAttachedToLink as BaseSymbolsLink;
            _GroupOwner = WithBelongToGroup;
        }

        /// <summary>
        /// The group which the list belongs to

        /// </summary>
        public DataTypesGroup GroupOwner
        {
            get { return _GroupOwner; }
        }

        /// <summary>
        /// Link attached to
        /// </summary>
        public ISymbolsLink AttachedToLink
        {
            get { return _AttachedToLink; }
        }


        /// <summary>
        /// A tag that can be used to mark the data type list
        /// </summary>
        public object ReferenceTag { get; set; }

        /// <summary>
        /// Count of items in list
        /// </summary>
        public int Count
        {
            get { return _InternalList.Count; }
        }

        /// <summary>
        /// Returns false,  no synchronization on list. This is not a thread-safe object.
        /// </summary>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// No synchronization on list. This is not a thread-safe object.
        /// </summary>
        public object SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Returns the first data type in the list
        /// </summary>
        public DataTypeListItem First
        {
            get
            {
                // The dictionary's enumeration order decides which item is "first". ElementAt
                // walks the values, so this costs O(n).
                var l = _InternalList.Values;
                if (l.Count > 0)
                { return l.ElementAt<DataTypeListItem>(0); }
                return null;
            }
        }

        /// <summary>
        /// Returns the last data type in the list
        /// </summary>
        public DataTypeListItem Last
        {
            get
            {
                var l = _InternalList.Values;
                if (l.Count > 0)
                { return l.ElementAt<DataTypeListItem>(l.Count - 1); }
                return null;
            }
        }

        /// <summary>
        /// Gets an enumerator for the list of data types
        /// </summary>
        /// <returns>The enumerator</returns>
        public IEnumerator GetEnumerator()
        {
            return _InternalList.Values.GetEnumerator();
        }

        /// <summary>
        /// Gives the ability to create a copy of the elements of the list in an one-dimensional array.
        /// </summary>
        /// <param name="array">Array target</param>
        /// <param name="index">Index in array where to start the copy</param>
        public void CopyTo(Array array, int index)
        {
            throw new System.InvalidOperationException();
        }


        /// <summary>
        /// Gets the data type into the list that is named with <paramref name="WithTheName"/> argument

        /// </summary>
        /// <param name="WithTheName">Name of data type</param>
        /// <returns>A data type or null if there is no data type with such name</returns>
        public DataTypeBase GetLocalDataTypeByName(string WithTheName)
        {
            foreach (DataTypeListItem item in _InternalList.Values)
            {
                if (!(item is DataTypesGroup) && item.Name == WithTheName)
                {
                    return item as DataTypeBase;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the data type group into the list that is named with <paramref name="WithTheName"/> argument
        /// </summary>
        /// <param name="WithTheName">Name of data type group</param>
        /// <returns>A data type group or null if there is no data type group with such name</returns>
        public DataTypesGroup GetLocalDataTypesGroupByName(string WithTheName)
        {
            foreach (DataTypeListItem item in _InternalList.Values)
            {
                if (item is DataTypesGroup && item.Name == WithTheName)

                {
                    return item as DataTypesGroup;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the item into the list (including inside data type group) that is named with <paramref name="WithTheName"/> argument
        /// </summary>
        /// <param name="WithTheName">The full or short name of item to retrieve</param>
        /// <returns>The item or null if there is no item with the such name</returns>
    
        public DataTypeListItem GetByName(string WithTheName)
        {
            DataTypeListItem Item;

            // The first pass looks only at direct items, so a top-level match always wins over a
            // same-named item nested inside a group.
            foreach (string ID in this._InternalList.Keys)
            {
                Item = this._InternalList[ID];
                if (!Item.ManageSubElements)
                {
                    if (Item.Name == WithTheName)
                    {


                        return Item;
                    }
                }
                else
                {
                    // Groups are skipped in the first pass. A group's name is never returned here;
                    // only its contents are searched in the second pass.
                    if (Item is DataTypesGroup)
                    {
                        continue;
                    }

                    if (Item.Name == WithTheName)
                    {
                        return Item;
                    }
                }
            }

            // The second pass goes into each group recursively, in dictionary order. The first
            // group holding a match decides the result.
            foreach (string ID in this._InternalList.Keys)
            {
                DataTypesGroup TheGroup = this._InternalList[ID] as DataTypesGroup;
                if (TheGroup != null)
                {
                    Item = TheGroup.DataTypes.GetByName(WithTheName);
                    if (Item != null)
                    {

                        return Item;
                    }
                }
            }

            return null;
        }

        /// <summary>

        /// Gets the data type (into the list) that is associated with a specific data type ID
        /// </summary>
        /// <param name="WithTheID">Target data type ID</param>
        /// <returns>A data type or null if there is no data type associated with such data type ID</returns>
        public DataTypeBase GetByID(string WithTheID)
        {
            // The lookup goes through the link's ID generator, not this dictionary. It can return
            // a data type that belongs to another list of the same link.
            return this._AttachedToLink.IdGenerator.GetDataTypeAssociatedToID(WithTheID) ;
        }

        /// <summary>
        /// Gets data type group (into the list) that is associated with a specific data type group ID
        /// </summary>
        /// <param name="WithID">Target data type group ID</param>
        /// <returns>A data type group or null if there is no data type group associated with such data type group ID</returns>
        public DataTypesGroup GetDataTypesGroupByID(string WithID)
        {
            // Like GetByID, this resolves through the link-wide ID cache, not through this list's
            // own entries.
            return _AttachedToLink.IdGenerator.GetDataTypesGroupAssociatedToID(WithID);
        }

        /// <summary>
        /// Gets the list of data type IDs that are used by the items directly contained in the list.
        /// </summary>
        /// <returns>An IList, each item of the list is a string</returns>
        public IList GetIDsUsedByContainedItems()
        {
            return _InternalList.Keys.ToList();
        }

        /// <summary>
        /// Adds a new element in list
        /// </summary>
        /// <param name="TheItem">Element to add</param>
        public void Add(DataTypeListItem TheItem)
        {
            if (TheItem == null)
            {
                throw new System.ArgumentNullException("Item", "DataTypeListItem argument cannot be null!");
            }

            // The reference check runs before the name check. Both run before the insert, so a
            // rejected item leaves the list unchanged and unsubscribed.
            EnsureUniqueReference(TheItem);
            EnsureUniqueDataTypeName(TheItem);

            // Add element
            _InternalList.Add(TheItem.ID, TheItem);

            // The subscription is made before the added event, so a handler that modifies the item
            // already produces OnElementModified.
            SubscribeToItemModifiedEvent(TheItem);

            // Raise event
            RaiseAddedEvent(TheItem);
        }

        /// <summary>
        /// Adds a new data type group
        /// </summary>
        /// <returns>The added data type group</returns>
        public DataTypesGroup AddNewDataTypesGroup()
        {
            // The group is only constructed here and never inserted into this dictionary by this
            // method.
            if (_AttachedToLink.ReadOnly)
            {

                throw new LinkAccessException(_AttachedToLink);
            }

            DataTypesGroup NewTypesGroup = new DataTypesGroup(_AttachedToLink, _GroupOwner);

            return NewTypesGroup;
        }

        /// <summary>
        /// Adds a new data type.
        /// </summary>
        /// <param name="AsDataType">The data type kind to be added</param>
        /// <returns>The new added data type</returns>
        /// <exception cref="SymbolsSharingException">Thrown if <paramref name="AsDataType"/> equals to <paramref id="DataTypeKind.NotDefined"/> or is not a complex data type.
        /// </exception>
        public DataTypeBase AddNewDataType(DataTypeKind AsDataType)
        {

            if (AsDataType == DataTypeKind.NotDefined)
            {
                throw new SymbolsSharingException("AsDataType argument cannot be NotDefined!");
            }

            DataTypeBase newDataType;
            
            // Only kind values numerically above 24 are passed on as complex kinds. Any other
            // value is rejected before anything is created or added.
            if ((int)AsDataType > 24)
            {
                // Creates returns null for a complex value it has no case for. Add would then
                // throw ArgumentNullException.
                newDataType = (DataTypeBase)DataTypeBase.Creates((ComplexDataTypeKind)AsDataType, _AttachedToLink, _GroupOwner);
            }
            
            else
            {

                throw new SymbolsSharingException("AsDataType must be complexe.");
            }

                      
            // Add runs the reference and name checks. A duplicate name throws after the instance
            // already holds a generated ID.
            Add(newDataType);
            
            return newDataType;
        }
        
        /// <summary>
        /// Replaces current element (with ID equal to TheID) with other element (ByItem)
        /// </summary>
        /// <param name="TheID">The ID of the list item to replace by another one</param>
        /// <param name="ByItem">Item to be inserted</param>
        /// <remarks>
        /// Note that the rule set by one of the two items are not preserved.
        /// </remarks>
        public void ReplaceItemWithID(string TheID, DataTypeListItem ByItem)
        {
            if (ByItem == null)
            {
                throw new ArgumentNullException("ByItem", "ByItem can't be null");
            }

            // Null is checked before read-only, so a null ByItem throws ArgumentNullException even
            // on a read-only link.
            if (_AttachedToLink.ReadOnly)
            {
                throw new LinkAccessException(_AttachedToLink.ID);
            }

            if (!_InternalList.ContainsKey(TheID))
            {
                throw new SymbolsSharingException("List doesn't contain Element " + TheID + " to be replaced ");
            }

            // The old item is unsubscribed first, so its later changes no longer raise
            // OnElementModified on this list.
            UnsubscribeFromItemModifiedEvent(_InternalList[TheID]);
            // ByItem is stored under TheID whatever its own ID is, and without the name or
            // reference checks that Add runs.
            _InternalList[TheID] = ByItem;
            SubscribeToItemModifiedEvent(ByItem);

            if (OnElementModified != null)
            {
                // A replacement is reported as a modification, not as a removal followed by an
                // addition.
                OnElementModified.Invoke(this, ByItem);
            }
        }

        /// <summary> 
        /// Removes all elements in the list
        /// </summary>
        public void Clear()
        {
            if (Count == 0)
            { return; }

            // While this flag is set, each item's Remove skips removing itself from this list one
            // by one, so the whole dictionary is emptied once at the end.
            this.InternalDispose = true;

            // Items are first copied into an array because item.Remove disposes the item and may
            // touch this list. Enumerating the dictionary directly would fail if it changed during
            // the loop.
            var Items = new DataTypeListItem[Count];
            _InternalList.Values.CopyTo(Items, 0);

            foreach (var item in Items)
            {
                item.Remove();
            }

            Items = null;
            // The flag is reset before the final Clear, so later single removals work normally
            // again.
            InternalDispose = false;

            // Clear raises no OnElementRemoving events, because Remove is skipped on this list
            // while InternalDispose is true.
            _InternalList.Clear();
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="DataTypeList"/> is reclaimed by garbage collection.
        /// </summary>
        /// <remarks>It's not mandatory to call this method. However it helps garbage collector to faster the garbage. Introduced in V2.3.0</remarks>
        public void Dispose()
        {
            // Optimizes garbage
            _InternalList.Clear();
            // After Dispose, the list and the link reference are null. Any further member call on
            // this list throws NullReferenceException.
            _InternalList = null;
            _GroupOwner = null;
            _AttachedToLink = null;
        }

        /// <summary>
        /// Gets a free and usable data type identifier (ID). DataTypeID are unique per link.
        /// </summary>
        public string GetFreeID()
        {
            return _AttachedToLink.IdGenerator.GetNextDataTypeID();
        }

        /// <summary>
        /// Compares two data type list.
        /// </summary>
        /// <param name="TheCompareList">The one to compare with</param>
        /// <returns>True if the current instance is equal to <paramref name="TheCompareList"/></returns>
        /// <remarks>Note that overloading the method Equals is still not enough to be compliant with hash table etc. So it is still recommanded to use the method instead of operator (=).</remarks>
        public bool Equals(DataTypeList TheCompareList)
        {
            if (TheCompareList == null)
            {
                throw new ArgumentNullException("TheCompareList");
            }

            // Items are matched by ID, not by position, so two lists with the same items in a
            // different order compare equal.
            if (this.Count != TheCompareList.Count)
            {
                return false;
            }

            foreach (DataTypeListItem theItem in this)
            {
                DataTypeListItem theCompareItem;
                if (theItem is DataTypesGroup)
                {
                    // Groups and data types are resolved through separate ID lookups on the other
                    // list's link, because they live in separate ID caches.
                    theCompareItem = TheCompareList.GetDataTypesGroupByID(theItem.ID);
                }
                else
                {
                    theCompareItem = TheCompareList.GetByID(theItem.ID);
                }
                if (theCompareItem == null)
                {
                    return false;
                }
                // Exact runtime types must match, so, for example, an array and a structure with
                // the same ID are never equal.
                if (theCompareItem.GetType() != theItem.GetType())
                {
                    return false;

                }

                if (!theItem.Equals(theCompareItem))
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Compares two data type list and uses another facility offered by the Origin flag
        /// </summary>
        /// <param name="TheCompareList">The one to compare with</param>
        /// <param name="OnlyUserDefined">if true, only user defined items are compared (Origin is set supported since V2.2)
        /// </param>
        /// <returns>True if the current instance is equal to <paramref name="TheCompareList"/>
        /// </returns>
        /// <remarks>Note that overloading the method Equals is still not enough to be compliant with hash table etc. So it is still recommanded to use the method instead of operator (=).</remarks> 

        public bool Equals(DataTypeList TheCompareList, bool OnlyUserDefined)
        {
            if (TheCompareList == null)
            {
                throw new ArgumentNullException("TheCompareList");
            }

            // Without the filter, the counts must match. With it, counts are checked after the
            // loop on user-defined items only.
            if (OnlyUserDefined == false && this.Count != TheCompareList.Count)
            {
                return false;
            }

            int ThisCount = 0;

            foreach (DataTypeListItem theItem in this)
            {
                // When OnlyUserDefined is true, items of any other origin are ignored on both
                // sides.
                if ((OnlyUserDefined == false) || (theItem.Origin == OriginType.DefinedByUser))
                {
                    ThisCount++;

                    DataTypeListItem theCompareItem;
                    if (theItem is DataTypesGroup)
                    {
                        theCompareItem = TheCompareList.GetDataTypesGroupByID(theItem.ID);
                    }
                    else
                    {
                        theCompareItem = TheCompareList.GetByID(theItem.ID);
                    }
                    if (theCompareItem == null)
                    {
                        return false;
                    }
                    if (theCompareItem.GetType() != theItem.GetType())
                    {
                        return false;
                    }
                    if (!theItem.Equals(theCompareItem))
                    {
                        return false;
                    }
                }
            }

            // This second count catches user-defined items that exist only in TheCompareList; the
            // loop above sees only this list's items. Example: if this list has 2 user-defined
            // items and the other has 3, the method returns false here.
            if (OnlyUserDefined == true)
            {
                int ResultCount = 0;

                foreach (DataTypeListItem theCompareItem in TheCompareList)
                {
                    if (theCompareItem.Origin == OriginType.DefinedByUser)
                    {
                        ResultCount++;
                    }
                }
                if (ThisCount != ResultCount)
                {
                    return false;
                }
            }


            return true;
        }


        /// <summary>

        /// Raised when a new data type is added in the current list
        /// </summary>
        public event DataTypesListEventHandler OnElementAdded;

        /// <summary>
        /// Raised when a data type is modified (via data type modifier)
        /// </summary>

        public event DataTypesListEventHandler OnElementModified;

        /// <summary>
        /// Raised when data type is going to removed from current list
        /// </summary>
        public event DataTypesListEventHandler OnElementRemoving;



        #region non exposed properties

        internal bool InternalDispose { get; set; }
            
        internal void Remove(DataTypeListItem TheItem)
        {
            if (TheItem == null)
            {
                throw new ArgumentNullException("TheItem", "DataTypeListItem argument cannot be null!");
            }
            // Removing an item that is not in the list by ID is a silent no-op.
            if (!_InternalList.ContainsKey(TheItem.ID))
            { return; }

            // The item is unsubscribed before the removing event, so handlers that change it do
            // not raise OnElementModified.
            UnsubscribeFromItemModifiedEvent(TheItem);

            // The event fires while the item is still in the dictionary, so handlers can still
            // look it up.
            RaiseRemovingEvent(TheItem);

            _InternalList.Remove(TheItem.ID);
        }

        /// <summary>
        /// Adds internally an element to list
        /// </summary>
        /// <param name="TheItem">Element to add</param>
        internal void InternalAdd(DataTypeListItem TheItem, bool CheckName = true)
        {
            // Ensure uniqueness of topological name, unless the item is put back into the list it
            // left (CheckName false)
            if (CheckName)
                EnsureUniqueDataTypeName(TheItem);

            // Insert item in list
            _InternalList.Add(TheItem.ID, TheItem);

            SubscribeToItemModifiedEvent(TheItem);

            // Raise event
            RaiseAddedEvent(TheItem);
        }

        internal void ResetModifiedFlag()
        {
            foreach (string ID in _InternalList.Keys)
            {
                _InternalList[ID].ResetModifiedFlag();
            }
        }

        internal void ReplaceItemBy(DataTypeListItem TheItem, DataTypeListItem ByItem)
        {
            if (!_InternalList.ContainsKey(TheItem.ID))
            {
                throw new SymbolsSharingException("List doesn't contain Element to be replaced " + TheItem.ToString());
            }

            // Unsubscribe

            UnsubscribeFromItemModifiedEvent(_InternalList[TheItem.ID]);

            _InternalList[TheItem.ID] = ByItem;

            SubscribeToItemModifiedEvent(ByItem);

            if (OnElementModified != null)
            {
                OnElementModified.Invoke(this, ByItem);
            }
        }

        #endregion

        #region internal stuffs

        private void EnsureUniqueDataTypeName(DataTypeListItem TheItem)
        {
            if (TheItem == null)
            {
                throw new ArgumentNullException("EnsureUniqueSymbolName, Item can't be null");
            }

            // First looking for Topological name unicity (only if the Link property MustBeUnique is set to true)
            if (_AttachedToLink.EnsureUniqueDataTypeNames)
            {
                // The name check runs only when the link requires unique names. It also compares
                // against names used inside each item's sub-elements.
                foreach (DataTypeListItem i in this)
                {
                    // Equal item not a problem
                    if (!(TheItem == i))
                    {
                        if (i.Name == TheItem.Name || i.IsSubElementIsUsingName(TheItem.Name))
                        {
                            throw new ArgumentException(string.Format("List already contains data type {0}", TheItem.Name), "TheItem");
                        }
                    }
                }
            }
        }


        private void EnsureUniqueReference(DataTypeListItem TheItem)
        {
            foreach (DataTypeListItem i in this)
            {
                // An item is rejected if it is already in the list or is referenced from a
                // sub-element of any listed item.
                if (TheItem == i || i.SubElementContainsReferenceTo(TheItem))
                {
                    throw new ArgumentException("The Item is already in the list");
                }

            }
        }

        private void SubscribeToItemModifiedEvent(DataTypeListItem TheItem)
        {
            TheItem.OnItemModified += Item_OnItemModified;
        }

        private void UnsubscribeFromItemModifiedEvent(DataTypeListItem TheItem)
        {
            TheItem.OnItemModified -= Item_OnItemModified;
        }

        private void Item_OnItemModified(IItemCommonProperties TheItem)
        {
            // Changes raised while the item's owner is being switched are not forwarded. The
            // GroupOwner setter reports such a move through its own events.
            if (!TheItem.OwnerIsChanging)
            {
                if (OnElementModified != null)
                {
                    OnElementModified.Invoke(this, TheItem);
                }
            }
        }

        private void RaiseAddedEvent(DataTypeListItem TheItem)
        {
            if (OnElementAdded != null)
            {
                OnElementAdded.Invoke(this, TheItem);
            }
        }

        private void RaiseRemovingEvent(DataTypeListItem TheItem)
        {
            if (OnElementRemoving != null)
            {
                OnElementRemoving.Invoke(this, TheItem);
            }
        }

        #endregion
    }

    /// <summary>
    /// Root class for all other classes that represent data type
    /// </summary>
    [CLSCompliant(false)]
    public abstract class DataTypeBase : DataTypeListItem
    {
        /// <summary>
        /// Virtual method used to clear all, for instance before  converting into another data type, managed by the DataType
        /// </summary>
        protected abstract void OnClearSpecificDataAndEvents();

        /// <summary>
        /// Raised when the data type is replaced in the library by using a facility to replace a data type (available since V > 1.1 of the library) 
        /// </summary>
        public event DataTypeReplacedEventHandler OnDataTypeReplaced;
        /// <summary>
        /// Occurs when data type owner has changed

        /// </summary>
        public event DataTypeEventHandler OnGroupOwnerChanged;
        /// <summary>
        /// Occurs when access mode has been changed
        /// </summary>
        public event DataTypeEventHandler OnAccessModeChanged;
        /// <summary>
        /// Occurs when synchronous mode has been changed
        /// </summary>
        public event DataTypeEventHandler OnSynchronousChanged;
        /// <summary>
        /// Occurs when unit has been changed
        /// </summary>
        public event DataTypeEventHandler OnUnitChanged;


        /// <summary>
        /// Raised when the extern size has been changed
        /// </summary>
        public event DataTypeEventHandler OnExternDataSizeChanged;

        /// <summary>
        /// Data type kind
        /// </summary>
        public ComplexDataTypeKind Kind
        {
            get { return _Kind; }
        }

        /// <summary>
        /// Data type group owner
        /// </summary>
        public DataTypesGroup GroupOwner
        {
            get { return _GroupOwner; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (_GroupOwner != value)
                {
                    // This flag is set for the whole move, so the list handlers ignore
                    // modification events raised by the item during remove and add.
                    _OwnerIsChanging = true;
                    // On the first assignment after construction, the item is not yet in any list,
                    // so removal and insertion are both skipped.
                    if (_GroupOwnerInitialized)
                    {
                        // Removing From memories of current parent
                        if (_GroupOwner != null)
                        {
                            // The item leaves the old list before the full name is rebuilt, so the
                            // old list raises its removing event with the old name.
                            _GroupOwner.DataTypes.Remove(this);
                        }
                        else
                        {
                            _AttachedToLink.DataTypes.Remove(this);
                        }
                    }

                    DataTypesGroup OldGroupOwner = _GroupOwner;
                    _GroupOwner = value;
                    // The full name is rebuilt before insertion, so the target list checks
                    // uniqueness against the new owner path.
                    BuildFullName();

                    if (_GroupOwnerInitialized)
                    {
                        // Inserting in memory of new parent
                        try
                        {
                            if (_GroupOwner != null)
                            {
                                // Add runs the name and reference checks. If it throws, the item
                                // goes back to its old owner and list before the exception is rethrown.
                                _GroupOwner.DataTypes.Add(this);
                            }
                            else
                            {
                                _AttachedToLink.DataTypes.Add(this);
                            }
                        }
                        catch
                        {
                            _GroupOwner = OldGroupOwner;
                            BuildFullName();
                            if (_GroupOwner != null)
                            {
                                _GroupOwner.DataTypes.InternalAdd(this, false);
                            }
                            else
                            {
                                _AttachedToLink.DataTypes.InternalAdd(this, false);
                            }
                            _OwnerIsChanging = false;
                            throw;
                        }
                        _GroupOwnerInitialized = true;
                    }

                    // Raise event
                    if (OnGroupOwnerChanged != null)
                    {
                        OnGroupOwnerChanged.Invoke(this);
                    }
                    HasBeenModified();
                    // The flag is reset here on a normal exit, and before rethrowing when the
                    // insertion into the new list fails.
                    _OwnerIsChanging = false;
                }
            }
        }


        /// <summary>
        /// Get or Set Access mode associated with the data type instance
        /// </summary>
        public virtual AccessMode Access
        {
            get { return _Access; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                // NotSet is rejected even when it equals the current value, because this check
                // comes before the equality test.
                if (value == AccessMode.NotSet)
                {
                    throw new SymbolsSharingException("Value AccessMode.NotSet not allowed on DataType");
                }
                if (_Access != value)
                {
                    _Access = value;
                    RaiseAccessModified();
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Get or Set Synchronous mode associated with the data type instance
        /// </summary>
        public virtual bool Synchronous
        {
            get { return _Synchronous; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (_Synchronous != value)
                {
                    _Synchronous = value;
                    if (OnSynchronousChanged != null)
                    {
                        OnSynchronousChanged.Invoke(this);
                    }
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Returns witch kind of data type supports the synchronous mode
        /// </summary>
        public virtual bool SupportsSynchronous
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether this data type support Unit object or not
        /// </summary>
        public bool SupportsUnit
        {
            get
            {
                return _SupportsUnit;
            }
        }



        /// <summary>
        /// Returns Displayer Unit of current data type in a read only mode
        /// </summary>
        public Unit Unit
        {
            get { return _Unit; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (!_SupportsUnit)
                {
                    throw new SymbolsSharingException("This DataType doesn\'t support Unit");
                }
                // When the unit object changes, the subscription moves from the old unit to the
                // new one, so only the current unit can raise OnUnitChanged here.
                if (_Unit != value)
                {
                    if (_Unit != null)
                    {
                        _Unit.OnUnitChanged -= WhenUnitChanged;
                    }
                    _Unit = value;
                    if (_Unit != null)
                    {
                        _Unit.OnUnitChanged += WhenUnitChanged;
                    }
                    // The event and the modified flag are raised even when the unit is set to
                    // null.
                    WhenUnitChanged();
                }
            }
        }

        /// <summary>
        /// Indicates the extern data size of the data type.
        /// </summary>
        /// <remarks>
        /// Include since V2.3.0
        /// </remarks>
        public int ExternDataSize
        {
            get
            {
                return _ExternDataSize;
            }
            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (_ExternDataSize != value)
                {
                    _ExternDataSize = value;
                    if (OnExternDataSizeChanged != null)
                    {
                        OnExternDataSizeChanged.Invoke(this);
                    }
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Removes instance from current list
        /// </summary>
        /// <remarks>
        /// Since V2.2.1
        /// </remarks>
        public override void Remove()
        {
            // Items that never joined a list, or have already been removed, skip list removal and
            // are only disposed.
            if (_GroupOwnerInitialized)
            {
                DataTypeList theList;

                if (_GroupOwner != null)
                {
                    theList = _GroupOwner.DataTypes;
                }
                else
                {
                    theList = _AttachedToLink.DataTypes;
                }

                // If the parent list is in a disposing sequence, it's not necessary to remove a specific element, so don't perform any action to be faster during the disposing sequence
                if (!theList.InternalDispose)
                {
                    theList.Remove(this);
                }
                // The flag is reset before Dispose, so Dispose does not try to remove this item
                // from its list a second time.
                _GroupOwnerInitialized = false;
            }

            Dispose();
        }



        #region static methods

        /// <summary>
        /// Creates a new complex data type instance
        /// </summary>
        /// <param name="TheKind">Kind of the new complex data type</param>
        /// <param name="AttachedTo">Optional attached link</param>
        /// <param name="TheParentGroup">Optional parent data type group</param>
        /// <returns>An new instance of a data type, or null if the <paramref name="TheKind"/> is not a complex one</returns>
        public static dynamic Creates(ComplexDataTypeKind TheKind, ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup)
        {
            // For a kind with no case, null is returned instead of throwing. Callers must check
            // the result.
            DataTypeBase theDataType = null;

            switch (TheKind)
            {
                case ComplexDataTypeKind.NamedBasicType:
                    theDataType = new NamedBasicDataType(AttachedTo, TheParentGroup);
                    break;
                case ComplexDataTypeKind.Enumeration:
                    theDataType = new EnumerationDataType(AttachedTo, TheParentGroup);
                    break;
                case ComplexDataTypeKind.Array:
                    theDataType = new ArrayDataType(AttachedTo, TheParentGroup);
                    break;
                case ComplexDataTypeKind.Structure:
                    theDataType = new StructureDataType(AttachedTo, TheParentGroup);
                    break;
                case ComplexDataTypeKind.FunctionBlock:
                    theDataType = new FunctionBlockDataType(AttachedTo, TheParentGroup);
                    break;
            };

            return theDataType;
        }

        /// <summary>
        /// Creates a new complex data type instance
        /// </summary>
        /// <param name="TheKind">Kind of the new complex data type</param>
        /// <param name="AttachedTo">Optional attached link</param>
        /// <param name="TheParentGroup">Optional parent data type group</param>
        /// <param name="WithId">Data type ID</param>
        /// <param name="WithName">Data type name</param>
        /// <returns>An new instance of a data type, or null if the <paramref name="TheKind"/> is not a complex one</returns>
        public static dynamic Creates(ComplexDataTypeKind TheKind, ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithId, string WithName)
        {
            DataTypeBase theDataType = null;

            switch (TheKind)
            {
                case ComplexDataTypeKind.NamedBasicType:
                    theDataType = new NamedBasicDataType(AttachedTo, TheParentGroup, WithId, WithName);
                    break;
                case ComplexDataTypeKind.Enumeration:
                    theDataType = new EnumerationDataType(AttachedTo, TheParentGroup, WithId, WithName);
                    break;
                case ComplexDataTypeKind.Array:
                    theDataType = new ArrayDataType(AttachedTo, TheParentGroup, WithId, WithName);
                    break;
                case ComplexDataTypeKind.Structure:
                    theDataType = new StructureDataType(AttachedTo, TheParentGroup, WithId, WithName);
                    break;
                case ComplexDataTypeKind.FunctionBlock:
                    theDataType = new FunctionBlockDataType(AttachedTo, TheParentGroup, WithId, WithName);
                    break;
            };

            return theDataType;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Replaces current instance by <paramref name="TheNewDataType"/>. Note this method keeps the same data type ID.
        /// </summary>
        /// <param name="TheNewDataType">The new data type to replace given data type by</param>
        public void ReplaceThisTypeWith(DataTypeBase TheNewDataType)
        {
            // The read-only check comes first, so a read-only link leaves both instances
            // untouched.
            if (_AttachedToLink.ReadOnly)
            {
                throw new LinkAccessException(_AttachedToLink.ID);
            }

            // Removing from list any reference of this instance in memory

            base.ReplaceThisTypeWith(TheNewDataType);

            // The link check runs after the base replacement has already run. A mismatch throws
            // with that work already done.
            if (!(TheNewDataType._AttachedToLink == _AttachedToLink))
            {
                throw new SymbolsSharingException("The DataType attached link does not match the TheNewDataType");
            }

            if (this.GroupOwner != null)
            {
                // Remove and then Add run the usual list events and checks. Add throws if
                // TheNewDataType's name clashes in the group.
                GroupOwner.DataTypes.Remove(this);
                GroupOwner.DataTypes.Add(TheNewDataType);

                // At this point the owner is usually already equal, in which case the setter does
                // nothing.
                TheNewDataType.GroupOwner = GroupOwner;
            }

            // The replacement is marked modified so that it is picked up as changed.
            TheNewDataType._ModifiedFlag = true;

            if (OnAccessModeChanged != null)
            {
                // Each handler list is cloned to the new instance and cleared on the old one, so
                // subscribers move with the replacement.
                TheNewDataType.OnAccessModeChanged = (DataTypeEventHandler)OnAccessModeChanged.Clone();
                OnAccessModeChanged = null;
            }

            if (this.OnGroupOwnerChanged != null)
            {
                TheNewDataType.OnGroupOwnerChanged = (DataTypeEventHandler)OnGroupOwnerChanged.Clone();
                OnGroupOwnerChanged = null;
            }

            if (this.OnDataTypeDeleted != null)
            {
                TheNewDataType.OnDataTypeDeleted = (DataTypeEventHandler)OnDataTypeDeleted.Clone();
                OnDataTypeDeleted = null;
            }

            if (this.OnExternDataSizeChanged != null)
            {
                TheNewDataType.OnExternDataSizeChanged = (DataTypeEventHandler)OnExternDataSizeChanged.Clone();
                OnExternDataSizeChanged = null;
            }

            if (this.OnUnitChanged != null)
            {
                TheNewDataType.OnUnitChanged = (DataTypeEventHandler)OnUnitChanged.Clone();
                OnUnitChanged = null;
            }

            // OnDataTypeReplaced is invoked while it is still attached to the old instance, and
            // only handed over afterwards, so subscribers get the notification once.
            if (this.OnDataTypeReplaced != null)
            {
                this.OnDataTypeReplaced.Invoke(this, TheNewDataType);
            }

            // then delegate
            if (this.OnDataTypeReplaced != null)
            {

                TheNewDataType.OnDataTypeReplaced = (DataTypeReplacedEventHandler)OnDataTypeReplaced.Clone();
                OnDataTypeReplaced = null;
            }


        }


        /// <summary>
        /// Replaces current instance information by another data type instance type (<paramref name="TheNewDataTypeKind" />). Note: All sub elements
        /// </summary>
        /// <param name="TheNewDataTypeKind"> The new data type kind to replace given data type by</param>
        /// <returns> A new instance of the data type passed as argument</returns>
        public DataTypeBase ReplaceThisTypeByNewKind(ComplexDataTypeKind TheNewDataTypeKind)
        {
            if (Kind == TheNewDataTypeKind)
            {
                throw new SymbolsSharingException("This Datatype is already a " + Kind.ToString() + " DataType");
            }

            // You have to release it immediatly since below something is reallocated (optimizing garbage)

            _AttachedToLink.IdGenerator.ReleaseDataTypeID(_ID);

            DataTypeBase replacedBy = null;


            // Each constructor below takes over this instance's ID, list slot, access, synchronous
            // mode and some event handlers. If a kind is not listed here, replacedBy stays null
            // and the copy that follows runs against null.
            switch (TheNewDataTypeKind)
            {
                case ComplexDataTypeKind.NamedBasicType:
                    replacedBy = new NamedBasicDataType(this);
                    break;
                case ComplexDataTypeKind.Enumeration:
                    replacedBy = new EnumerationDataType(this);
                    break;
                case ComplexDataTypeKind.Array:
                    replacedBy = new ArrayDataType(this);
                    break;
                case ComplexDataTypeKind.Structure:
                    replacedBy = new StructureDataType(this);
                    break;
                case ComplexDataTypeKind.FunctionBlock:
                    replacedBy = new FunctionBlockDataType(this);
                    break;
            };

            // ID and name are cleared only after the replacement has taken them over. From here
            // on, this instance no longer claims them in the list or in the ID cache.
            _ID = null;
            _Name = null;

            // This runs after _ID and _Name are cleared, so whatever the copy reads from this
            // instance no longer carries the old ID and name.
            this.CopyDataTypeListItempropertiesTo(replacedBy);

            // The unit is cloned rather than shared, so the replacement and the old instance never
            // hold the same Unit object after this point.
            if (_Unit != null)
            {
                replacedBy._Unit = _Unit.Clone();
            }

            // Before deleting this instance, we have call the method which are associated to delete all sub-elements (including events) managed by this instance. For example, replacing an array become a scalar type, so we have to release all ranges managed by this array
            OnClearSpecificDataAndEvents();

            // publish event
            if (this.OnDataTypeReplaced != null)
            {
                // Subscribers receive both the old and the new instance. The old one no longer has
                // an ID or a name at this point.
                this.OnDataTypeReplaced.Invoke(this, replacedBy);
            }

            return replacedBy;
        }


        /// <summary>
        /// Converts a complex data type (<paramref name="TheType"/>) into the corresponding DataTypeKind value
        /// </summary>
        /// <param name="TheType">Complex data type to convert</param>
        /// <returns>The DataTypeKind corresponding to <paramref name="TheType"/></returns>
        public static DataTypeKind ConvertAsDataTypeKind(ComplexDataTypeKind TheType)
        {
            // This is a plain numeric cast. It relies on each ComplexDataTypeKind value having the
            // same number as the matching DataTypeKind value.
            return (DataTypeKind)TheType;
        }


        /// <summary>
        /// Release any resources used by current instance
        /// </summary>
        public override void Dispose()
        {
            // Event
            if (OnDataTypeDeleted != null)
            {
                // Deletion is announced before the unit and list links are removed, so handlers
                // still see a complete item.
                OnDataTypeDeleted.Invoke(this);
            }

            // Removes the relation with Unit
            if (_Unit != null)
            {
                _Unit.OnUnitChanged -= WhenUnitChanged;
                _Unit = null;
            }

            // Removing
            if (_GroupOwnerInitialized)
            {
                DataTypeList theList;

                if (_GroupOwner != null)
                {
                    theList = _GroupOwner.DataTypes;
                }
                else
                {
                    theList = _AttachedToLink.DataTypes;
                }

                // Inside a list Clear, the list empties itself at the end, so a per-item removal
                // is skipped.
                if (!theList.InternalDispose)
                {
                    theList.Remove(this);
                }
            }

            // Continue the disposing sequence
            base.Dispose();
        }


        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current DataTypeBase.</returns>
        public override int GetHashCode()
        {
            // Enum and bool hashes are packed into separate bit ranges. Example: kind hash 3,
            // access hash 2 and synchronous true give (3 << 16) + (2 << 8) + 1 = 197121.
            int returnValue = ((Kind.GetHashCode() << 16) + (_Access.GetHashCode() << 8) + _Synchronous.GetHashCode());

            // The group and unit hashes are added on top, so moving an item to another group or
            // changing its unit changes its hash code.
            if (GroupOwner != null)
            {
                returnValue += _GroupOwner.GetHashCode();
            }

            if (this.Unit != null)
            {
                returnValue += _Unit.GetHashCode();
            }

            return base.GetHashCode() ^ returnValue;
        }

        /// <summary>
        /// Determines whether the specified DataTypeBase is equal to the current DataTypeBase.
        /// </summary>
        /// <param name="With">The DataTypeBase instance to compare with the current DataTypeBase</param>
        /// <returns>true if the specified DataTypeBase is equal to the current DataTypeBase; otherwise, false</returns>
        /// <remarks>Note that overloading the method Equals is still not enough to be compliant with hash table etc. So it is still recommanded to use the method insteadof operator (=)</remarks>
        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }
            var other = With as DataTypeBase;

            if (other == null)
            {
                return false;
            }

            bool toReturn = (base.Equals(With) && (_Kind == other._Kind) && _Synchronous == other._Synchronous && _Access == other._Access);

            if (toReturn)
            {
                // A group on only one side makes the items unequal. With a group on both sides,
                // only the group IDs are compared.
                if (_GroupOwner != null || other._GroupOwner != null)
                {
                    if (_GroupOwner != null && other._GroupOwner != null)
                    {
                        toReturn &= _GroupOwner.ID == other._GroupOwner.ID;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (toReturn)
            {
                // The unit is compared only when this instance has one. If this side has no unit,
                // a unit on the other side does not affect the result.
                if (_Unit != null)
                {
                    toReturn &= _Unit.Equals(other._Unit);
                }
            }
            return toReturn;
        }


        /// <summary>
        /// Simple cloning method from current link to another one
        /// </summary>
        /// <param name="DestinationLink">Link to clone data type to</param>
        /// <remarks> Intoduced in version 1.3.0</remarks>
        public void SimpleCloneTo(ISymbolsLink DestinationLink)
        {
            // A destination link that is not an InternalSymbolsLink reaches the clone as null.
            InternalSimpleCloneTo(DestinationLink as InternalSymbolsLink);
        }

        #endregion

        /// <summary>
        /// This constructor is used only when the kind changes. It reuses the ID of
        /// ReplacedDataTypeBase and puts itself in that item's dictionary slot instead of adding a
        /// new entry.
        /// </summary>
        internal DataTypeBase(ComplexDataTypeKind TheKind, DataTypeBase ReplacedDataTypeBase)
            : base(ReplacedDataTypeBase)
        {
            _IDCacheType = IDCacheType.DataType;
            _Kind = TheKind;

            // The ID cache is re-pointed to this instance, so GetByID and list comparisons resolve
            // the old ID to the replacement.
            _AttachedToLink.IdGenerator.CacheDataTypeID(_ID, this);

            if (ReplacedDataTypeBase.GroupOwner != null)
            {
                // Replacing under the same key keeps the key set unchanged and avoids the name and
                // reference checks that Add would run, since both instances still share the name
                // at this moment.
                ReplacedDataTypeBase.GroupOwner.DataTypes.ReplaceItemWithID(_ID, this);
                _GroupOwner = ReplacedDataTypeBase._GroupOwner;
            }
            else
            {
                _AttachedToLink.DataTypes.ReplaceItemWithID(_ID, this);
            }

            // The flag is set so that later Remove, Dispose and GroupOwner changes detach this
            // instance from its list.
            _GroupOwnerInitialized = true;

            _Access = ReplacedDataTypeBase._Access;

            _Synchronous = ReplacedDataTypeBase._Synchronous;

            // The unit is taken over only when the replaced type supports units. Otherwise the
            // replacement starts without one.
            if (ReplacedDataTypeBase._SupportsUnit)
            {
                _Unit = ReplacedDataTypeBase._Unit;
            }

            // Handlers are cloned onto the new instance and cleared on the old one, so each
            // subscriber is notified by exactly one instance afterwards.
            if (ReplacedDataTypeBase.OnUnitChanged != null)
            {
                OnUnitChanged = (DataTypeEventHandler)ReplacedDataTypeBase.OnUnitChanged.Clone();
                ReplacedDataTypeBase.OnUnitChanged = null;
            }

            if (ReplacedDataTypeBase.OnSynchronousChanged != null)
            {
                OnSynchronousChanged = (DataTypeEventHandler)ReplacedDataTypeBase.OnSynchronousChanged.Clone();
                ReplacedDataTypeBase.OnSynchronousChanged = null;
            }

            if (ReplacedDataTypeBase.OnAccessModeChanged != null)
            {
                OnAccessModeChanged = (DataTypeEventHandler)ReplacedDataTypeBase.OnAccessModeChanged.Clone();
                ReplacedDataTypeBase.OnAccessModeChanged = null;
            }
        }

        #region ctor

        /// <summary>
        /// Initializes a new instance of DataTypeBase class
        /// </summary>
        /// <param name="TheKind">Kind of the new complex data type</param>
        /// <param name="AttachedTo">Attached  link base</param>
        /// <param name="TheParentGroup">Parent data type group</param>
        protected DataTypeBase(ComplexDataTypeKind TheKind, ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup)
            : base(AttachedTo)
        {
            _IDCacheType = IDCacheType.DataType;
            _Kind = TheKind;
            // A fresh ID is reserved and cached for this instance. The item is not added to any
            // list here.
            _ID = _AttachedToLink.IdGenerator.UsesNextDataTypeID(this);
            _GroupOwner = TheParentGroup;
            _GroupOwnerInitialized = true;
            BuildFullName();
            // New instances created this way start out marked as modified. The constructor that
            // takes an explicit ID does not set this flag.
            _ModifiedFlag = true;
        }

        /// <summary>
        /// Initializes a new instance of DataTypeBase class
        /// </summary>
        /// <param name="TheKind">Kind of the new complex data type</param>
        /// <param name="AttachedTo">Attached  link base</param>
        /// <param name="TheParentGroup">Parent data type group</param>
        /// <param name="WithID">Data type ID</param>
        /// <param name="WithName">Data type name</param>
        protected DataTypeBase(ComplexDataTypeKind TheKind, ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID, string WithName)
            : base(AttachedTo, WithName, false)
        {
            _IDCacheType = IDCacheType.DataType;
            _Kind = TheKind;
            _ID = WithID;

            // A null or empty ID means a new one is generated. Otherwise the given ID is
            // registered as is.
            if (string.IsNullOrEmpty(_ID))
            {
                _ID = _AttachedToLink.IdGenerator.UsesNextDataTypeID(this);
            }
            else
            {
                // If the ID as dataType is already used by another Item, this assignment leads to disaster

                _AttachedToLink.IdGenerator.CacheDataTypeID(_ID, this);
            }

            _GroupOwner = TheParentGroup;
            _GroupOwnerInitialized = true;
            BuildFullName();
        }


        /// <summary>
        /// Initializes a new instance of DataTypeBase class
        /// </summary>
        /// <param name="TheKind">Kind of the new complex data type</param>
        /// <param name="AttachedTo">Attached  link base</param>
        /// <param name="TheParentGroup">Parent data type group</param>
        /// <param name="WithID">Data type ID</param>
        protected DataTypeBase(ComplexDataTypeKind TheKind, ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID)
            : base(AttachedTo)
        {
            _IDCacheType = IDCacheType.DataType;
            _Kind = TheKind;
            _ID = WithID;

            if (string.IsNullOrEmpty(_ID))
            {
                _ID = _AttachedToLink.IdGenerator.UsesNextDataTypeID(this);
            }
            else
            {
                // If the ID as dataType is already used by another Item, this assignment leads to disaster

                _AttachedToLink.IdGenerator.CacheDataTypeID(_ID, this);

            }

            _GroupOwner = TheParentGroup;
            _GroupOwnerInitialized = true;
            BuildFullName();
        }

        #endregion

        #region internal property and method

        internal void AddToParent()
        {
            if (_GroupOwner == null)
            {
                _AttachedToLink.DataTypes.InternalAdd(this);
            }
            else
            {
                // A parent group attached to another link is rejected before insertion.
                if (!(_GroupOwner.AttachedToLink == _AttachedToLink))
                {
                    throw new SymbolsSharingException("This Datatype doesn't belong to same link than its Parent");
                }

                // InternalAdd checks only name uniqueness, not whether the item is already
                // referenced elsewhere.
                _GroupOwner.DataTypes.InternalAdd(this);
            }

            // Calcul Topological Name
            BuildFullName();
        }


        #endregion

        #region clone methods and properties

        internal void CloneFrom(DataTypeBase FromItem)
        {
            // Clone properties
            base.CloneFrom(FromItem);

            _Access = FromItem._Access;
            _SupportsUnit = FromItem._SupportsUnit;
            _Synchronous = FromItem._Synchronous;

            // A unit is cloned only when units are supported. Otherwise any unit already held is
            // kept as is.
            if (_SupportsUnit && FromItem._Unit != null)
            {
                _Unit = FromItem._Unit.Clone();
            }

            _ExternDataSize = FromItem._ExternDataSize;
        }

        // The copy takes this data type's name in DestinationItem (a DataTypesGroup of DestinationLink, or null for its root).
        internal override void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationItem, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
        {
            DataCopy.CopyDataTypeAsNewFrom(this, DestinationLink, DestinationItem, "", UsingDataTypeCopyResolver, UsingAddressCopyResolver);
        }

        internal virtual void CopyPropertiesFrom(DataTypeBase SourceDataType, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
        {
            base.CopyPropertiesFrom(SourceDataType);

            // The property setters are used here, so a read-only link throws, NotSet access is
            // rejected, and change events fire.
            Access = SourceDataType._Access;
            Synchronous = SourceDataType._Synchronous;

            if (SourceDataType.Unit != null)
            {
                _Unit = SourceDataType.Unit.Clone();
            }
            else
            {
                _Unit = null;
            }

            ExternDataSize = SourceDataType._ExternDataSize;
        }
        #endregion

        #region hidden properties
        internal event DataTypeEventHandler OnDataTypeDeleted;
        #endregion

        #region private methods

        /// <summary>
        /// Returns true if the specified symbol name is currently being used by another item
        /// </summary>
        /// <param name="TheName">Symbol name</param>
        /// <returns>True if another item is currently using the specified name</returns>
        protected sealed override bool IsAnotherItemUsingTheName(string TheName)
        {
            // Only the direct list is searched, either the owner group's or the link's, and groups
            // themselves are not considered.
            if ((_AttachedToLink as IInternalSymbolsLink).EnsureUniqueDataTypeNames)
            {
                if (_GroupOwner != null)
                {
                    return _GroupOwner.DataTypes.GetLocalDataTypeByName(TheName) != null;
                }
                else
                {
                    return ((IInternalSymbolsLink)_AttachedToLink).DataTypes.GetLocalDataTypeByName(TheName) != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Build datatype full name
        /// </summary>
        protected sealed override void BuildFullName()
        {
            if (_GroupOwner != null)
            {
                // The name is prefixed with the owner group's full name. Example: group "Motors"
                // and name "Speed" give "Motors.Speed".
                _FullName = _GroupOwner.FullName + "." + _Name;
            }
            else
            {
                _FullName = _Name;
            }
        }

        /// <summary>
        /// Add possibility to have a Unit in datatype
        /// </summary>
        protected void DoSupportUnit()
        {
            _SupportsUnit = true;
            // An existing unit is kept. A new unit is created and subscribed only when none is
            // present.
            if (_Unit == null)
            {
                _Unit = new Unit();
                _Unit.OnUnitChanged += WhenUnitChanged;
            }
        }

        /// <summary>
        /// Remove possibility to have a Unit in datatype
        /// </summary>
        protected void UnSupportUnit()
        {
            _SupportsUnit = false;
            if (_Unit != null)
            {
                // The handler is removed before the reference is dropped, so the removed unit can
                // no longer mark this type as modified.
                _Unit.OnUnitChanged -= WhenUnitChanged;
                _Unit = null;
            }
        }

        #endregion

        #region internal vars
        /// <summary>
        /// Access mode associated with the variable
        /// </summary>
        protected AccessMode _Access;

        /// <summary>
        /// /Determine if can support the Unit property or not
        /// </summary>
        protected bool _SupportsUnit = false;

        /// <summary>
        /// Is the Data type instantiate a Synchronous object
        /// </summary>

        protected bool _Synchronous = false;

        /// <summary>
        /// Unit of data type
        /// </summary>
        protected Unit _Unit = null;

        /// <summary>
        /// Extern data size
        /// </summary>
        private int _ExternDataSize = -1;
        #endregion

        #region private stuffs
        /// <summary>
        /// Kind of complex data type
        /// </summary>
        private readonly ComplexDataTypeKind _Kind;

        /// <summary>
        /// Owning group
        /// </summary>
        private DataTypesGroup _GroupOwner = null;


        private void WhenUnitChanged()
        {
            if (OnUnitChanged != null)
            {
                OnUnitChanged.Invoke(this);
            }
            HasBeenModified();
        }

        private void RaiseAccessModified()
        {
            if (OnAccessModeChanged != null)
            {
                OnAccessModeChanged.Invoke(this);
            }
        }

         

        private void WhenOriginChanged()
        {
            HasBeenModified();
        }

 
        #endregion


    }
}
