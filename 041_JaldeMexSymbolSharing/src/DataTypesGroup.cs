using System;
using JaldeMex.SymbolSharing.Utility;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    #region public class

    /// <summary>
    /// Class that implements the Data type groups.
    /// </summary>
    // Updated at v2.2
    public class DataTypesGroup : DataTypeListItem
    {
        #region private members

        DataTypeList _SubDataTypes;

        DataTypesGroup _ParentGroup;

        bool _Disposed;

        #endregion

        #region internal methods

        // Updated at v2.2
        internal override void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationItem, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
        {
            // A given destination must be a group; null means the copy goes to the root of
            // DestinationLink.
            DataTypesGroup DestinationGroup = null;

            if (DestinationItem != null)
            {
                DestinationGroup = DestinationItem as DataTypesGroup;
                if (DestinationGroup == null)
                    throw new SymbolsSharingException(DestinationItem.FullName + " is not a DataTypseGroup. Can't CopyTo " + FullName);
            }

            // This constructor set ModifiedFlag to true
            DataTypesGroup NewGroup = new DataTypesGroup(DestinationLink, DestinationGroup, null, Name);

            NewGroup.CopyPropertiesFrom(this, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
        }

        // Updated at v2.2
        internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
        {
            DataTypesGroup DestinationParentGroup = null;
            if (_ParentGroup != null)
            {
                // The parent is looked up by ID in the destination link, so the parent group must
                // be cloned before its children.
                DestinationParentGroup = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(_ParentGroup.ID);
            }

            //note that modified flag is set to true
            DataTypesGroup NewGroup = new DataTypesGroup(DestinationLink, DestinationParentGroup, _ID, _Name);

            NewGroup.CopyPropertiesFrom(this);
        }

        // updated at v2.2
        internal virtual void CopyPropertiesFrom(DataTypesGroup SourceDataTypesGroup, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
        {
            // Removes the source group's name from the start of this group's name. This assumes
            // this name begins with the source name; if this name is shorter, Remove throws.
            string GroupPath = _Name.Remove(0, SourceDataTypesGroup.Name.Length);

            base.CopyPropertiesFrom(SourceDataTypesGroup);

            // Sub-items are copied only into an empty group, so existing contents are never merged
            // with the copy.
            if (_SubDataTypes.Count > 0)
                throw new InvalidOperationException("The group already contains Symbols");

            foreach (DataTypeListItem SourceSubDataType in SourceDataTypesGroup._SubDataTypes)
            {
                DataCopy.CopyAsNewFrom(SourceSubDataType, _AttachedToLink, this, GroupPath, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
            }
        }

        internal override void ResetModifiedFlag()
        {
            // Children are reset before the group. A cleared group flag then raises OnItemModified
            // only after its contents are already clean.
            if (_SubDataTypes != null)
            {
                foreach (DataTypeListItem SubDataType in _SubDataTypes)
                {
                    SubDataType.ResetModifiedFlag();
                }
            }

            base.ResetModifiedFlag();
        }

        #endregion

        #region constructor destructor

        /// <summary>
        /// Constructor specified by the Symbol Sharing Engine API.
        /// It is used at the DeserialiseLink operation.
        /// </summary>
        /// <param name="AttachedToLink">Associated link containing this data type group</param>
        /// <param name="TheParentGroup">Reference to parent of the data type group or null if data type group is at root level</param>
        // Updated at v2.2
        public DataTypesGroup(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup) : base(AttachedToLink)
        {
            // IDCacheType is set first and the ID is allocated before the sub-list is built,
            // because the list and its events can depend on a valid ID.
            _IDCacheType = IDCacheType.DataTypeGroup;

            //NEED TO DO BEFORE THE _ID INITIALISATION!!!
            _ID = _AttachedToLink.IdGenerator.UsesNextDataTypesGroupID(this);

            _SubDataTypes = new DataTypeList(AttachedToLink, this);
            SubscribeToDataTypeListEvents();

            _ParentGroup = TheParentGroup;

            // A group can only nest under a parent that belongs to the same link. Adding to the
            // owner list happens last, once the ID and sub-list exist.
            if (_ParentGroup != null)
            {
                if (TheParentGroup.AttachedToLink != _AttachedToLink)
                    throw new SymbolsSharingException("This Goup doesn't belong to same link than its Parent");

                _ParentGroup.DataTypes.InternalAdd(this);
            }
            else
            {
                _AttachedToLink.DataTypes.InternalAdd(this);
            }

            _GroupOwnerInitialized = true;
        }

        // Updated at v2.2
        /// <summary>
        /// Constructor specified by the Symbol Sharing Engine API.
        /// It is used when we add a new data type group to the system.
        /// </summary>
        /// <param name="AttachedToLink">Associated link containing this data type group</param>
        /// <param name="TheParentGroup">Reference to parent of the data type group or null if data type group is at root level</param>
        /// <param name="WithID">ID of the Data type group. Or null is SymbolsLink must manage it</param>
        /// <param name="WithName">Name of the Data type group. Can't be null or empty String</param>
        /// 
        public DataTypesGroup(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup, string WithID, string WithName) : base(AttachedToLink, WithName, false)
        {
            _IDCacheType = IDCacheType.DataTypeGroup;

            if (WithID == null)
            {
                _ID = _AttachedToLink.IdGenerator.GetNextDataTypesGroupID();
            }
            else
            {
                if (_AttachedToLink.IdGenerator.DataTypesGroupIDExist(WithID))
                    throw new ItemIDException("DataTypesGroupIDCache already contains data type group ID: " + WithID);

                _ID = WithID;
            }

            // The ID is cached for both the allocated and the explicit case; an explicit ID that
            // is already cached throws above.
            _AttachedToLink.IdGenerator.CacheDataTypesGroupID(_ID, this);

            _SubDataTypes = new DataTypeList(AttachedToLink, this);
            SubscribeToDataTypeListEvents();

            _ParentGroup = TheParentGroup;

            if (_ParentGroup != null)
            {
                if (TheParentGroup.AttachedToLink != _AttachedToLink)
                    throw new SymbolsSharingException("This Goup doesn't belong to same link than its Parent");

                _ParentGroup.DataTypes.InternalAdd(this);
            }
            else
            {
                _AttachedToLink.DataTypes.InternalAdd(this);
            }

            // FullName is rebuilt once the parent is known; the base constructor built it while
            // _ParentGroup was still null.
            BuildFullName();

            _GroupOwnerInitialized = true;
        }

        // Updated at v2.2
        /// <summary>
        /// Constructor specified by the Symbol Sharing Engine API.
        /// It is used when we add a new data type group to the system.
        /// </summary>
        /// <param name="AttachedToLink">Associated link containing this data type group</param>
        /// <param name="TheParentGroup">Reference to parent of the data type group or null if data type group is at root level</param>
        /// <param name="WithID">ID of the Data type group. Or null is SymbolsLink must manage it</param>
        // Updated at v2.2
        public DataTypesGroup(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup, string WithID) : base(AttachedToLink)
        {
            _IDCacheType = IDCacheType.DataTypeGroup;

            if (WithID == null)
            {
                _ID = _AttachedToLink.IdGenerator.GetNextDataTypesGroupID();
            }
            else
            {
                if (_AttachedToLink.IdGenerator.DataTypesGroupIDExist(WithID))
                    throw new ItemIDException("DataTypesGroupIDCache already contains data type group ID: " + WithID);

                _ID = WithID;
            }

            _AttachedToLink.IdGenerator.CacheDataTypesGroupID(_ID, this);

            _SubDataTypes = new DataTypeList(AttachedToLink, this);
            SubscribeToDataTypeListEvents();

            _ParentGroup = TheParentGroup;

            if (_ParentGroup != null)
            {
                if (TheParentGroup.AttachedToLink != _AttachedToLink)
                    throw new SymbolsSharingException("This Goup doesn't belong to same link than its Parent");

                _ParentGroup.DataTypes.InternalAdd(this);
            }
            else
            {
                _AttachedToLink.DataTypes.InternalAdd(this);
            }

            _GroupOwnerInitialized = true;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Data type group ID. Read-only, cannot be changed. This ID is the key w.r.t the Data type group list manager class 
        /// </summary>
        public string ID
        {
            get { return _ID; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("ID", "ID argument cannot be null!");
                if (value == String.Empty)
                    throw new ArgumentException("ID argument cannot be empty String", "ID");

                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException();

                // The group cache is checked, so assigning the group's current ID throws, as it
                // does in the base setter.
                if (_AttachedToLink.IdGenerator.DataTypesGroupIDExist(value))
                    throw new ItemIDException("The data type ID is already existing: " + value);

                if (_ID != value)
                {
                    // The old key is released before the new one is cached, so the cache never
                    // holds this group under two IDs.
                    _AttachedToLink.IdGenerator.ReleaseDataTypesGroupID(_ID);
                    _ID = value;

                    _AttachedToLink.IdGenerator.CacheDataTypesGroupID(_ID, this);

                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// List of data types contained in this data type group
        /// </summary>
        public DataTypeList DataTypes
        {
            get { return _SubDataTypes; }
        }

        /// <summary>
        /// Reference to parent of the data type group or null if data type group is at root level
        /// </summary>
        public DataTypesGroup ParentGroup
        {
            get { return _ParentGroup; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException("ParentGroup property cannot be set. Attached SymbolLink " + _AttachedToLink?.ToString() + " is ReadOnly!");

                if (_ParentGroup != value)
                {
                    // While this flag is set, list removal and the OnParentGroupChanged handlers
                    // can tell a move from a deletion.
                    _OwnerIsChanging = true;

                    // A group is taken out of its old owner list only if it was placed in one;
                    // before that, only the parent reference and FullName change.
                    if (_GroupOwnerInitialized)
                    {
                        if (_ParentGroup != null)
                            _ParentGroup.DataTypes.Remove(this);
                        else
                            _AttachedToLink.DataTypes.Remove(this);
                    }

                    DataTypesGroup OldParentGroup = _ParentGroup;
                    _ParentGroup = value;
                    // FullName must follow the new parent before the group is added to the new
                    // list, so lookups by full name match.
                    BuildFullName();

                    if (_GroupOwnerInitialized)
                    {
                        // If Add throws, the group goes back to its old parent and list before
                        // the exception is rethrown.
                        try
                        {
                            if (_ParentGroup != null)
                                _ParentGroup.DataTypes.Add(this);
                            else
                                _AttachedToLink.DataTypes.Add(this);
                        }
                        catch
                        {
                            _ParentGroup = OldParentGroup;
                            BuildFullName();
                            if (_ParentGroup != null)
                                _ParentGroup.DataTypes.InternalAdd(this, false);
                            else
                                _AttachedToLink.DataTypes.InternalAdd(this, false);
                            _OwnerIsChanging = false;
                            throw;
                        }
                        _GroupOwnerInitialized = true;
                    }

                    if (OnParentGroupChanged != null)
                        OnParentGroupChanged(this);

                    HasBeenModified();
                    _OwnerIsChanging = false;
                }
            }
        }

        /// <summary>
        /// Always set to yes for DatatypesGorup
        /// </summary>
        public override bool ManageSubElements
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region public events

        /// <summary>
        /// Event managed by the ParentGroup
        /// </summary>
        public event DataTypesListItemEventHandler OnParentGroupChanged;

        /// <summary>
        /// Event fired if there is modification to sub elements
        /// </summary>
        public event DataTypesListItemEventHandler OnGroupContentModified;

        public event DataTypesGroupEventHandler OnGroupRemoving;
        #endregion

        #region public methods

        /// <summary>
        /// Method provided to remove the group from the owner list and dispose it.
        /// </summary>
        public override void Remove()
        {
            // Sub-items are cleared before the group leaves its owner list, so their removal
            // events still reach the group and its link.
            if (_SubDataTypes != null)
            {
                _SubDataTypes.Clear();
            }

            DataTypeList TheListOwner;
            
            if (_ParentGroup != null)
                TheListOwner = _ParentGroup.DataTypes;
            else
                TheListOwner = _AttachedToLink.DataTypes;

            TheListOwner.Remove(this);

            // Cleared before Dispose, so Dispose does not try to remove the group from its owner
            // list again.
            _GroupOwnerInitialized = false;

            Dispose();
        }

        /// <summary>
        /// Method provided to dispose the data type group.
        /// </summary>
        public override void Dispose()
        {

            // Dispose can be reached more than once, for example from Remove and from the owner
            // list; the flag makes later calls do nothing.
            if (_Disposed)
                return;

            //need to do first, otherwise parentgroup can be null
            // Updated at v2.2
            if (OnGroupRemoving != null)
                OnGroupRemoving(this);

            // Unsubscribes before clearing the sub-list, so clearing does not fire
            // content-modified events for a group that is being torn down.
            UnSubscribeToDataTypeListEvents();

            if (_SubDataTypes != null)
            {
                _SubDataTypes.Clear();
                _SubDataTypes.Dispose();
                _SubDataTypes = null;
            }

            // The group ID is released here, and base.Dispose then releases _ID through the data
            // type release calls as well.
            _AttachedToLink.IdGenerator.ReleaseDataTypesGroupID(_ID);

            // _GroupOwnerInitialized can be false if FindSimilarDataTypesGroups() is called BEFORE AddGroup() in Extension

            if (_GroupOwnerInitialized)
            {
                DataTypeList TheListOwner;

                if (_ParentGroup != null)
                    TheListOwner = _ParentGroup.DataTypes;
                else
                    TheListOwner = _AttachedToLink.DataTypes;

                // we can be called by the remove() of the datatypelist when iterated ae left or right.
                if (!TheListOwner.InternalDispose)
                    TheListOwner.Remove(this);

                _GroupOwnerInitialized = false;
            }

            _ParentGroup = null;

            base.Dispose();
            _Disposed = true;
        }

        /// <summary>
        /// Calculates a hash key specifying if the data type definition has been changed since last publish.
        /// </summary>
        /// <returns>Hash key of the data type definition</returns>
        public override int GetHashCode()
        {
            int HashKey = base.GetHashCode();

            //Warning: In order to find gap if the group was moved, the group full path is required 
            if (ParentGroup != null)
                HashKey ^= ParentGroup.ID.GetHashCode();

            return HashKey;
        }


        /// <summary>
        /// Test first if the group have the same content, whatever happen in subgroup.
        /// If True test each Item. For subgroup, it test ID so no need to look deeper.
        /// </summary>
        /// <param name="With">object used for comparison</param>
        /// <returns>True if the two data type groups are physically identical, false otherwise.</returns>
        public override bool Equals(object With)
        {
            if (With == null)
                return false;

            // The conversion yields null when the object is not a group.
            DataTypesGroup WithDataTypes = With as DataTypesGroup;
            if (WithDataTypes == null)
                return false;

            bool Equals = base.Equals(With);

            //Warning: Group relation ship only checked for ID, and not the whole path
            if (Equals)
            {
                // A root group equals only a root group. Parents are compared by ID, not by full
                // path.
                if (_ParentGroup != null || WithDataTypes._ParentGroup != null)
                {
                    if (_ParentGroup != null && WithDataTypes._ParentGroup != null)
                        Equals &= _ParentGroup.ID == WithDataTypes._ParentGroup.ID;
                    else
                        return false;
                }
            }

            if (Equals)
            {
                Equals &= _SubDataTypes.Equals(WithDataTypes._SubDataTypes);
            }


            return Equals;
        }

        /// <summary>
        /// Will return True if the sub element of DataTypesGroup are using the TheName
        /// Don't care about data type in group that are ReadOnly
        /// </summary>
        /// <returns>Coherency check result </returns>
        public override bool IsSubElementIsUsingName(String TheName)
        {
            bool IsUsingName = false;

            foreach (DataTypeListItem TheDataType in _SubDataTypes)
                if ((String.Compare(TheDataType.Name, TheName, StringComparison.Ordinal) == 0))
                {
                    IsUsingName = true;
                    break;
                }

            return IsUsingName;
        }

        /// <summary>;
        /// Will return true if one subItem of the datatype list item contain a reference to TheObject
        /// <param name="TheObject"> an object to look for. </param>
        /// </summary>
        public override bool SubElementContainsReferenceTo(object TheObject)
        {
            bool IsUsingReference = false;
           
            // Compares references against direct children only.
            foreach (DataTypeListItem TheDataType in _SubDataTypes)
                if (TheDataType == TheObject)
                {
                    IsUsingReference = true;
                    break;
                }

            return IsUsingReference;
        }
        #endregion


        #region private methods

        protected override bool IsAnotherItemUsingTheName(string TheName)
        {
            // Looks the name up in the link's group index, so this applies across the whole link
            // and only when EnsureUniqueDataTypeNames is set.
            return ((IInternalSymbolsLink)_AttachedToLink).EnsureUniqueDataTypeNames && (_AttachedToLink.IdGenerator.FindDataTypesGroup(TheName) != null);
        }

        /// <summary>
        /// Build FullName when _ParentGroup or _Name are modified
        /// </summary>
        protected sealed override void BuildFullName()
        {
            // The path is joined with dots, for example parent FullName "A.B" and name "C" give
            // "A.B.C". The parent's FullName must already be built.
            if (_ParentGroup != null)
                _FullName = _ParentGroup.FullName + "." + _Name;
            else
                _FullName = _Name;
        }

        private void SubscribeToDataTypeListEvents()
        {
            _SubDataTypes.OnElementAdded += DataTypeListContentModified;
            _SubDataTypes.OnElementModified += DataTypeListContentModified;
            _SubDataTypes.OnElementRemoving += DataTypeListContentModified;
        }

        private void UnSubscribeToDataTypeListEvents()
        {
            _SubDataTypes.OnElementAdded -= DataTypeListContentModified;
            _SubDataTypes.OnElementModified -= DataTypeListContentModified;
            _SubDataTypes.OnElementRemoving -= DataTypeListContentModified;
        }

        /// <summary>
        /// Any add, change or removal in the sub-list is reported once to group subscribers and
        /// then to the link.
        /// </summary>
        private void DataTypeListContentModified(DataTypeList TheList, IItemCommonProperties Element)
        {
            if (OnGroupContentModified != null)
                OnGroupContentModified(this);

            _AttachedToLink.ContentModificationDeclaration();
        }

        #endregion

    }
    #endregion
}
