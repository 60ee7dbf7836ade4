using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Sub symbol standing for one dimension of an array symbol. Its name, type, unit, bits, access
    /// and comment follow the array type that owns the dimension, and are kept in step through
    /// events on that type and dimension.
    /// </summary>
    public class ArraySubSymbol : SubSymbol
    {
        #region Public Enum's

        #endregion Public Enum's
        #region Private Events and Delegates

        #endregion Private Events and Delegates

        #region Public Members

        /// <summary>
        /// The name of the sub symbol.
        /// </summary>
        public override string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // The name is always derived from the owner name and the dimension sizes, so it
                // cannot be set directly.
                throw new SymbolsSharingException("" +
                    "Array SubSymbol Name can't be modified");
            }
        }

        private readonly ArrayDimension _AttachedToDimension = null;
        /// <summary>
        /// The dimension from which the array element is extracted.
        /// </summary>
        public ArrayDimension AttachedToDimension
        {
            get
            {
                return _AttachedToDimension;
            }
        }

        private int _ArrayElementNumber = 0;

        /// <summary>
        /// The array element that represents the Array SubSymbol.
        /// </summary>
        public int ArrayElementNumber
        {
            get
            {
                return _ArrayElementNumber;
            }
            set
            {
                if (_ArrayElementNumber != value)
                {
                    _ArrayElementNumber = value;
                }
            }
        }

        public sealed override MultiLanguageString Comment
        {
            get
            {
                // if the comment of the Array SubSymbol has not been overriden
                // delegation of the comment to the AttachedToDimension.Comment

                if (_Comment.Count == 0 && _AttachedToDimension != null)
                {
                    return _AttachedToDimension.Comment;
                }

                return base.Comment;
            }
        }

        /// <summary>
        /// The unit of the sub symbol.
        /// </summary>
        public sealed override Unit Unit
        {
            get
            {
                // Always read from the owning array type; this throws if the dimension is null.
                return _AttachedToDimension.BelongsTo.Unit;
            }
            set
            {
                throw new SymbolsSharingException("Can't set Unit on a ArraySubSymbol");
            }
        }

        /// <summary>
        /// The BitsManagement of the sub symbol.
        /// </summary>
        public sealed override BitsManagement BitsDefinition
        {
            get
            {
                return _AttachedToDimension.BelongsTo.BitsDefinition;
            }
        }

        public sealed override string UserVisibleTypeName
        {
            get
            {
                return _AttachedToDimension.BelongsTo.ElementUserVisibleTypeName;
            }
            set
            {
                base.UserVisibleTypeName = value;
            }
        }

        public sealed override uint Order
        {
            get
            {
                if (_AttachedToDimension != null)
                {
                    // The sub symbol is ordered by its dimension's position within the array.
                    return (uint)_AttachedToDimension.Order;
                }

                return 0;
            }
        }

        #endregion Public Members

        #region Constructor

        /// <summary>
        /// The constructor of the sub symbol.
        /// </summary>
        /// <param name="Owner">Symbol on which the SubSymbol is attached to.</param>
        /// <param name="AttachedToTheDimension">Array dimension of the sub symbol.</param>
        /// <param name="AsElementNumber">Array element represented by the sub symbol.</param>
        internal ArraySubSymbol(SymbolBase Owner, ArrayDimension AttachedToTheDimension, int AsElementNumber)
            : base(Owner)
        {
            _ArrayElementNumber = AsElementNumber;
            _AttachedToDimension = AttachedToTheDimension;

            // The ID is the owner ID joined to the dimension ID, so it is not issued by the link's
            // ID generator.
            _ID = Owner.ID + "." + AttachedToTheDimension.ID;

            _DataTypeKind = _AttachedToDimension.BelongsTo.DataTypeKind;
            _AttachedType = _AttachedToDimension.BelongsTo.AttachedType;
            _StringLength = _AttachedToDimension.BelongsTo.StringLength;

            // Effective access combines the array type's access with the locally set access; the
            // same rule is reapplied when the array's access changes.
            _Access = Utilities.CalculateAccessConbinaison(_AttachedToDimension.BelongsTo.Access, this._SetAccess);

            _AttachedToDimension.BelongsTo.OnUserVisibleTypeNameChanged += new DataTypeEventHandler(WhenUserVisibleTypeNameChanged);
            _AttachedToDimension.BelongsTo.OnAccessModeChanged += new DataTypeEventHandler(WhenAttachedToDimensionAccessChanged);
            _AttachedToDimension.OnCommentChanged += new ItemCommonPropertiesEventHandler(WhenCommentChanged);
            _AttachedToDimension.BelongsTo.OnAttachedTypeChanged += new DataTypeEventHandler(WhenDataTypeChanged);
            _AttachedToDimension.BelongsTo.OnDataTypeKindChanged += new DataTypeEventHandler(WhenDimensionTypeKindChanged);
            _AttachedToDimension.BelongsTo.OnUnitChanged += new DataTypeEventHandler(WhenUnitModified);
            _AttachedToDimension.BelongsTo.OnStringLengthChanged += new DataTypeEventHandler(WhenStringLengthModified);

            // Size changes alter the subscript text, so the name has to be rebuilt.
            _AttachedToDimension.OnSizeChanged += new ArrayDimentionEventHandler(WhenAttachedToDimensionSizeChanged);
            _Owner.OnNameChanged += new ItemCommonPropertiesEventHandler(WhenOwnerNameChanged);

            // The name must be built before the full name, because the full name is made from it.
            BuildArraySubSymbolName();
            BuildFullName();

        }

        public override void Dispose()
        {
            // Every handler attached in the constructor must be detached here, or the array type
            // keeps this disposed object alive and keeps notifying it.
            _Owner.OnNameChanged -= new ItemCommonPropertiesEventHandler(WhenOwnerNameChanged);
            _AttachedToDimension.BelongsTo.OnUserVisibleTypeNameChanged -= new DataTypeEventHandler(WhenUserVisibleTypeNameChanged);
            _AttachedToDimension.BelongsTo.OnAccessModeChanged -= new DataTypeEventHandler(WhenAttachedToDimensionAccessChanged);
            _AttachedToDimension.OnCommentChanged -= new ItemCommonPropertiesEventHandler(WhenCommentChanged);
            _AttachedToDimension.BelongsTo.OnAttachedTypeChanged -= new DataTypeEventHandler(WhenDataTypeChanged);
            _AttachedToDimension.BelongsTo.OnDataTypeKindChanged -= new DataTypeEventHandler(WhenDimensionTypeKindChanged);
            _AttachedToDimension.BelongsTo.OnUnitChanged -= new DataTypeEventHandler(WhenUnitModified);
            _AttachedToDimension.BelongsTo.OnStringLengthChanged -= new DataTypeEventHandler(WhenStringLengthModified);

            _AttachedToDimension.OnSizeChanged -= new ArrayDimentionEventHandler(WhenAttachedToDimensionSizeChanged);

            base.Dispose();
        }


        #endregion Constructor

        #region Public Methods
        public override Int32 GetHashCode()
        {
            int SortSafeHash = _AttachedToDimension.Order.GetHashCode();

            // Operator precedence makes this (base + h) ^ h, with h being the dimension order.
            int LocalHash = base.GetHashCode() + SortSafeHash ^ SortSafeHash;

            return LocalHash;
        }

        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }

            // A non-ArraySubSymbol argument gives null here, so the check below returns false.
            ArraySubSymbol T = With as ArraySubSymbol;

            if (T == null)
            {
                return false;
            }

            bool R = base.Equals(With) && _AttachedToDimension.Order == T._AttachedToDimension.Order;

            return (R);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The clone keeps the same dimension, since the destination link shares the data type;
        /// only local state is copied.
        /// </summary>
        internal override SubSymbol Clone(SymbolBase TheOwner)
        {
            // here we don't clone the attached dimension since we clone an arraySubSymbol in a link
            // that still have the same datatype
            ArraySubSymbol T = new ArraySubSymbol(TheOwner, _AttachedToDimension, _ArrayElementNumber);

            T._Access = this._Access;
            T._DataTypeKind = this._DataTypeKind;
            T._AttachedType = this._AttachedType;
            // Re-derives the type from the copied attached type, because it may differ from what
            // the constructor read.
            T.ValidateTypeFromAttachedType();

            T._Comment.CloneFrom(_Comment);

            if (_RangeDefinition != null)
            {
                T._RangeDefinition = this.RangeDefinition.Clone();
            }

            T._Name = this._Name;
            T._SetAccess = this._SetAccess;

            if (_SubSymbols != null)
            {
                T._SubSymbols = _SubSymbols.Clone(T);
            }

            T._Address.CloneFrom(this._Address);

            if (_Unit != null)
            {
                T._Unit = _Unit.Clone();
            }

            T._UserVisibleTypeName = _UserVisibleTypeName;

            return (T);
        }

        /// <summary>
        /// Copies only the user-editable local state (set access, forced address, comment) onto the
        /// matching sub symbol in the destination link. It does nothing if that sub symbol no
        /// longer exists.
        /// </summary>
        internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
        {
            Symbol SymbolToModify = DestinationLink.IdGenerator.GetSymbolAssociatedToID(this._Owner.ID);

            if (SymbolToModify.ManageSubElements)
            {
                ArraySubSymbol ArraySubSymbolToModify = SymbolToModify.SubSymbols.GetByID(this._ID) as ArraySubSymbol;
                // The SubSymbol can be already deleted so we check if nor null

                if (ArraySubSymbolToModify != null)
                {
                    // Apply the udpdated AccessLevel
                    ArraySubSymbolToModify._SetAccess = this._SetAccess;
                    ArraySubSymbolToModify.WhenAttachedToDimensionAccessChanged(ArraySubSymbolToModify._AttachedToDimension.BelongsTo);

                    // Apply the updated address forced
                    ArraySubSymbolToModify._Address.CloneFrom(this._Address);

                    // Apply the updated Comment
                    ArraySubSymbolToModify._Comment.CloneFrom(_Comment);
                }
            }
        }

        #endregion Protected Methods

        #region Private Methods

        protected sealed override void BuildFullName()
        {
            if (_Owner != null)
            {
                _FullName = _Owner.FullName + "." + _Name;
            }
            else
            {
                _FullName = _Name;
            }

            // Children build their full names from this one, so they are refreshed after it.
            if (_SubSymbols != null)
            {
                _SubSymbols.UpdateFullNames();
            }
        }

        protected sealed override AccessMode CalculateLocalAccessCombinaison(AccessMode TheAccess)
        {
            AccessMode R = Utilities.CalculateAccessConbinaison(_AttachedToDimension.BelongsTo.Access, TheAccess);

            return R;
        }

        /// <summary>
        /// Provide a mean to derivrd class to trap the destruction of a
        /// Dimension if necessary.
        /// </summary>
        /// <param name="TheDataType"></param>
        protected override void WhenDataTypeDeleted(DataTypeBase TheDataType)
        {

        }
        #endregion Private Methods

        #region Events sources

        //By specification when the name of the owner the Array SubSymbol also changes
        private void WhenOwnerNameChanged(IItemCommonProperties TheItem)
        {
            BuildArraySubSymbolName();
        }

        /// <summary>
        /// Build the name of an Array SubSymbol considering the Owner symbol,
        /// the Array Dimensions and the defined ArraySubSymbol.
        /// </summary>
        private void BuildArraySubSymbolName()
        {
            // The old name is kept so listeners are notified only on an actual change.
            string OrigName = _Name;

            // An owner without a name gives an empty sub symbol name.
            if (string.IsNullOrWhiteSpace(_Owner.Name))
            {
                _Name = string.Empty;
            }
            else
            {
                // Example: owner "Tab", dimension sizes 3,4,5, this dimension order 1, gives
                // "Tab[3,x,5]".
                string SubsripedArrayInfo = "[";

                // prepare the subscripted array definition
                ArrayDataType TheArrayDataType = _AttachedToDimension.BelongsTo;

                int ArrayDimensionOrder = _AttachedToDimension.Order;

                // the array dimensions prior to the considered dimension
                for (int SubscriptIndex = 0; SubscriptIndex < ArrayDimensionOrder; SubscriptIndex++)
                {
                    SubsripedArrayInfo += TheArrayDataType.Dimensions[SubscriptIndex].Size.ToString() + ",";
                }

                //the considered arrya dimensions
                SubsripedArrayInfo += "x,";

                // the array dimensions after the considered dimension
                for (int SubscriptIndex = ArrayDimensionOrder + 1; SubscriptIndex < TheArrayDataType.Dimensions.Count; SubscriptIndex++)
                {
                    SubsripedArrayInfo += TheArrayDataType.Dimensions[SubscriptIndex].Size.ToString() + ",";
                }

                // replace the last "," by a "]"
                SubsripedArrayInfo = SubsripedArrayInfo.Substring(0, SubsripedArrayInfo.Length - 1) + "]";

                _Name = _Owner.Name + SubsripedArrayInfo;
            }

            if (OrigName != _Name)
            {
                BuildFullName();
                RaiseOnNameModified();
            }
        }

        private void WhenUserVisibleTypeNameChanged(DataTypeBase TheDataType)
        {
            BuildArraySubSymbolName();

            // The local type name is taken only when the array carries its own one.
            if (_AttachedToDimension.BelongsTo.AsLocalUserVisibleTypeName)
            {
                _UserVisibleTypeName = _AttachedToDimension.BelongsTo.UserVisibleTypeName;
            }

            RaiseOnUserVisibleTypeNameModified();
        }

        private void WhenAttachedToDimensionSizeChanged(ArrayDimension TheDimension)
        {
            BuildArraySubSymbolName();
        }

        private void WhenOffsetChanged(DataTypeBase DataType)
        {
        }

        private void WhenAttachedToDimensionAccessChanged(DataTypeBase TheArray)
        {
            AccessMode Old = _Access;
            _Access = Utilities.CalculateAccessConbinaison(_AttachedToDimension.BelongsTo.Access, this._SetAccess);

            if (_Access != Old)
            {
                RaiseAccessModified();
                HasBeenModified();
            }
        }

        /// <summary>
        /// Event that something has been modified on the owner data type
        /// </summary>
        /// <param name="TheArray"></param>
        private void WhenDataTypeChanged(DataTypeBase TheArray)
        {
            //Update DataType
            _AttachedType = _AttachedToDimension.BelongsTo.AttachedType;

            // if the owner is not a local type anymore
            if (_AttachedType == null)
            {
                ValidateTypeFromDataTypeKind();
            }
            else
            {
                ValidateTypeFromAttachedType();
            }
        }

        /// <summary>
        /// Event fired when the TheArray datatype kind has changed
        /// </summary>
        /// <param name="TheArray"></param>
        private void WhenDimensionTypeKindChanged(DataTypeBase TheArray)
        {
            //Update DataTypeKind
            _DataTypeKind = _AttachedToDimension.BelongsTo.DataTypeKind;

            if (_AttachedType == null)
            {
                ValidateTypeFromDataTypeKind();
            }
            else
            {
                ValidateTypeFromAttachedType();
            }
        }

        /// <summary>
        /// Event that the array has changed its comment.
        /// </summary>
        /// <param name="TheArray"></param>
        /// <remarks>The Array SubSymbol use the Array Comment attribute</remarks>
        private void WhenCommentChanged(IItemCommonProperties TheArray)
        {
            // When a local comment overrides the dimension's comment, changes to the dimension's
            // comment are not visible here, so nothing is raised.
            if (_Comment.Count > 0)
            {
                return;
            }

            RaiseOnCommentModified();
        }

        private void WhenUnitModified(DataTypeBase TheArray)
        {
            if (_Unit != null)
            {
                return;
            }

            RaiseOnUnitModified();
        }

        private void WhenStringLengthModified(DataTypeBase TheArray)
        {
            // This goes through the property setter rather than the field, so that setter's side
            // effects apply.
            this.StringLength = _AttachedToDimension.BelongsTo.StringLength;
        }

        #endregion Event sources

        #region Event redirection

        #endregion Event redirection
    }
}
