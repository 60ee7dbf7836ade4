using System;
using JaldeMex.SymbolSharing.DataExtension;
using JaldeMex.SymbolSharing.Utility;
using System.Runtime.CompilerServices;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Base abstract class of DataTypesGroup and DataTypeBase
    /// </summary>
    public abstract class DataTypeListItem : IItemCommonProperties, IDisposable
    {
        #region public events

        /// <summary>
        /// Event fired when Name of the data type group is changed.
        /// </summary>
        public event ItemCommonPropertiesEventHandler OnNameChanged;

        /// <summary>
        /// Event fired when OriginType of the data type group is changed.
        /// </summary>
        public event ItemCommonPropertiesEventHandler OnOriginChanged;

        /// <summary>
        /// Event fired when Comment property of the data type group is changed. This event is never fired when DataType Usage is Connected
        /// </summary>
        public event ItemCommonPropertiesEventHandler OnCommentChanged;

        // Updated at v2.2
        /// <summary>
        /// Event fired when DataTypeListItem is Modified and Was not modified before
        /// Notification are not send if AvoidMultipleNotification is true.
        /// </summary>
        public event ItemCommonPropertiesEventHandler OnItemModified;

        /// <summary>
        /// Event fired when property Signature is changed.
        /// </summary>
        public event ItemCommonPropertiesEventHandler OnSignatureChanged;

        /// <summary>
        /// Event fired when property ItemExtension is changed.
        /// </summary>
        public event ItemCommonPropertiesEventHandler OnItemExtensionChanged;

        #endregion

        #region internal members

        /// <summary>
        /// Selects which ID cache the link's IdGenerator files this item under; it is passed to
        /// UseNextItemID, CacheItemID and ReplaceID.
        /// </summary>
        internal IDCacheType _IDCacheType;
        /// <summary>
        /// Reference to the attached SymbolsLink
        /// </summary>
        internal readonly BaseSymbolsLink _AttachedToLink;
        #endregion

        #region protected members

        /// <summary>
        /// ID of the DataTypeListItem
        /// </summary>
        [CLSCompliant(false)]
        protected string _ID;

        /// <summary>
        /// Name of the data type
        /// </summary>
        [CLSCompliant(false)]
        protected string _Name;

        /// <summary>
        /// Flag to indicate if the data type definition has been changed since last publish.
        /// </summary>
        [CLSCompliant(false)]
        protected bool _ModifiedFlag;

        /// <summary>
        /// When true, Dispose releases the ID through ReleaseDataTypeSubItemID instead of
        /// ReleaseDataTypeID.
        /// </summary>
        [CLSCompliant(false)]
        protected bool _AsSubItemID;

        [CLSCompliant(false)]
        protected string _FullName;

        /// <summary>
        /// True only while the ParentGroup setter moves a group between lists, so handlers reached
        /// from that move can tell a move from a real removal.
        /// </summary>
        protected bool _OwnerIsChanging;

        /// <summary>
        /// True once the item sits in its owner's list; the ParentGroup setter, Remove and Dispose
        /// touch the owner list only when it is set.
        /// </summary>
        protected bool _GroupOwnerInitialized;

        #endregion

        #region private members

        private OriginType _Origin;

        /// <summary>
        /// While set, HasBeenModified records changes in _MultipleNotification instead of raising
        /// OnItemModified.
        /// </summary>
        private bool _AvoidMultipleNotification;
        /// <summary>
        /// ModifiedFlag as it stood when the suppression started; on release, OnItemModified is
        /// raised only if this was false.
        /// </summary>
        private bool _ModifiedFlagBeforeAvoidMultipleNotification;
        private bool _MultipleNotification;

        readonly MultiLanguageString _Comment;

        object _Signature;

        IItemExtension _ItemExtension;

        #endregion

        #region abstract methods

        /// <summary>
        /// This virtal Method must be redefined in sub class : DataTypesGroup an DataTypeBase
        /// It remove properly the element from the Owner and dispose it.
        /// </summary>
        public abstract void Remove();

        // Updated at v2.2
        internal abstract void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationItem, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver);

        internal abstract void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink);
        #endregion

        #region internal methods

        /// <summary>
        /// Used by ParentGroup to set ModifiedFlag to false
        /// </summary>
        internal virtual void ResetModifiedFlag()
        {
            ModifiedFlag = false;
        }

        /// <summary>
        /// Overwrites the state of an item that already carries the same ID; the comment is cloned
        /// into the existing MultiLanguageString, so its OnModified subscription is kept.
        /// </summary>
        internal virtual void CloneFrom(DataTypeListItem FromItem)
        {
            // Cloning between different IDs would leave the IdGenerator cache pointing at an item
            // whose contents belong to another ID.
            if (_ID != FromItem._ID)
                throw new CloneOperationException("Can't CloneFrom DataTypeListItem with Different ID");

            // Fields are written directly, so no change event is raised and ModifiedFlag is left
            // as it is.
            _Name = FromItem._Name;
            _FullName = FromItem._FullName;
            _Origin = FromItem._Origin;
            _Signature = FromItem._Signature;
            _Comment.CloneFrom(FromItem._Comment);

            // The extension is given as a new clone, so the two items never share one extension
            // instance with one Owner.
            if (FromItem.ItemExtension != null)
                ItemExtension = FromItem._ItemExtension.GetNewClone();
        }

        // Updated at v2.2
        // renamed from CopyFrom
        internal virtual void CopyPropertiesFrom(DataTypeListItem FromItem)
        {
            // Goes through the public setters, so each changed value raises its event and marks
            // this item modified; Origin and Signature throw on a read-only link.
            Origin = FromItem._Origin;
            Signature = FromItem._Signature;
            Comment.CloneFrom(FromItem.Comment);

            if (FromItem.ItemExtension != null)
                ItemExtension = FromItem._ItemExtension.GetNewClone();
        }

        #endregion

        #region constructor and destructor

        // Updated at v2.2
        protected DataTypeListItem(ISymbolsLink WithAttachedToLink)
        {
            // Every constructor checks the link first: items cannot be created in a null or
            // read-only link.
            if (WithAttachedToLink == null)
                throw new ArgumentNullException("WithAttachedToLink", "WithAttachedToLink argument cannot be null!");

            if (WithAttachedToLink.ReadOnly)
                throw new LinkAccessException(WithAttachedToLink);

            _AttachedToLink = WithAttachedToLink as BaseSymbolsLink;

            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += Comment_OnModified;

            // we want the item to be saved by the owner in all cases
            _ModifiedFlag = true;
        }

        /// <summary>
        /// Constructor specified by the Symbol Sharing Engine API.
        /// It is used when we add a data type to the SymbolsLink and want to specify the Name and the ID
        /// </summary>
        /// <param name="WithAttachedToLink">Associated link containing this data type</param>
        /// <param name="WithID">ID of the data type. Or null is SymbolsLink must manage it </param>
        /// <param name="WithName">Name of the data type. Can't be null or empty String</param>
        protected DataTypeListItem(ISymbolsLink WithAttachedToLink, string WithID, string WithName, IDCacheType WithIDCacheType, bool ByPassNameUnicity = false)
        {
            // Set before the ID is allocated or cached, because both calls below pass it to the
            // IdGenerator.
            _IDCacheType = WithIDCacheType;

            if (WithAttachedToLink == null)
                throw new ArgumentNullException("AttachedToLink", "AttachedToLink argument cannot be null!");

            if (WithAttachedToLink.ReadOnly)
                throw new LinkAccessException(WithAttachedToLink);

            _AttachedToLink = WithAttachedToLink as BaseSymbolsLink;

            // A null ID asks the link to allocate one; an explicit ID is registered as given.
            if (WithID == null)
            {
                // Registration takes place before the name checks, so a name that is rejected
                // below leaves this ID in the cache.
                _ID = _AttachedToLink.IdGenerator.UseNextItemID(this, _IDCacheType);
            }
            else
            {
                if (WithID == String.Empty)
                    throw new ArgumentException("WithID argument cannot be empty String", "WithID");

                _ID = WithID;

                _AttachedToLink.IdGenerator.CacheItemID(_ID, this, _IDCacheType);
            }

            if (WithName == null)
                throw new ArgumentNullException("WithName", "WithName argument cannot be null!");

            if (WithName == String.Empty)
                throw new ArgumentException("WithName argument cannot be empty String", "WithName");

            _Name = WithName;

            // This overload checks the name against the link's Symbols list, not its DataTypes
            // list.
            if (_AttachedToLink.EnsureUniqueSymbolNames && !ByPassNameUnicity && _AttachedToLink.Symbols.GetByName(_Name) != null)
                throw new ArgumentException("List already contains Symbol " + _Name);

            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += Comment_OnModified;

            // we want the item to be saved by the owner in all cases
            _ModifiedFlag = true;
        }

        /// <summary>
        /// Constructor specified by the Symbol Sharing Engine API.
        /// It is used when we add a data type to the SymbolsLink and want to specify the Name.
        /// </summary>
        /// <param name="WithAttachedToLink">Associated link containing this data type</param>
        /// <param name="WithName">Name of the data type. Can't be null or empty String</param>
        // Updated at v2.2
        protected DataTypeListItem(ISymbolsLink WithAttachedToLink, string WithName, bool ByPassNameUnicity = false)
        {
            if (WithAttachedToLink == null)
                throw new ArgumentNullException("WithAttachedToLink", "WithAttachedToLink argument cannot be null!");

            if (WithAttachedToLink.ReadOnly)
                throw new LinkAccessException(WithAttachedToLink);

            _AttachedToLink = WithAttachedToLink as BaseSymbolsLink;

            if (WithName == null)
                throw new ArgumentNullException("WithName", "WithName argument cannot be null!");

            if (WithName == String.Empty)
                throw new ArgumentException("WithName argument cannot be empty String", "WithName");

            _Name = WithName;
            // FullName is built before the subclass constructor runs, so an override of
            // BuildFullName sees only the fields set up to this point.
            BuildFullName();

            // The name is checked only against the link's top-level DataTypes list, and only when
            // EnsureUniqueDataTypeNames is set; ByPassNameUnicity skips the check.
            if (_AttachedToLink.EnsureUniqueDataTypeNames && !ByPassNameUnicity && _AttachedToLink.DataTypes.GetByName(_Name) != null)
                throw new ArgumentException("List already contains a data type with the name " + _Name);

            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += Comment_OnModified;

            // we want the item to be saved by the owner in all cases
            _ModifiedFlag = true;
        }

        /// <summary>
        /// Internal contructor used at the creation of Derived class when OnParentChanged event is raised.
        /// </summary>
        /// <param name="ReplacedDataTypeBase">The DataTypeListItem that is going to be replaced.</param>
        // Updated at v2.2 
        internal DataTypeListItem(DataTypeListItem ReplacedDataTypeBase)
        {
            _ID = ReplacedDataTypeBase._ID;
            _Name = ReplacedDataTypeBase._Name;
            BuildFullName();

            _AttachedToLink = ReplacedDataTypeBase._AttachedToLink;

            // The MultiLanguageString instance is shared, not copied: the old item's handler is
            // unhooked before this one is hooked, so each edit reaches only the new item.
            _Comment = ReplacedDataTypeBase.Comment;
            ReplacedDataTypeBase._Comment.OnModified -= ReplacedDataTypeBase.Comment_OnModified;
            _Comment.OnModified += Comment_OnModified;

            _Signature = ReplacedDataTypeBase._Signature;
            _Origin = ReplacedDataTypeBase._Origin;

            ReferenceTag = ReplacedDataTypeBase.ReferenceTag;

            // Each handler list is copied and then cleared on the old item, so a subscriber is
            // moved and never called twice. OnItemExtensionChanged is not moved.
            if (ReplacedDataTypeBase.OnCommentChanged != null)
            {
                OnCommentChanged = (ItemCommonPropertiesEventHandler)ReplacedDataTypeBase.OnCommentChanged.Clone();
                ReplacedDataTypeBase.OnCommentChanged = null;
            }
            if (ReplacedDataTypeBase.OnItemModified != null)
            {
                OnItemModified = (ItemCommonPropertiesEventHandler)ReplacedDataTypeBase.OnItemModified.Clone();
                ReplacedDataTypeBase.OnItemModified = null;
            }
            if (ReplacedDataTypeBase.OnNameChanged != null)
            {
                OnNameChanged = (ItemCommonPropertiesEventHandler)ReplacedDataTypeBase.OnNameChanged.Clone();
                ReplacedDataTypeBase.OnNameChanged = null;
            }
            if (ReplacedDataTypeBase.OnSignatureChanged != null)
            {
                OnSignatureChanged = (ItemCommonPropertiesEventHandler)ReplacedDataTypeBase.OnSignatureChanged.Clone();
                ReplacedDataTypeBase.OnSignatureChanged = null;
            }
            if (ReplacedDataTypeBase.OnOriginChanged != null)
            {
                OnOriginChanged = (ItemCommonPropertiesEventHandler)ReplacedDataTypeBase.OnOriginChanged.Clone();
                ReplacedDataTypeBase.OnOriginChanged = null;
            }

            // we want the item to be saved by the owner in all cases
            _ModifiedFlag = true;
        }

        /// <summary>
        /// Destructor provided to dispose the data type structure.
        /// </summary>
        public virtual void Dispose()
        {
            // The handler is unhooked before the comment is disposed so that disposal cannot call
            // back into this item.
            _Comment.OnModified -= Comment_OnModified;
            _Comment.Dispose();

            if (_AsSubItemID)
                _AttachedToLink.IdGenerator.ReleaseDataTypeSubItemID(_ID);
            else
                _AttachedToLink.IdGenerator.ReleaseDataTypeID(_ID);
        }
        #endregion

        #region public properties

        /// <summary>
        /// The Symbol sharing Engine link that contains this data type.
        /// </summary>
        public ISymbolsLink AttachedToLink
        {
            get { return _AttachedToLink; }
        }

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
                    throw new LinkAccessException(_AttachedToLink);

                // The check runs before the equality test, so setting the current ID again throws,
                // because that ID is already registered.
                if (_AttachedToLink.IdGenerator.DataTypeListItemExist(value))
                    throw new ItemIDException("The data type ID is already existing: " + value);

                if (_ID != value)
                {
                    // The cache entry is moved from the old key to the new one before _ID changes,
                    // so a lookup by either ID never finds a stale item.
                    _AttachedToLink.IdGenerator.ReplaceID(_ID, value, _IDCacheType);
                    _ID = value;

                    HasBeenModified();
                }

            }
        }

        /// <summary>
        /// Data type Name. Can't change if containing SymbolsLink is publisher
        /// </summary>
        public virtual string Name
        {
            get { return _Name; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Name", "Name argument cannot be null!");
                if (value == String.Empty)
                    throw new ArgumentException("Name argument cannot be empty String", "Name");

                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException("Name property cannot be set. Attached SymbolLink " + _AttachedToLink.ID + " is ReadOnly");

                // Setting the same name does nothing: no uniqueness check, no event and no
                // modified mark.
                if (_Name != value)
                {
                    if (IsAnotherItemUsingTheName(value))
                        throw new ArgumentException("List already contains data type with name " + value);

                    //even for DataTypeGroup
                    if (_AttachedToLink.IsPublisher &&
                        !Utilities.IsItemNameIECCompatible(value))
                        throw new ArgumentException("Name '" + value + "' is not IEC61131 compliant", "Name");
                    
                    _Name = value;
                    // FullName is rebuilt before OnNameChanged is raised, so handlers read the new
                    // path.
                    BuildFullName();

                    if (OnNameChanged != null)
                        OnNameChanged(this);

                    HasBeenModified();
                }

            }
        }

        public string FullName
        {
            get { return _FullName; }
        }

        /// <summary>
        /// Comments associated to data type
        /// </summary>
        public MultiLanguageString Comment
        {
            get { return _Comment; }
        }

        /// <summary>
        /// Defines if the data type list item has been modified since last publish.
        /// </summary>
        public bool ModifiedFlag
        {
            get { return _ModifiedFlag; }

            internal set
            {
                if (_ModifiedFlag != value)
                {
                    _ModifiedFlag = value;
                    // Updated at v2.2
                    if (!_ModifiedFlag && OnItemModified != null)
                        OnItemModified(this);
                }
            }
        }

        /// <summary>
        /// Free Field available to user. 
        /// Provided by SSE to allow efficient linkage with external objects, i.e: network node object when interfacing this lib with a network manager.
        /// </summary>
        public object ReferenceTag { get; set; }

        /// <summary>
        /// property used by the Extension module to manage specific information (e.g: AlarmConsumerUsage and AlarmPublisherUsage of AlarmDataTypeExtension )
        /// </summary>
        public IItemExtension ItemExtension
        {
            get { return _ItemExtension; }

            set
            {
                // On a read-only link the extension can only be swapped for another non-null
                // instance. The new one takes over the old one's state through CloneFrom, so the
                // data is kept and only the object changes.
                if (_AttachedToLink.ReadOnly)
                {
                    if (_ItemExtension == null)
                        throw new SymbolsSharingException("ItemExtension property can't be set because the Extension module do not handle.");

                    if (value == null)
                        throw new SymbolsSharingException("ItemExtension property can't be null because the Extension module provided one.");

                    if (ReferenceEquals(_ItemExtension, value))
                        return;

                    // remove old extension
                    _ItemExtension.OnModified -= WhenItemExtensionChanged;
                    _ItemExtension.Owner = null;

                    // set new extension
                    value.CloneFrom(_ItemExtension);
                    _ItemExtension = value;
                    _ItemExtension.Owner = this;
                    _ItemExtension.OnModified += WhenItemExtensionChanged;

                    WhenItemExtensionChanged(this);
                }
                else
                {
                    // On a writable link an extension can be added, replaced or removed. When
                    // replacing, the new instance is first loaded from the old one.
                    if (ReferenceEquals(_ItemExtension, value))
                        return;

                    if (_ItemExtension != null)
                    {
                        _ItemExtension.OnModified -= WhenItemExtensionChanged;
                        _ItemExtension.Owner = null;
                    }

                    // _ItemExtension == null or value == null otherwise we cannot be here
                    if (value != null)
                    {
                        // The new extension keeps the old one's state, so assigning an extension
                        // does not wipe existing data.
                        if (_ItemExtension != null)
                            value.CloneFrom(_ItemExtension);

                        _ItemExtension = value;
                        _ItemExtension.Owner = this;
                        _ItemExtension.OnModified += WhenItemExtensionChanged;
                    }
                    else 
                    {
                        _ItemExtension.Owner = null;
                        _ItemExtension = null;
                    }

                    WhenItemExtensionChanged(this);
                }
            }
        }

        /// <summary>
        /// property used by the Extension module to manage data type signature 
        /// </summary>
        public object Signature
        {
            get { return _Signature; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);

                // Change detection uses the stored object's Equals. Going from a value to null
                // counts as a change; null to null does not.
                if (_Signature != null)
                {
                    if (!_Signature.Equals(value))
                    {
                        _Signature = value;
                        if (OnSignatureChanged != null)
                            OnSignatureChanged(this);

                        HasBeenModified();
                    }
                }
                else if (value != null)
                {
                    _Signature = value;
                    if (OnSignatureChanged != null)
                        OnSignatureChanged(this);

                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Property usd by DataTypeGroup to parcour easily the element of the group
        /// </summary>
        public virtual bool ManageSubElements
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Property indicting how the data type is defined : by the publisher or the system.
        /// This property cannot be modified for Usage Publish or ModifiedConnected
        /// </summary>
        public OriginType Origin
        {
            get { return _Origin; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);

                if (_Origin != value)
                {
                    _Origin = value;
                    if (OnOriginChanged != null)
                        OnOriginChanged(this);

                    HasBeenModified();
                }
            }
        }

        #endregion

        #region public methods

        public bool OwnerIsChanging
        {
            get { return _OwnerIsChanging; }
        }

        /// <summary>
        /// Calculates a hash key specifying if the data type definition has been changed since last publish.
        /// </summary>
        /// <returns>Hash key of the data type definition</returns>
        public override int GetHashCode()
        {
            // The origin is shifted 12 bits so that its value does not mix with the low bits of
            // the string hashes; for example Origin 2 adds 8192.
            int HashKey = ID.GetHashCode() + Comment.GetHashCode() + ((int)_Origin << 12);

            // Name is read again here, so a subclass that overrides Name changes this hash.
            if (Name != null)
                HashKey += Name.GetHashCode();

            return HashKey;
        }

        public DataTypeListItem CopyToDataTypesGroup(DataTypesGroup DestinationGroup)
        {
            if (DestinationGroup == null)
                throw new System.ArgumentNullException("DestinationGroup", "DestinationGroup cannot be null!");

            DataTypeListItem NewDataType = null;
            DestinationGroup.DataTypes.Add(NewDataType);

            return NewDataType;
        }

        public override bool Equals(object With)
        {
            if (With == null)
                return false;

            DataTypeListItem WithDataType = With as DataTypeListItem;

            if (WithDataType == null)
                return false;

            // Only ID, Name and Comment are compared. Origin, Signature and the extension do not
            // count toward equality.
            bool Equal = (_ID == WithDataType._ID && _Name == WithDataType._Name && _Comment.Equals(WithDataType._Comment));

            //Warning: Owner relation ship is not checked because owner is not deplicated by serialisation

            return Equal;
        }
        #endregion
        #region protected methods

        /// <summary>
        /// Indicate if the DataTypeListItem want to avoid multiple notification when there is underneath modification
        /// When AvoidMultipleNotification is set to false, then a ONeCall of HasBeenModified is done to inform 
        /// Event Handler of OnItemModified
        /// In this version : only DataTypeGroup need this capability. May be in next it could be Usefull for DataTypeBase (TBC)
        /// </summary>
        protected virtual bool AvoidMultipleNotification
        {
            set
            {
                if (_AvoidMultipleNotification != value)
                {
                    _AvoidMultipleNotification = value;

                    // On entering suppression the current flag is saved and the pending-change
                    // marker is cleared. On leaving, one OnItemModified is raised only if changes
                    // happened and the item was clean before.
                    if (_AvoidMultipleNotification)
                    {
                        _ModifiedFlagBeforeAvoidMultipleNotification = ModifiedFlag;
                        _MultipleNotification = false;
                    }
                    else
                    {
                        if (_MultipleNotification && !_ModifiedFlagBeforeAvoidMultipleNotification && OnItemModified != null)
                            OnItemModified(this);

                        _MultipleNotification = false;
                    }
                }
            }
        }

        protected void Comment_OnModified()
        {
            if (OnCommentChanged != null)
                OnCommentChanged(this);

            HasBeenModified();
        }

        protected void RaiseNameModified()
        {
            if (OnNameChanged != null)
                OnNameChanged(this);

            HasBeenModified();
        }

        protected abstract void BuildFullName();

        // Updated at v2.2
        /// <summary>
        /// To call in any set methode to indicate that an item has been modified.
        /// OnItemModification is only call if ModifiedFlag is false and if AvoidMultipleNotification is false
        /// </summary>
        protected virtual void HasBeenModified()
        {
            // ModifiedFlag is always set, but OnItemModified is raised only on the clean to
            // modified change and only when notifications are not suppressed.
            bool WasModified = _ModifiedFlag;
            _ModifiedFlag = true;

            if (_AvoidMultipleNotification)
                _MultipleNotification = true;

            if (!WasModified && !_AvoidMultipleNotification && OnItemModified != null)
                OnItemModified(this);
        }

        // Updated at v2.2
        /// <summary>
        /// This method replace this object by NewDataType and propagate the event handlers
        /// </summary>
        /// <param name="TheNewDataType">the new data type that replace this one</param>
        protected void ReplaceThisTypeWith(DataTypeListItem TheNewDataType)
        {
            // copy attributes because it will be replaced in the ID Generator
            TheNewDataType._ID = _ID;

            // The comment is copied into the new item's own instance, unlike the replacing
            // constructor, which shares the instance.
            TheNewDataType._Comment.CloneFrom(_Comment);
            TheNewDataType._Signature = _Signature;
            TheNewDataType._Origin = _Origin;

            TheNewDataType.ReferenceTag = ReferenceTag;

            // transfert event handlers
            if (OnCommentChanged != null)
            {
                TheNewDataType.OnCommentChanged = (ItemCommonPropertiesEventHandler)OnCommentChanged.Clone();
                OnCommentChanged = null;
            }
            if (OnItemModified != null)
            {
                TheNewDataType.OnItemModified = (ItemCommonPropertiesEventHandler)OnItemModified.Clone();
                OnItemModified = null;
            }
            if (OnNameChanged != null)
            {
                TheNewDataType.OnNameChanged = (ItemCommonPropertiesEventHandler)OnNameChanged.Clone();
                OnNameChanged = null;
            }
            if (OnSignatureChanged != null)
            {
                TheNewDataType.OnSignatureChanged = (ItemCommonPropertiesEventHandler)OnSignatureChanged.Clone();
                OnSignatureChanged = null;
            }
            if (OnOriginChanged != null)
            {
                TheNewDataType.OnOriginChanged = (ItemCommonPropertiesEventHandler)OnOriginChanged.Clone();
                OnOriginChanged = null;
            }
        }

        protected virtual bool IsAnotherItemUsingTheName(string TheName)
        {
            return false;
        }

        /// <summary>
        /// Will return True if the sub element of DataTypesGroup are using the TheName
        /// Don't care about data type in group that are ReadOnly
        /// </summary>
        /// <returns>Coherency check result </returns>
        public virtual bool IsSubElementIsUsingName(string TheName)
        {
            return false;
        }

        /// <summary>;
        /// Will return true if one subItem of the datatype list item contain a reference to TheObject
        /// <param name="TheObject"> an object to look for. </param>
        /// </summary>
        public virtual bool SubElementContainsReferenceTo(object TheObject)
        {
            // A type that manages sub-elements must override this method; reaching the base
            // version from such a type throws.
            if (ManageSubElements)
                throw new InvalidOperationException("Bad Implementation of SubElementContainsReferenceTo in " + this.GetType().ToString());

            return false;
        }

        protected void CopyDataTypeListItempropertiesTo(IItemCommonProperties CreatedDataTypeListItem)
        {
            CreatedDataTypeListItem.Origin = _Origin;
        }
        #endregion

        #region private methods

        private void WhenItemExtensionChanged(IItemCommonProperties TheItem)
        {
            if (OnItemExtensionChanged != null)
                OnItemExtensionChanged(this);

            HasBeenModified();
        }

        #endregion

    }
}
