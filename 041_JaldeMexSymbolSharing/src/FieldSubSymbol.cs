using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Sub symbol standing for one structure field. Its name, unit, bits, type name, range and
    /// comment follow the field, and are kept in step through the field's events.
    /// </summary>
    public class FieldSubSymbol : SubSymbol
    {
        #region Public Enum's

        #endregion Public Enum's
        #region Private Events and Delegates

        #endregion Private Events and Delegates

        #region Public Members

        /// <summary>
        /// The name of the sub symbol.
        /// </summary>
        public sealed override string Name
        {
            get
            {
                // The name always comes live from the field, which is why it cannot be set.
                return _AttachedToField.Name;
            }
            set
            {
                throw new SymbolsSharingException("" +
                    "SubSymbol Name can't be modified");
            }
        }

        private readonly Field _AttachedToField = null;

        public sealed override MultiLanguageString Comment
        {
            get
            {
                // if the comment of the Field SubSymbol has not been overriden
                // delegation of the comment to the AttachedToField.Comment

                if (_Comment.Count == 0 && _AttachedToField != null)
                {
                    return _AttachedToField.Comment;
                }

                return base.Comment;
            }
        }

        public RangeDefinition RangeDefinition
        {
            get
            {
                // A null or empty local range falls back to the field's range.
                if (_RangeDefinition == null || _RangeDefinition.Count == 0)
                {
                    return _AttachedToField.RangeDefinition;
                }

                return _RangeDefinition;
            }

            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (_CanSetRangeDefinition == false)
                {
                    throw new SymbolsSharingException("The Field SubSymbol doesn't accept RangeDefinition");
                }

                // On replacement the previous range is unsubscribed and disposed, so this object
                // takes ownership of the range it is given.
                if (!object.ReferenceEquals(_RangeDefinition, value))
                {
                    if (_RangeDefinition != null)
                    {
                        _RangeDefinition.OnRangeDefinitionChanged -= new InternalSubElementEventHandler(WhenSymbolRangeDefinitionAsChanged);

                        _RangeDefinition.Dispose();
                    }

                    _RangeDefinition = value;

                    if (_RangeDefinition != null)
                    {
                        _RangeDefinition.OnRangeDefinitionChanged += new InternalSubElementEventHandler(WhenSymbolRangeDefinitionAsChanged);
                    }

                    RaiseOnSymbolRangeDefinitionModified();
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// The unit of the sub symbol.
        /// </summary>
        public sealed override Unit Unit
        {
            get
            {
                return _AttachedToField.Unit;
            }
            set
            {
                throw new SymbolsSharingException("Can't set Unit on a FieldSubSymbol");
            }
        }

        /// <summary>
        /// The field to which the sub symbol is attached to.
        /// </summary>
        public Field AttachedToField
        {
            get
            {
                return _AttachedToField;
            }
        }

        /// <summary>
        /// The BitsManagement of the sub symbol.
        /// </summary>
        public sealed override BitsManagement BitsDefinition
        {
            get
            {
                return _AttachedToField.BitsDefinition;
            }
        }

        public sealed override string UserVisibleTypeName
        {
            get
            {
                return _AttachedToField.UserVisibleTypeName;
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
                if (_AttachedToField != null)
                {
                    return _AttachedToField.FieldOrder;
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
        /// <param name="AttachedToTheField">DataType of the sub symbol.</param>
        internal FieldSubSymbol(SymbolBase Owner, Field AttachedToTheField)
            : base(Owner)
        {
            _AttachedToField = AttachedToTheField;

            // The full name depends only on the field and the owner, so it can be built before the
            // type state is set.
            BuildFullName();

            _DataTypeKind = _AttachedToField.DataTypeKind;
            _AttachedType = _AttachedToField.AttachedType;

            // The ID is issued by the link generator and released in SubSymbol.Dispose.
            _ID = _AttachedToLink.IdGenerator.UsesNextSymbolSubItemID(Owner.ID, this);

            if (_AttachedType == null)
            {
                ValidateTypeFromDataTypeKind();
            }
            else
            {
                ValidateTypeFromAttachedType();
            }

            _StringLength = _AttachedToField.StringLength;
            _Address.CloneFrom(AttachedToTheField.Address);

            _Access = _AttachedToField.Access;

            _AttachedToField.OnNameChanged += new ItemCommonPropertiesEventHandler(WhenAttachedToFieldNameChanged);
            _AttachedToField.OnAccessModeChanged += new FieldEventHandler(WhenOnAccessModeChanged);
            _AttachedToField.OnAddressChanged += new FieldEventHandler(WhenAddressChanged);
            _AttachedToField.OnCommentChanged += new ItemCommonPropertiesEventHandler(WhenAttachedFiledCommentChanged);
            _AttachedToField.OnRangeDefinitionChanged += new FieldEventHandler(WhenRangeDefinitionChanged);
            _AttachedToField.OnUnitChanged += new FieldEventHandler(WhenUnitModified);
            _AttachedToField.OnStringLengthChanged += new FieldEventHandler(WhenStringLengthModified);
            _AttachedToField.OnDataTypeChanged += new FieldEventHandler(WhenDataTypeChanged);
            // Kind changes and type changes share one handler, which refreshes the kind, the
            // attached type and the string length together.
            _AttachedToField.OnDataTypeKindChanged += new FieldEventHandler(WhenDataTypeChanged);
            _AttachedToField.OnUserVisibleTypeNameChanged += new FieldEventHandler(WhenAttachedToFieldUserVisibleTypeNameChanged);
        }

        public override void Dispose()
        {
            _AttachedToField.OnNameChanged -= new ItemCommonPropertiesEventHandler(WhenAttachedToFieldNameChanged);
            _AttachedToField.OnAccessModeChanged -= new FieldEventHandler(WhenOnAccessModeChanged);
            _AttachedToField.OnAddressChanged -= new FieldEventHandler(WhenAddressChanged);
            _AttachedToField.OnCommentChanged -= new ItemCommonPropertiesEventHandler(WhenAttachedFiledCommentChanged);
            _AttachedToField.OnRangeDefinitionChanged -= new FieldEventHandler(WhenRangeDefinitionChanged);
            _AttachedToField.OnUnitChanged -= new FieldEventHandler(WhenUnitModified);
            _AttachedToField.OnStringLengthChanged -= new FieldEventHandler(WhenStringLengthModified);
            _AttachedToField.OnDataTypeChanged -= new FieldEventHandler(WhenDataTypeChanged);
            _AttachedToField.OnDataTypeKindChanged -= new FieldEventHandler(WhenDataTypeChanged);
            _AttachedToField.OnUserVisibleTypeNameChanged -= new FieldEventHandler(WhenAttachedToFieldUserVisibleTypeNameChanged);

            base.Dispose();
        }
        #endregion Constructor

        #region Public Methods

        public override Int32 GetHashCode()
        {
            int SortSafeHash = _AttachedToField.ID.GetHashCode();

            // Parsed as (base + h) ^ h, with h being the hash of the field ID.
            int LocalHash = base.GetHashCode() + SortSafeHash ^ SortSafeHash;

            return LocalHash;
        }

        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }

            // An argument of another type is never equal.
            FieldSubSymbol T = With as FieldSubSymbol;

            if (T == null)
            {
                return false;
            }

            // Identity is the field ID rather than the name, so renaming a field keeps instances
            // equal; the hash uses the ID as well.
            bool R = base.Equals(With) && _AttachedToField.ID == T._AttachedToField.ID;

            return (R);
        }

        #endregion Public Methods


        #region Internal Methods

        internal override SubSymbol Clone(SymbolBase TheOwner)
        {
            // here we don't clone the attached field since we clone an FieldSubSymbol in a link
            // that still have the same datatype
            FieldSubSymbol T = new FieldSubSymbol(TheOwner, this._AttachedToField);

            T._Access = this._Access;
            T._DataTypeKind = this._DataTypeKind;
            T._AttachedType = this._AttachedType;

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

            // This goes through the setter, not the field, so that setter's effects apply.
            T.StringLength = this.StringLength;

            if (_BitsDefinition != null)
            {
                T._BitsDefinition.CloneFrom(this._BitsDefinition);
            }

            return (T);
        }

        /// <summary>
        /// Copies only set access, forced address and comment onto the matching sub symbol in the
        /// destination link, if it still exists.
        /// </summary>
        internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
        {
            Symbol SymbolToModify = DestinationLink.IdGenerator.GetSymbolAssociatedToID(this._Owner.ID);

            if (SymbolToModify.ManageSubElements)
            {
                FieldSubSymbol FieldSubSymbolToModify = SymbolToModify.SubSymbols.GetByID(this._ID) as FieldSubSymbol;
                // The SubSymbol can be already deleted so we check if nor null

                if (FieldSubSymbolToModify != null)
                {
                    // Apply the udpdated AccessLevel
                    FieldSubSymbolToModify._SetAccess = this._SetAccess;

                    // Apply the updated address forced
                    FieldSubSymbolToModify._Address.CloneFrom(this._Address);

                    // Apply the updated Comment
                    FieldSubSymbolToModify._Comment.CloneFrom(_Comment);
                }
            }
        }

        #endregion Internal Methods


        #region Protected Methods

        /// <summary>
        /// Build the FullName of the sub symbol.
        /// </summary>
        protected sealed override void BuildFullName()
        {
            if (_Owner != null)
            {
                _FullName = _Owner.FullName + "." + _AttachedToField.Name;
            }
            else
            {
                _FullName = _AttachedToField.Name;
            }

            if (_SubSymbols != null)
            {
                _SubSymbols.UpdateFullNames();
            }
        }

        protected sealed override AccessMode CalculateLocalAccessCombinaison(AccessMode TheAccess)
        {
            AccessMode R = Utilities.CalculateAccessConbinaison(_AttachedToField.Access, TheAccess);

            return R;
        }

        /// <summary>
        /// Provide a mean to derivrd class to trap the destruction of a
        /// Field if necessary.
        /// </summary>
        /// <param name="TheDataType"></param>
        protected override void WhenDataTypeDeleted(DataTypeBase TheDataType)
        {
        }
        #endregion Protected Methods

        #region Private Methods
        #endregion Private Methods

        #region Events sources

        /// <summary>
        /// Event that the address of the field has been changed.
        ///
        /// Nothing to do because address is resolved during the Link-Fixup of the address
        ///
        /// </summary>
        /// <param name="DataType"></param>
        /// <remarks>DataTypeKind as a DataType</remarks>
        private void WhenAddressChanged(Field DataType)
        {
        }

        private void WhenAttachedToFieldUserVisibleTypeNameChanged(Field TheField)
        {
            RaiseOnUserVisibleTypeNameModified();
        }

        /// <summary>
        /// Event that the field has changed its name.
        ///
        /// In such a situation we need to recalculate the FullName of this FieldSubSymbol
        /// </summary>
        /// <param name="TheItem"></param>
        private void WhenAttachedToFieldNameChanged(IItemCommonProperties TheItem)
        {
            BuildFullName();
            RaiseOnNameModified();
        }

        /// <summary>
        /// Event that the field has changed its access mode.
        /// </summary>
        /// <param name="DataType"></param>
        private void WhenOnAccessModeChanged(Field DataType)
        {
            AccessMode Old = _Access;
            // The field's access is combined with the locally set access; notification happens
            // only on a real change.
            _Access = Utilities.CalculateAccessConbinaison(_AttachedToField.Access, this._SetAccess);

            if (_Access != Old)
            {
                RaiseAccessModified();
                HasBeenModified();
            }
        }

        private void WhenRangeDefinitionChanged(Field TheField)
        {
            // This is raised only while no local range hides the field's range.
            if (_RangeDefinition != null && _RangeDefinition.Count > 0)
            {
                return;
            }

            RaiseOnSymbolRangeDefinitionModified();
        }

        private void WhenAttachedFiledCommentChanged(IItemCommonProperties TheItem)
        {
            // A local comment hides the field's comment, so a change to it is not visible here.
            if (_Comment.Count > 0)
            {
                return;
            }

            RaiseOnCommentModified();
        }

        private void WhenUnitModified(Field TheField)
        {
            RaiseOnUnitModified();
        }

        private void WhenStringLengthModified(Field TheField)
        {
            StringLength = _AttachedToField.StringLength;
        }

        /// <summary>
        /// Event fired when the TheField datatype has changed
        /// </summary>
        /// <param name="TheField"></param>
        private void WhenDataTypeChanged(Field TheField)
        {
            // Update the localy cached attributes DataTypeKind, AttachedType, StringLength

            //Update DataTypeKind
            _DataTypeKind = _AttachedToField.DataTypeKind;

            //Update DataType
            _AttachedType = _AttachedToField.AttachedType;

            _StringLength = _AttachedToField.StringLength;

            // if the field is now an implicit typed field
            if (_AttachedType == null)
            {
                ValidateTypeFromDataTypeKind();
            }
            else
            {
                ValidateTypeFromAttachedType();
            }

            // if the field is now an Explicit typed field
            if (_AttachedToField.AttachedType == null)
            {
                RaiseOnDataTypeKindModified();
            }
            else
            {
                RaiseOnSymbolDataTypeModified();
            }

            HasBeenModified();
        }

        #endregion Event sources

        #region Event redirection

        #endregion Event redirection
    }
}
