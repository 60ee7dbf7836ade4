/*
 * Models an element that lives inside an owner symbol and takes its origin, top symbol and
 * effective access from that owner. The constructor subscribes to the owner's access-mode event
 * and builds a value-modification rate bound to the owner, or to the owner's top symbol when the
 * owner is not a Symbol itself. Dispose undoes that subscription and releases the ID. Data type
 * kind and attached type can't be set from outside, and removal, link-level cloning and copying
 * are refused, so derived classes fill these fields internally and clone only through
 * Clone(SymbolBase).
 */
using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Represent some internals information that needs to be accessed within the
    ///  Contextual Symbols Framework.
    /// </summary>
    public abstract class SubSymbol : SymbolBase
    {
        #region Public Enum's

        #endregion Public Enum's

        #region Private Events and Delegates

        #endregion Private Events and Delegates

        #region Public Members

        /// <summary>
        /// Set once in the constructor and can't be null afterwards, because the constructor
        /// already dereferences it; Access, Origin and TopSymbol all read through it.
        /// </summary>
        [CLSCompliant(false)]
        protected readonly SymbolBase _Owner = null;

        public override DataTypeKind DataTypeKind
        {
            get
            {
                return base.DataTypeKind;
            }
            set
            {
                throw new SymbolsSharingException("" +
                    "SubSymbol DataTypeKind can't be set");
            }
        }

        public override DataTypeBase AttachedType
        {
            get
            {
                return base.AttachedType;
            }
            set
            {
                throw new SymbolsSharingException("" +
                    "SubSymbol AttachedType can't be set");
            }
        }

        public override AccessMode Access
        {
            get
            {
                // The effective access is the owner's access combined with the local _Access, so a
                // change on the owner alters this value without touching _Access.
                AccessMode R = Utilities.CalculateAccessConbinaison(_Owner.Access, _Access);
                return R;
            }
            set
            {
                base.Access = value;
            }
        }

        /// <summary>
        /// Protected access to the comment to provide the local comment information
        /// </summary>
        public MultiLanguageString LocalComment
        {
            get
            {
                return _Comment;
            }
        }

        public virtual uint Order
        {
            get
            {
                return 0;
            }
        }

        public override OriginType Origin
        {
            get
            {
                return _Owner.Origin;
            }
            set
            {
                // SubSymbol is not an independent object in itself. Origin can not be set on SubSymbol
            }
        }
        #endregion Public Members

        #region Constructor

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="Owner"></param>
        protected SubSymbol(SymbolBase Owner)
            : base(Owner.AttachedToLink)
        {
            _IDCacheType = IDCacheType.SymbolSubItem;

            _Owner = Owner;

            _Owner.OnAccessModeChanged += new SymbolsListItemEventHandler(WhenOwnerAccessModeChanged);

            // A Symbol owner is used directly; for any other SymbolBase owner, such as another sub
            // symbol, the rate is bound to the top symbol of the chain.
            if (Owner is Symbol)
            {
                _ValueModificationRate = new SubValueModificationRate(Owner as Symbol);
            }
            else
            {
                _ValueModificationRate = new SubValueModificationRate(Owner.TopSymbol);
            }

            AttachToValueModificationRate();

        }

        public override void Dispose()
        {
            _Owner.OnAccessModeChanged -= new SymbolsListItemEventHandler(WhenOwnerAccessModeChanged);

            // The ID is released only when one was assigned, so a sub symbol that never got an ID
            // skips the release.
            if (string.IsNullOrEmpty(_ID) == false)
            {
                _AttachedToLink.IdGenerator.ReleaseSymbolSubItemID(_ID);
            }

            base.Dispose();
        }

        /// <summary>
        /// A SubSymbol can't be removed alone.
        /// Use the Parent Symbol to remove this sub symbol
        /// </summary>
        public override void Remove()
        {
            throw new SymbolsSharingException("" +
                    "A SubSymbol can only be removed by the owner symbol");
        }

        #endregion Constructor

        #region Internal Methods

        /// <summary>
        /// True as soon as the local comment has any entry; the derived Comment getters then return
        /// the local text instead of the one they delegate to.
        /// </summary>
        internal bool AsLocalComment
        {
            get
            {
                return _Comment.Count > 0;
            }
        }

        /// <summary>
        /// Unlike AsLocalComment, an assigned but empty range definition already counts as local
        /// here.
        /// </summary>
        internal bool AsLocalRangeDefinition
        {
            get
            {
                return _RangeDefinition != null;
            }
        }

        internal override Symbol TopSymbol
        {
            get
            {
                return _Owner.TopSymbol;
            }
        }

        /// <summary>
        /// Link-level cloning is refused; a sub symbol is recreated under a new owner through
        /// Clone(SymbolBase).
        /// </summary>
        internal override SymbolsListItem Clone(ISymbolsLink DestinationLink, SymbolsGroup TheParentGroup)
        {
            throw new CloneOperationException("Clone(ISymbolsLink DestinationLink,SymbolsGroup TheParentGroup) can't be called on a SubSymbol");
        }

        internal abstract SubSymbol Clone(SymbolBase TheOwner);

        // A sub symbol comes from the data type of its owner, so it is copied with its top symbol.
        internal override void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationGroup, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
        {
            throw new NotSupportedException("CopyTo is not supported by a SubSymbol");
        }

        internal void ForceModfiedFlag()
        {
            HasBeenModified();
        }

        internal void ForceFullNameUpdate()
        {
            BuildFullName();
        }
        #endregion Internal Methods

        #region Public Methods

        public override Int32 GetHashCode()
        {
            // The hash mixes state rather than identity: the effective access sits in the high
            // bits and the data type kind in the low bits, e.g. access value 2 and kind 5 give (2
            // << 24) + 5 = 33554437.
            int Hash = ((int)Access << 24) + (int)_DataTypeKind;

            int OtherHash = 0;

            if (this.RangeDefinition != null)
            {
                OtherHash = this.RangeDefinition.GetHashCode();
            }

            if (this.Unit != null)
            {
                OtherHash += this.Unit.GetHashCode();
            }

            Hash += OtherHash ^ OtherHash;

            if (BitsDefinition != null)
            {
                OtherHash = BitsDefinition.GetHashCode();
            }
            else
            {
                OtherHash = 0;
            }

            OtherHash += _Address.GetHashCode();

            Hash += OtherHash ^ OtherHash;

            // The string length and then the hash of every child sub symbol are added, so a change
            // anywhere in the nested tree changes the hash, while the order of the children does
            // not.
            Hash += StringLength;

            if (_SubSymbols != null)
            {
                foreach (SubSymbol Item in _SubSymbols)
                {
                    Hash += Item.GetHashCode();
                }
            }

            return (Hash);
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void ValidateDestinationGroup(SymbolsGroup DestinationGroup)
        {
            // Nothing Here
        }

        /// <summary>
        /// Call back that receive the notification that the access mode of the owner is changed.
        /// </summary>
        /// <param name="TheItem"></param>
        protected void WhenOwnerAccessModeChanged(IItemCommonProperties TheItem)
        {
            // Re-raised because Access is computed from the owner's access, so listeners of this
            // sub symbol see the owner's change as a change of their own.
            RaiseAccessModified();
        }

        #endregion Protected Methods

        #region Private Methods

        #endregion Private Methods

        #region Events sources

        #endregion Event sources

        #region Event redirection

        #endregion Event redirection
    }
}
