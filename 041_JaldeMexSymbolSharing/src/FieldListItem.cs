/*
 * Supplies the shared state of an item attached to a symbols link: ID, name, computed full name,
 * multi-language comment, signature and optional extension. Every change goes through
 * HasBeenModified, which sets the dirty flag and raises OnItemModified only when the item goes
 * from clean to dirty; resetting the flag to clean raises it again. A batching mode started and
 * ended through AvoidMultipleNotification turns a cascade of changes into at most one
 * notification. Derived classes supply the full-name rule, removal, copying and cloning into a
 * FieldList, and can refine the name check and sub-element queries.
 */
namespace JaldeMex.SymbolSharing
{
    using System;

    /// <summary>
    /// This class is an abstract class for all elements of symbol sharing
    /// handling (types group, types blocks and fields)
    /// </summary>
    public abstract class FieldListItem : IItemCommonProperties, System.IDisposable
    {
        // An ID is used to uniquely address the item
        [CLSCompliant(false)]
        protected string _ID;

        // used to compute full names if necessary
        [CLSCompliant(false)]
        protected string _Name;

        /// <summary>
        /// Passed to the link's ID generator when the ID is replaced.
        /// </summary>
        internal IDCacheType _IDCacheType;

        // A flag telling whether this type has been changed since it was loaded
        [CLSCompliant(false)]
        protected bool _ModifiedFlag;

        // A flag telling whether the ID stored is a section subID (BlockName => _inInstance_Type_BlockName)
        // This is used in fact for type block only. And set them false for others (DataType and Field).
        [CLSCompliant(false)]
        protected bool _AsSubItemID = false;

        // In case this object is a field or a sub type in a block, we better compute once
        // for all the complete name
        [CLSCompliant(false)]
        protected string _FullName = null;

        protected bool _ParentGroupIsChanging = false;

        // Basic mechanism to avoid multiple notification is a transform a cascade of
        // notifiction in one notification
        private bool _AvoidMultipleNotification = false;

        /// <summary>
        /// Holds the dirty state at the start of a batch, so the end of the batch can notify only
        /// when the item was clean before it.
        /// </summary>
        private bool _ModifiedFlagBefoerAvoidMultipleNotification = false;

        /// <summary>
        /// Set by HasBeenModified when a change happened while notifications were held back.
        /// </summary>
        private bool _MultipleNotification = false;

        internal readonly BaseSymbolsLink _AttachedToLink;

        private readonly MultiLanguageString _Comment;

        private object _Signature;

        private JaldeMex.SymbolSharing.DataExtension.IItemExtension _ItemExtension;

        public event ItemCommonPropertiesEventHandler OnNameChanged;

        public event ItemCommonPropertiesEventHandler OnOriginChanged;

        public event ItemCommonPropertiesEventHandler OnCommentChanged;

        public event ItemCommonPropertiesEventHandler OnItemModified;

        public event ItemCommonPropertiesEventHandler OnSignatureChanged;

        public event ItemCommonPropertiesEventHandler OnItemExtensionChanged;

        /// <summary>
        /// Setting the flag to false goes through the setter, which raises OnItemModified when the
        /// item was dirty.
        /// </summary>
        internal virtual void ResetModifiedFlag()
        {
            ModifiedFlag = false;
        }

        internal abstract void SimpleCloneTo(FieldList DestinationList);

        /// <summary>
        /// Handler for the comment's OnModified: OnCommentChanged is raised before the item is
        /// marked modified.
        /// </summary>
        protected void Comment_OnModified()
        {
            if (OnCommentChanged != null)
                OnCommentChanged(this);

            HasBeenModified();
        }

        // Protected constructor
        protected FieldListItem(ISymbolsLink WithAttachedToLink)
        {
            // This form sets no name and builds no full name; like the named form, it rejects a
            // read-only link and starts the item as modified.
            if (WithAttachedToLink == null)
                throw new System.ArgumentNullException("WithAttachedToLink", "WithAttachedToLink argument cannot be null!");

            if (WithAttachedToLink.ReadOnly)
                throw new LinkAccessException(WithAttachedToLink);

            _AttachedToLink = WithAttachedToLink as BaseSymbolsLink;
            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += Comment_OnModified;
            _ModifiedFlag = true;
        }

        //Children's constructor
        //Here some null raise some exception...
        protected FieldListItem(ISymbolsLink WithAttachedToLink, string WithName, bool ByPassNameUnicity = false)
        {
            if (WithAttachedToLink == null)
                throw new System.ArgumentNullException("WithAttachedToLink", "WithAttachedToLink argument cannot be null!");

            if (WithAttachedToLink.ReadOnly)
                throw new LinkAccessException(WithAttachedToLink);

            _AttachedToLink = WithAttachedToLink as BaseSymbolsLink;

            // ByPassNameUnicity skips both the null and empty name checks and the uniqueness
            // lookup below.
            if (ByPassNameUnicity == false)
            {
                if (WithName == null)
                    throw new System.ArgumentNullException("WithName", "WithName argument cannot be null!");

                if (WithName == string.Empty)
                    throw new System.ArgumentException("WithName argument cannot be empty String", "WithName");
            }



            _Name = WithName;

            // BuildFullName is a virtual call made from the base constructor, so the derived
            // override runs before the derived constructor body has set its own fields.
            BuildFullName();

            // With EnsureUniqueDataTypeNames on, the name is looked up among the link's data
            // types, whatever kind of item is being built, and a match throws ArgumentException.
            if ((_AttachedToLink.EnsureUniqueDataTypeNames) && (ByPassNameUnicity == false))
                if (_AttachedToLink.DataTypes.GetByName(_Name) != null)
                    throw new System.ArgumentException("List already contains data type " + _Name);

            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += Comment_OnModified;
            _ModifiedFlag = true;
        }

        public abstract void Remove();

        public ISymbolsLink AttachedToLink
        {
            get
            {
                return _AttachedToLink;
            }
        }

        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                // Checks run in order: null, empty, read-only link, then the ID generator's
                // existing sub-item IDs.
                if (value == null)
                    throw new System.ArgumentNullException("ID", "ID argument cannot be null!");

                if (value == string.Empty)
                    throw new System.ArgumentException("ID argument cannot be empty String", "ID");

                if (this._AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);

                if (_AttachedToLink.IdGenerator.DataTypeSubItemIDExist(value))
                    throw new ItemIDException("The data type ID is already existing: " + value);

                // The generator swaps the old ID for the new one under this item's cache type
                // before the field changes, and the item is then marked modified.
                if (_ID != value)
                {
                    _AttachedToLink.IdGenerator.ReplaceID(_ID, value, _IDCacheType);
                    _ID = value;
                    HasBeenModified();
                }
            }
        }

        public virtual string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("Name", "Name argument cannot be null!");

                if (value == System.String.Empty)
                    throw new System.ArgumentException("Name argument cannot be empty String", "Name");

                if (this._AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);

                // Assigning the current name does nothing; a new name is checked through
                // IsAnotherItemUseTheName, then the full name is rebuilt before OnNameChanged and
                // the modified notification.
                if ((_Name != value))
                {
                    if (IsAnotherItemUseTheName(value))
                        throw new System.ArgumentException("List already contains a field with same name " + value);

                    _Name = value;

                    BuildFullName();

                    if (OnNameChanged != null)
                        OnNameChanged(this);

                    HasBeenModified();
                }
            }
        }

        public string FullName
        {
            get
            {
                return _FullName;
            }
        }

        public MultiLanguageString Comment
        {
            get
            {
                return _Comment;
            }
        }

        public bool ModifiedFlag
        {
            get
            {
                return _ModifiedFlag;
            }

            // Only the change to false raises OnItemModified here; the change to true is reported
            // by HasBeenModified. An item that is dirty and reset thus notifies twice over its
            // life: once when it became dirty and once when cleaned.
            internal set
            {
                if (_ModifiedFlag != value)
                {
                    _ModifiedFlag = value;
                    if (_ModifiedFlag == false)
                    {
                        if (OnItemModified != null)
                            OnItemModified(this);
                    }
                }
            }
        }

        public object ReferenceTag { get; set; }

        public JaldeMex.SymbolSharing.DataExtension.IItemExtension ItemExtension
        {
            get
            {
                return _ItemExtension;
            }

            set
            {
                // On a read-only link an extension may only be swapped for another non-null one,
                // and only when one is already present.
                if (_AttachedToLink.ReadOnly)
                {
                    if (_ItemExtension == null)
                        throw new SymbolsSharingException("ItemExtension property can't be set because the Extension module do not handle.");

                    if (value == null)
                        throw new SymbolsSharingException("ItemExtension property can't be null because the Extension module provided one.");

                    if (_ItemExtension != value)
                    {
                        // The old extension is detached and unhooked, its state is copied into the
                        // new one by CloneFrom, and the new one takes over owner and change
                        // subscription.
                        _ItemExtension.OnModified -= WhenItemExtensionChanged;
                        _ItemExtension.Owner = null;
                        value.CloneFrom(_ItemExtension);
                        _ItemExtension = value;
                        _ItemExtension.Owner = this;
                        _ItemExtension.OnModified += WhenItemExtensionChanged;
                        WhenItemExtensionChanged(this);
                    }
                }
                else
                {
                    if (_ItemExtension != value)
                    {
                        if (_ItemExtension != null)
                        {
                            _ItemExtension.OnModified -= WhenItemExtensionChanged;
                            _ItemExtension.Owner = null;
                        }

                        // In the writable case a null value detaches the current extension and
                        // leaves the property null; either way OnItemExtensionChanged is raised
                        // and the item is marked modified.
                        if (value != null)
                        {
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
        }

        public object Signature
        {
            get
            {
                return _Signature;
            }

            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);

                // Change is detected with the current value's Equals; when both old and new values
                // are null nothing happens.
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

        public virtual bool ManageSubElements { get { return false; } }

        public virtual OriginType Origin
        {
            get
            {
                return OriginType.DefinedBySystem;
            }

            set
            {

            }
        }

        public bool OwnerIsChanging
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a hashcode for this instance.
        /// </summary>
        /// <returns>A hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Combines the ID, comment and name hash codes; a null, empty or blank name adds a
            // fixed constant instead of its hash.
            int HashCode = ID.GetHashCode() + Comment.GetHashCode();
            if (!string.IsNullOrWhiteSpace(Name))
            {
                HashCode += Name.GetHashCode();
            }
            else
            {
                HashCode += 1184;
            }

            return HashCode;
        }

        public FieldListItem CopyToDataTypesGroup(DataTypesGroup DestinationGroup)
        {
            FieldListItem CopiedType = null;

            return CopiedType;
        }

        public abstract void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationGroup, Utility.DataTypeCopyResolver UsingDataTypeCopyResolver, Utility.AddressCopyResolver UsingAddressCopyResolver);

        /// <summary>
        /// Unhooks and disposes the comment, then returns the ID to the generator's pool.
        /// </summary>
        public virtual void Dispose()
        {
            Comment.OnModified -= this.Comment_OnModified;
            _Comment.Dispose();
            // Ajust de la gestion de la pool des IDs pour include les nouveaux IDs de DT en tant que subitem
            if (_AsSubItemID == true)
            {
                _AttachedToLink.IdGenerator.ReleaseDataTypeSubItemID(_ID);
            }
            else
            {
                _AttachedToLink.IdGenerator.ReleaseDataTypeID(_ID);
            }
        }

        public virtual bool IsSubElementIsUsingName(string TheName)
        {
            return false;
        }

        public virtual bool SubElementContainsReferenceTo(object TheObject)
        {
            // A derived class that reports sub-elements must override this; the base version
            // throws for it.
            if (ManageSubElements)
                throw new System.InvalidOperationException("Bad Implementation of SubElementContainsReferenceTo in " + this.GetType().ToString());

            return false;
        }

        public override bool Equals(object With)
        {
            if (With == null)
                return false;

            // Any FieldListItem is accepted, so items of different derived types with the same ID,
            // name and comment are equal.
            if (!(With is FieldListItem Grp))
                return false;

            bool result = ((_ID == Grp._ID) && (_Name == Grp._Name) && (_Comment.Equals(Grp._Comment)));

            return result;
        }

        internal virtual void CloneFrom(FieldListItem FromItem)
        {
            // Cloning is allowed only between items with the same ID; name and full name are
            // copied directly, with no name events and no full-name rebuild.
            if (_ID != FromItem._ID)
                throw new CloneOperationException("Can't CloneFrom FieldListItem with Different ID");

            _Name = FromItem._Name;
            _FullName = FromItem._FullName;
            _Comment.CloneFrom(FromItem.Comment);
            _Signature = FromItem._Signature;
            // The extension is copied only when the source has one, and is assigned through the
            // ItemExtension setter, so its change event and modified notification fire; an
            // existing extension is kept when the source has none.
            if (FromItem.ItemExtension != null)
                ItemExtension = FromItem._ItemExtension.GetNewClone();
        }

        internal virtual void CopyPropertiesFrom(FieldListItem FromItem)
        {
            // Goes through the public setters, so the read-only check and change events of
            // Signature apply; ID and name are not copied.
            Signature = FromItem._Signature;
            Comment.CloneFrom(FromItem.Comment);
            if (FromItem.ItemExtension != null)
                ItemExtension = FromItem._ItemExtension.GetNewClone();
        }

        protected virtual bool AvoidMultipleNotification
        {
            set
            {
                // Setting true begins a batch and setting false ends it. A clean item changed
                // three times in a batch sends one OnItemModified at the end; an item already
                // dirty at the start sends none.
                if (_AvoidMultipleNotification != value)
                {
                    _AvoidMultipleNotification = value;

                    if (_AvoidMultipleNotification == true)
                    {
                        // Beginning
                        _ModifiedFlagBefoerAvoidMultipleNotification = ModifiedFlag;
                        _MultipleNotification = false;
                    }
                    else
                    {
                        // Ending
                        if ((_MultipleNotification == true) && (_ModifiedFlagBefoerAvoidMultipleNotification == false))
                            if (OnItemModified != null) OnItemModified(this);
                        _MultipleNotification = false;
                    }
                }
            }
        }

        /// <summary>
        /// Lets derived classes report a name change made without the Name setter, with the same
        /// event and notification order.
        /// </summary>
        protected void RaiseNameModified()
        {
            if (OnNameChanged != null)
                OnNameChanged(this);

            HasBeenModified();
        }

        protected virtual void HasBeenModified()
        {
            // The flag is read before it is set, so only a change from clean to dirty notifies
            // outside a batch.
            bool AlreadyNotifiedAsDirty = ModifiedFlag;

            // The instance will be saved on disk => dirty
            ModifiedFlag = true;

            // During a batch the dirty flag is still set at once; only the event is held back
            // until the batch ends.
            if (_AvoidMultipleNotification == true)
            {
                // Mask notification (will be raised in end of avoidance state)
                _MultipleNotification = true;
                return;
            }

            if (AlreadyNotifiedAsDirty == false)
            {
                if (OnItemModified != null)
                    OnItemModified(this);
            }
        }

        // This is a pure virtual method at the moment
        // in the parent class. It must be implemented
        // in every child class separately.
        protected abstract void BuildFullName();

        protected void ReplaceThisTypeWith(FieldListItem TheNewDataType)
        {

        }

        /// <summary>
        /// Handler for the extension's OnModified, also called directly after the extension is
        /// swapped.
        /// </summary>
        private void WhenItemExtensionChanged(IItemCommonProperties TheItem)
        {
            if (OnItemExtensionChanged != null) OnItemExtensionChanged(this);
            HasBeenModified();
        }

        /// <summary>
        /// The base version allows any name, so the Name setter checks uniqueness only when a
        /// derived class overrides this.
        /// </summary>
        protected virtual bool IsAnotherItemUseTheName(string TheName)
        {
            return false;
        }
    }
}
