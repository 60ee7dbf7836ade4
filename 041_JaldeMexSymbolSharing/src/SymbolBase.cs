using System;
using System.Linq;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Base class of all symbols definitions
    /// </summary>
    abstract public class SymbolBase : SymbolsListItem
    {
        /// <summary>
        /// Type Kind of the symbol
        /// </summary>
        [CLSCompliant(false)]
        protected DataTypeKind _DataTypeKind = DataTypeKind.NotDefined;
        /// <summary>
        /// User Visible Attached Type name only if DataTypeKind doesn't reference an already known Type
        /// </summary>
        [CLSCompliant(false)]
        protected string _UserVisibleTypeName = string.Empty;
        /// <summary>
        /// Sub symbols of this symbol
        /// </summary>
        [CLSCompliant(false)]
        protected SubSymbolList _SubSymbols;

        /// <summary>
        /// The ICS Data Type informations  
        /// </summary>
        [CLSCompliant(false)]
        protected DataTypeBase _AttachedType;
        /// <summary>
        /// Access mode in which the symbol can be used  
        /// </summary>
        [CLSCompliant(false)]
        protected AccessMode _Access;
        /// <summary>
        /// Value set to the Access
        /// </summary>
        [CLSCompliant(false)]
        protected AccessMode _SetAccess = AccessMode.NotSet;
        /// <summary>
        /// Indicates if the range definition can be set
        /// </summary>
        [CLSCompliant(false)]
        protected bool _CanSetRangeDefinition = true;
        /// <summary>
        /// Range variable 
        /// </summary>
        [CLSCompliant(false)]
        protected RangeDefinition _RangeDefinition;
        /// <summary> read only symbol address informations  
        /// </summary>
        [CLSCompliant(false)]
        protected readonly SymbolAddress _Address;
        /// <summary>
        /// Unit of the Symbol
        /// </summary>
        [CLSCompliant(false)]
        protected Unit _Unit;
        /// <summary>
        /// Boooleanss definition of the symbol
        /// </summary>
        [CLSCompliant(false)]
        protected BitsManagement _BitsDefinition;

        /// <summary>
        /// Length of the string for string type
        /// </summary>
        [CLSCompliant(false)]
        protected int _StringLength;

        /// <summary>
        /// Flag to avoid internal recursive calls to RaiseOnManageSubElementsModified between LibSymbols.ManageSubElements setter and WhenDataTypeIsModified(from LibSymbols.Type)
        /// </summary>
        private bool _Filer_ManageSubElementsEvent;

        /// <summary>
        /// Flag set to true only when DataTypeKind setter is called when a DataType replace event has been raised
        /// This flag avoid us to clear previously the AttachedType to handle a Type replacement
        /// </summary>
        private bool _Filter_DataTypeReplacement = false;
        /// <summary>
        /// Flag to inhibit Notification of SubSymbols through SubSymbolList events handlers
        /// </summary>
        private bool _SubSymbolListIsSupressed = false;
        /// <summary>
        /// Flag to delay the CanSetRange = true -> OnSymbolRangeDefinitionChanged() Notification
        /// </summary>
        private bool _DelayedRangeDefinitionNotification = false;
        /// <summary>
        /// Indicates if the Symbols value can be updated by the target
        /// </summary>
        protected internal ValueModificationRate _ValueModificationRate;

        /// <summary>
        /// Event raised when Access mode is modified. The symbol is given as argument of the event.
        /// </summary>
        public event SymbolsListItemEventHandler OnAccessModeChanged;
        /// <summary>
        /// Event raised when the symbol address is modified. The symbol is given as argument of the event.
        /// </summary>
        public event SymbolsListItemEventHandler OnAddressChanged;
        /// <summary>
        /// Event raised when the Type of the symbol has changed. The symbol is given as argument of the event.
        /// </summary>
        public event SymbolsListItemEventHandler OnDataTypeKindChanged;
        /// <summary>
        /// Event raised when the attached type has changed. The symbol is given as argument of the event.
        /// </summary>
        public event SymbolsListItemEventHandler OnSymbolDataTypeChanged;
        /// <summary>
        /// Event raised when the range definition has changed. The symbol is given as argument of the event.
        /// </summary>
        public event SymbolsListItemEventHandler OnSymbolRangeDefinitionChanged;
        /// <summary>
        /// Event raised when the unit type of the symbol variable is modified. The symbol is given as argument of the event.
        /// </summary>
        public event SymbolsListItemEventHandler OnUnitChanged;
        /// <summary>
        /// Event raised when the user visible type name for expert purposes
        /// </summary>
        public event SymbolsListItemEventHandler OnUserVisibleTypeNameChanged;
        /// <summary>
        /// Event raised when a sub symbol is changed. The symbol is given as argument of the event.
        /// </summary>
        public event SymbolsListItemEventHandler OnSubSymbolChanged;
        /// <summary>
        /// Event raised when the symbol is being removed
        /// </summary>
        public event SymbolsListItemEventHandler OnSymbolRemoving;

        /// <summary>
        /// Event raised when the boolean definition has changed
        /// </summary>
        public event SymbolsListItemEventHandler OnBitsDefinitionChanged;

        /// <summary>
        /// Event raised when the String length has changed
        /// </summary>
        public event SymbolsListItemEventHandler OnStringLengthChanged;

        /// <summary>
        /// Event raised when the ValueModificationRate has changed
        /// </summary>
        public event SymbolsListItemEventHandler OnValueModificationRateChanged;

        /// <summary>
        /// Event raised when the ManageSubElements property is changed
        /// </summary>
        public event SymbolsListItemEventHandler OnManageSubElementsChanged;

        #region Constructors and Related
        /// <summary>
        /// The address is built in each constructor and lives as long as the symbol; Dispose
        /// removes its handlers.
        /// </summary>
        protected SymbolBase(ISymbolsLink AttachedToLink) : base(AttachedToLink)// Create Symbol with no data attached
        {
            _DataTypeKind = DataTypeKind.NotDefined;
            _Address = new SymbolAddress();
            _Address.OnElementChanged += WhenAddressAsChanged;
            _Address.OnIndirectModeChanged += WhenAddressIndirectModeChanged;
        }
        protected SymbolBase(ISymbolsLink AttachedToLink, string WithID, string WithName, IDCacheType WithCacheType)
            : base(AttachedToLink, WithID, WithName, WithCacheType, false)// Create Symbol with no data attached
        {
            _DataTypeKind = DataTypeKind.NotDefined;
            _Address = new SymbolAddress();
            _Address.OnElementChanged += WhenAddressAsChanged;
            _Address.OnIndirectModeChanged += WhenAddressIndirectModeChanged;
        }

        protected SymbolBase(ISymbolsLink AttachedToLink, DataTypeKind WithTypeKind) : base(AttachedToLink)
        {
            // Only a defined simple kind is accepted; complex kinds need an attached type.
            if (WithTypeKind == DataTypeKind.NotDefined)
                throw new SymbolsSharingException("DataType is Invalid");
            if (WithTypeKind > DataTypeKind.ComplexDataType)
                throw new SymbolsSharingException("DataType can't be a complex one");
            _DataTypeKind = WithTypeKind;
            ValidateTypeFromDataTypeKind();
            _Address = new SymbolAddress();
            _Address.OnElementChanged += WhenAddressAsChanged;
            _Address.OnIndirectModeChanged += WhenAddressIndirectModeChanged;
        }
        #endregion

        /// <summary>
        /// Type Kind of the symbol
        /// </summary>
        public virtual DataTypeKind DataTypeKind
        {
            get { return _DataTypeKind; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                if (value == DataTypeKind.NotDefined)
                    throw new SymbolsSharingException("Invalid Data Type");
                if (value > DataTypeKind.ComplexDataType)
                    throw new SymbolsSharingException("Can't set DataTypeKind for ComplexDataTypeKind");
                if (_DataTypeKind != value)
                {
                    // A kind set directly is never a type replacement, so the data type change
                    // raised while detaching the old type must not be filtered.
                    _Filter_DataTypeReplacement = false;
                    _DataTypeKind = value;
                    ValidateTypeFromDataTypeKind();
                    RaiseOnDataTypeKindModified();
                    // The range definition created by ValidateTypeFromDataTypeKind is announced
                    // only after the kind change, so listeners see the new kind before they read
                    // the new range.
                    if (_DelayedRangeDefinitionNotification)
                    {
                        RaiseOnSymbolRangeDefinitionModified();
                        _DelayedRangeDefinitionNotification = false;
                    }
                    HasBeenModified();
                }
            }
        }     
        /// <summary>
        /// The ICS Data Type informations  
        /// </summary>
        public virtual DataTypeBase AttachedType
        {
            get { return _AttachedType; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                if (_AttachedType != value)
                {
                    if (_AttachedType != null)
                    {
                        // True when one type replaces another, so the sub symbol list is kept and
                        // rebound in ValidateTypeFromAttachedType, and
                        // RaiseOnManageSubElementsModified stays silent while the list is swapped.
                        _Filer_ManageSubElementsEvent = value != null;
                        DetachFromDataType();
                        // Only when the type is cleared to null are the sub symbols disposed here;
                        // a replacement keeps them.
                        if (!_Filer_ManageSubElementsEvent)
                            DetachAndDisposeSubSymbols();
                    }
                    _AttachedType = value;
                    ValidateTypeFromAttachedType();
                    RaiseOnSymbolDataTypeModified();
                    if (_DelayedRangeDefinitionNotification)
                    {
                        RaiseOnSymbolRangeDefinitionModified();
                        _DelayedRangeDefinitionNotification = false;
                    }
                    // Both filters are reset after every assignment so that a replacement flag
                    // from DataTypeReplaced lasts for one attached type change only.
                    _Filer_ManageSubElementsEvent = false;
                    _Filter_DataTypeReplacement = false;

                    HasBeenModified();
                }
                else
                {
                    // Assigning null when no type is attached still clears a complex DataTypeKind,
                    // which the DataTypeKind setter then rejects as NotDefined.
                    if (value == null && _DataTypeKind > DataTypeKind.ComplexDataType)
                        DataTypeKind = DataTypeKind.NotDefined;
                }
            }
        }

        /// <summary>
        /// User Visible Attached Type name only if DataTypeKind doesn't reference an already known Type
        /// </summary>
        public virtual string UserVisibleTypeName
        {
            // Simple kinds show the local name or the enum name. Complex kinds show the type name,
            // unless the type is generated and a local name exists.
            get
            {
                if (_DataTypeKind <= DataTypeKind.ComplexDataType)
                {
                    if (!string.IsNullOrEmpty(_UserVisibleTypeName))
                        return _UserVisibleTypeName;
                    return _DataTypeKind.PrimaryName();
                }
                if (_DataTypeKind == DataTypeKind.NotDefined)
                {
                    if (!string.IsNullOrEmpty(_UserVisibleTypeName))
                        return _UserVisibleTypeName;
                    return string.Empty;
                }
                if (_AttachedType != null)
                {
                    if (_AttachedType.Origin == OriginType.Generated)
                    {
                        if (!string.IsNullOrEmpty(_UserVisibleTypeName))
                            return _UserVisibleTypeName;
                    }
                    return _AttachedType.Name;
                }
                return string.Empty;
            }
            set
            {
                // The name cannot be set through this base class, so in CloneFrom and
                // CopyPropertiesFrom any assignment to it throws unless a derived class overrides
                // the setter.
                throw new System.NotSupportedException("SymbolBase.UserVisibleTypeName Set not accessible");
            }
        }


        /// <summary>
        /// Access mode in which the symbol can be used  
        /// </summary>
        public virtual AccessMode Access
        {
            get { return _Access; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                // Combine DataType Access and Local Access
                AccessMode Access_l = _Access;
                // The comparison is made against the last requested value, so a new request is
                // stored even when the combined mode stays the same.
                if (_SetAccess != value)
                {
                    _SetAccess = value;
                    if (_AttachedType != null)
                    {
                        _Access = Utility.Utilities.CalculateAccessConbinaison(_AttachedType.Access, _SetAccess);
                    }
                    else
                    {
                        // With no attached type, NotSet is stored as Unknown, for example after a
                        // copy that left no local access.
                        if (_SetAccess == AccessMode.NotSet)
                            _Access = AccessMode.Unknown;
                        else
                            _Access = _SetAccess;
                    }
                    _Access = CalculateLocalAccessCombinaison(_Access);
                    // Now notify of the modification of the symbol's DataType if needed
                    if (Access_l != _Access)
                    {
                        if (OnAccessModeChanged != null) OnAccessModeChanged(this);
                        HasBeenModified();
                    }
                }
            }
        }

        /// <summary>
        /// Range variable yype is managed inside RangeDefinition class build at construction of the symbol
        /// RangeDefinition define built as a child of the symbol
        /// </summary>
        public virtual RangeDefinition RangeDefinition
        {
            get { return _RangeDefinition; }
        }

        /// <summary>
        /// Unit of the symbol, or of its attached type when not set locally
        /// </summary>
        public virtual Unit Unit
        {
            get
            {
                // With no local unit, the attached type's unit is returned.
                if (_Unit == null && _AttachedType != null)
                    return _AttachedType.Unit;
                return _Unit;

            }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                // Only simple kinds can hold a local unit.
                if (_DataTypeKind > DataTypeKind.ComplexDataType)
                    throw new SymbolsSharingException("The DataTypeKind of the SymbolBase do not allow Unit management");
                if (_Unit != value)
                {
                    if (_Unit != null)
                        _Unit.OnUnitChanged -= WhenUnitAsChanged;
                    _Unit = value;
                    if (_Unit != null)
                        _Unit.OnUnitChanged += WhenUnitAsChanged;
                    if (OnUnitChanged != null) OnUnitChanged(this);
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Symbol Address defintion    
        /// </summary>
        public virtual SymbolAddress Address
        {
            get { return _Address; }
        }

        /// <summary>
        /// Sub symbols of this Symbol, if IcsType is a Structure or Functionblock
        /// </summary> 
        public SubSymbolList SubSymbols
        {
            get { return _SubSymbols; }
        }

        /// <summary>
        /// If current symbol reference a type that manage bits, this property reference the managed bits
        /// </summary>
        public virtual BitsManagement BitsDefinition
        {
            get
            {
                // When a type is attached, bits come only from named basic, enumeration or array
                // types, and the local definition is ignored.
                if (_AttachedType != null)
                {
                    if (_AttachedType.Kind == ComplexDataTypeKind.NamedBasicType)
                        return (_AttachedType as NamedBasicDataType).BitsDefinition;
                    if (_AttachedType.Kind == ComplexDataTypeKind.Enumeration)
                        return (_AttachedType as EnumerationDataType).BitsDefinition;
                    if (_AttachedType.Kind == ComplexDataTypeKind.Array)
                        return (_AttachedType as ArrayDataType).BitsDefinition;
                    return null;
                }
                else
                    return _BitsDefinition;
            }
        }

        public virtual int StringLength
        {
            get { return _StringLength; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                // A non zero length is refused for non string kinds; setting zero is always
                // allowed.
                if (_DataTypeKind != DataTypeKind.String && _DataTypeKind != DataTypeKind.UnicodeString && value != 0)
                    throw new SymbolsSharingException("The DataTypeKind is not String or UnicodeString");
                if (_StringLength != value)
                {
                    _StringLength = value;
                    RaiseOnStringLengthModified();
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Birelative Reference to the top type in the corpus of types.
        /// </summary>
        /// <returns></returns>
        abstract internal Symbol TopSymbol { get; }

        public ValueModificationRate ValueModificationRate
        {
            get { return _ValueModificationRate; }
        }

        public override bool ManageSubElements
        {
            get { return _SubSymbols != null && !_SubSymbolListIsSupressed; }
        }

        public bool AsLocalAccess { get { return _SetAccess != AccessMode.NotSet; } }

        public bool AsLocalUnit { get { return _Unit != null; } }

        public bool AsLocalUserVisibleTypeName { get { return !string.IsNullOrEmpty(_UserVisibleTypeName); } }


        public override void Dispose()
        {
            // Listeners are told before anything is detached, so they can still read the full
            // symbol state.
            if (OnSymbolRemoving != null) OnSymbolRemoving(this);
            DetachFromValueModificationRate();
            if (_Address != null)
            {
                _Address.OnElementChanged -= WhenAddressAsChanged;
                _Address.OnIndirectModeChanged -= WhenAddressIndirectModeChanged;
                _Address.Dispose();
            }
            // No range notification is raised while disposing.
            RemovesRangeDefinition(Notify: false);
            if (_AttachedType != null)
                DetachFromDataType();
            if (_Unit != null)
            {
                _Unit.OnUnitChanged -= WhenUnitAsChanged;
                _Unit = null;
            }
            DetachAndDisposeSubSymbols();
            _AttachedType = null;
            if (_BitsDefinition != null)
            {
                _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                _BitsDefinition = null;
            }
            base.Dispose();
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            // The access is shifted into the high byte so it does not overlap the low bits where
            // StringLength is added.
            hash ^= (int)Access << 24;
            if (_RangeDefinition != null)
                hash ^= _RangeDefinition.GetHashCode();
            if (Unit != null)
                hash ^= Unit.GetHashCode();
            if (BitsDefinition != null)
                hash ^= BitsDefinition.GetHashCode();
            hash += StringLength;
            hash ^= _Address.GetHashCode();
            hash ^= _ValueModificationRate.GetHashCode();
            // The sub symbol hashes are summed, so their order does not change the result.
            if (_SubSymbols != null)foreach (SubSymbol item in _SubSymbols) hash += item.GetHashCode();
            return hash;
        }

        public override bool Equals(object With)
        {
            if (With == null) return false;
            SymbolBase sa = With as SymbolBase;
            if (sa == null) return false;
            bool equal = base.Equals(With)
                 && this._DataTypeKind == sa._DataTypeKind
                && this._UserVisibleTypeName == sa._UserVisibleTypeName
                && this._Access == sa._Access;
            // Security : when comparing  FBTypes, GVLs contain data types that are checked twice
            if (equal)
                if (_AttachedType != null || sa._AttachedType != null)
                {
                    if (_AttachedType != null && sa._AttachedType != null)
                        equal = equal && _AttachedType.ID == sa._AttachedType.ID;
                    else
                        return false;
                }
            // These parts are compared only when this symbol has them, so a null part here matches
            // anything on the other side.
            if (equal)
                if (_BitsDefinition != null) equal = equal && _BitsDefinition.Equals(sa._BitsDefinition);
            if (equal)
                if (_Unit != null) equal = equal && _Unit.Equals(sa._Unit);
            if (equal)
                if (_Address != null) equal = equal && _Address.Equals(sa._Address);
            if (equal)
                if (_RangeDefinition != null) equal = equal && _RangeDefinition.Equals(sa._RangeDefinition);

            return equal;
        }
        internal override void ResetModifiedFlag()
        {
            if (_SubSymbols != null)
                foreach (SubSymbol item in _SubSymbols)
                    item.ResetModifiedFlag();
            base.ResetModifiedFlag();
        }

        internal override void CloneFrom(SymbolsListItem FromItem)
        {
            base.CloneFrom(FromItem);
            SymbolBase fromSymbol = FromItem as SymbolBase;
            if (fromSymbol != null)
            {
                // Simple kinds are copied by kind. A complex type is looked up by ID in this link
                // and cloned into the link when it is missing.
                if (fromSymbol.DataTypeKind <= DataTypeKind.ComplexDataType)
                    DataTypeKind = fromSymbol.DataTypeKind;
                else
                {
                    DataTypeBase newAttachedType = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID(fromSymbol.AttachedType.ID);
                    if (newAttachedType == null)
                    {
                        fromSymbol.AttachedType.SimpleCloneTo(_AttachedToLink as InternalSymbolsLink);
                        newAttachedType = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID(fromSymbol.AttachedType.ID);
                    }
                    AttachedType = newAttachedType;
                }
                if (fromSymbol.AsLocalUserVisibleTypeName)
                    UserVisibleTypeName = fromSymbol.UserVisibleTypeName;
                else
                    if (AsLocalUserVisibleTypeName) UserVisibleTypeName = string.Empty;
                // These are written to the fields, so no change events are raised for string
                // length or access; bits, range and unit are cloned only when this symbol already
                // has them.
                _StringLength = fromSymbol._StringLength;
                if (_BitsDefinition != null)
                    _BitsDefinition.CloneFrom(fromSymbol._BitsDefinition);
                _SetAccess = fromSymbol._SetAccess;
                if (_RangeDefinition != null)
                    _RangeDefinition.CloneFrom(fromSymbol.RangeDefinition);
                if (_Unit != null)
                    _Unit.CloneFrom(fromSymbol.Unit);
                _Address.CloneFrom(fromSymbol._Address);

            }
        }

        /// <summary>
        /// Copies the Symbol properties value into the current symbol.
        /// </summary>
        /// <param name="SourceSymbol"></param>
        /// <param name="UsingDataTypeCopyResolver"></param>
        internal virtual void CopyPropertiesFrom(Symbol SourceSymbol, Utility.DataTypeCopyResolver UsingDataTypeCopyResolver, JaldeMex.SymbolSharing.Utility.AddressCopyResolver UsingAddressCopyResolver)
        {
            base.CopyPropertiesFrom(SourceSymbol);
            if (SourceSymbol != null)
            {
                if (SourceSymbol.DataTypeKind <= DataTypeKind.ComplexDataType)
                    DataTypeKind = SourceSymbol.DataTypeKind;
                else
                {
                    DataTypeBase attachedType;
                    // A resolver, when given, maps the source type ID to a type in the target;
                    // otherwise the ID is looked up in this link.
                    if (UsingDataTypeCopyResolver != null)
                        UsingDataTypeCopyResolver(SourceSymbol.AttachedType.ID, out attachedType);
                    else
                        attachedType = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID(SourceSymbol.AttachedType.ID);
                    if (attachedType == null)
                    {
                        SourceSymbol.AttachedType.InternalSimpleCloneTo(_AttachedToLink as InternalSymbolsLink);
                        attachedType = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID(SourceSymbol.AttachedType.ID);
                    }
                    AttachedType = attachedType;
                }
                if (SourceSymbol.AsLocalUserVisibleTypeName)
                    UserVisibleTypeName = SourceSymbol.UserVisibleTypeName;
                else
                    if (AsLocalUserVisibleTypeName) UserVisibleTypeName = string.Empty;
                _StringLength = SourceSymbol._StringLength;
                // Bits are created or dropped so that they match the source, and listeners are
                // notified in both cases.
                if (SourceSymbol._BitsDefinition != null)
                {
                    if (_BitsDefinition == null)
                    {
                        _BitsDefinition = new BitsManagement(_AttachedToLink);
                        _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
                    }
                    _BitsDefinition.CloneFrom(SourceSymbol._BitsDefinition);
                    if (OnBitsDefinitionChanged != null)
                        OnBitsDefinitionChanged(this);
                }
                else
                    if (_BitsDefinition != null)
                {
                    _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                    _BitsDefinition = null;
                    if (OnBitsDefinitionChanged != null)
                        OnBitsDefinitionChanged(this);
                }
                if (SourceSymbol._SetAccess != AccessMode.NotSet)
                    _SetAccess = SourceSymbol._SetAccess;
                else
                    _SetAccess = AccessMode.NotSet;
                // A new range and a new unit are built from the source; the current ones are
                // detached first, and the replacement itself is not notified.
                if (SourceSymbol._RangeDefinition != null)
                {
                    if (_RangeDefinition != null)
                    {
                        _RangeDefinition.OnRangeDefinitionChanged -= WhenSymbolRangeDefinitionAsChanged;
                        _RangeDefinition.Dispose();
                    }
                    _RangeDefinition = new RangeDefinition(this, SourceSymbol.RangeDefinition.RangeValueDataType);
                    _RangeDefinition.CloneFrom(SourceSymbol.RangeDefinition);
                    _RangeDefinition.OnRangeDefinitionChanged += WhenSymbolRangeDefinitionAsChanged;
                }
                if (SourceSymbol._Unit != null)
                {
                    if (_Unit != null)
                        _Unit.OnUnitChanged -= WhenUnitAsChanged;
                    _Unit = new Unit();
                    _Unit.CloneFrom(SourceSymbol.Unit);
                    _Unit.OnUnitChanged += WhenUnitAsChanged;
                }
                // An address resolver, when given, copies the address; otherwise the source
                // address is cloned.
                if (UsingAddressCopyResolver != null)
                    UsingAddressCopyResolver(this, SourceSymbol._Address, this._Address);
                else
                    _Address.CloneFrom(SourceSymbol._Address);
            }
        }

        protected override void ValidateIDChange(string WithCandidateID)
        {
            // An ID is refused when another item already uses it in this cache type.
            if (_AttachedToLink.IdGenerator.ItemIDExist(WithCandidateID, this._IDCacheType))
                throw new ItemIDException("The ID '" + WithCandidateID + "' of the " + this.GetType() + " is already in use");
        }

        /// <summary>
        /// AttachToIcsType
        /// </summary>
        protected virtual void AttachToDataType()
        {
            _AttachedType.OnDataTypeReplaced += this.DataTypeReplaced;
            _AttachedType.OnAccessModeChanged += this.WhenAccessModeChanged;
            _AttachedType.OnUnitChanged += this.WhenUnitChanged;
            _AttachedType.OnDataTypeDeleted += this.WhenDataTypeDeleted;
        }
        /// <summary>
        /// DetachFromIcsType
        /// </summary>
        protected virtual void DetachFromDataType()
        {
            _AttachedType.OnDataTypeReplaced -= this.DataTypeReplaced;
            _AttachedType.OnAccessModeChanged -= this.WhenAccessModeChanged;
            _AttachedType.OnUnitChanged -= this.WhenUnitChanged;
            _AttachedType.OnDataTypeDeleted -= this.WhenDataTypeDeleted;
        }
        /// <summary>
        /// The local access combaison will be used to take into account the symbol kind and some of its own access configuration
        /// - multiplexeur symbol will be read_only as Input and Output
        /// - the multiplexed will can't be modified since it's value is given by the multiplexeur
        /// - for function block, the access mode is used as a mask for the instance  IcsType when updating the EffectiveAccessMode
        /// </summary>
        /// <param name="TheAccess"></param>
        /// <returns></returns>
        protected virtual AccessMode CalculateLocalAccessCombinaison(AccessMode TheAccess)
        {
            return TheAccess;
        }
        protected void RaiseAccessModified()
        {
            if (OnAccessModeChanged != null) OnAccessModeChanged(this);
        }
        protected void RaiseOnUserVisibleTypeNameModified()
        {
            if (OnUserVisibleTypeNameChanged != null)
                OnUserVisibleTypeNameChanged(this);
        }
        protected void RaiseOnAddressModified()
        {
            if (OnAddressChanged != null)
                OnAddressChanged(this);
        }
        protected void RaiseOnDataTypeKindModified()
        {
            if (OnDataTypeKindChanged != null)
                OnDataTypeKindChanged(this);
        }

        protected void RaiseOnSymbolDataTypeModified()
        {
            // A change caused by a type replacement during an update is not announced.
            if (_Filter_DataTypeReplacement)
                return;
            if (OnSymbolDataTypeChanged != null) OnSymbolDataTypeChanged(this);
        }
        protected void RaiseOnSymbolRangeDefinitionModified()
        {
            if (OnSymbolRangeDefinitionChanged != null)
                OnSymbolRangeDefinitionChanged(this);
            HasBeenModified();
        }
        protected void RaiseOnUnitModified()
        {
            if (OnUnitChanged != null) OnUnitChanged(this);
            HasBeenModified();
        }

        protected void RaiseOnSubSymbolModified()
        {
            if (OnSubSymbolChanged != null) OnSubSymbolChanged(this);
        }

        protected void RaiseOnManageSubElementsModified()
        {
            //To notify only if there is a real change, this code should be executed when replacing an array of structure by an array of FB
            if (!_Filer_ManageSubElementsEvent)
            {
                if (OnManageSubElementsChanged != null)
                    OnManageSubElementsChanged(this);
                HasBeenModified();
            }
        }
        protected void RaiseOnStringLengthModified()
        {
            if (OnStringLengthChanged != null) OnStringLengthChanged(this);
        }
        protected virtual void WhenSymbolRangeDefinitionAsChanged()
        {
            RaiseOnSymbolRangeDefinitionModified();
        }
        protected virtual void WhenUnitAsChanged()
        {
            RaiseOnUnitModified();
        }
        protected virtual void WhenAddressAsChanged()
        {
            // An address change made through the address object is refused on a read only link,
            // after the address has already changed.
            if (_AttachedToLink.ReadOnly)
                throw new LinkAccessException("Address can't be modified; ISymbolsLink " + _AttachedToLink.ID + " is ReadOnly");
            RaiseOnAddressModified();
            HasBeenModified();
        }
        /// <summary>
        /// Address nodded has been changed its indirection. Indirection change behaviour as follow :
        /// - change occure on top icsType via a symbol, each subSymbol of that symbol is handled by the same method 
        /// </summary>
        protected void WhenAddressIndirectModeChanged(SymbolAddress TheAddress)
        {
            // An IECPointer parent is treated like a direct one, so its sub symbols never get the
            // ParentHasIndirection marking.
            bool parentHasIndirection = (_Address.Indirect != IndirectAccessMode.Direct) && (_Address.Indirect != IndirectAccessMode.IECPointer);
            if (_SubSymbols != null)
                foreach (SymbolBase item in _SubSymbols)
                    item.PropagateParentIndirectionChanged(parentHasIndirection);
        }

        private void PropagateParentIndirectionChanged(bool TheParentSymbolHasIndirection)
        {
            if (TheParentSymbolHasIndirection)
            {
                // Only Direct and IndirectAddress are promoted here; IECPointer and values at or
                // above ParentHasIndirection are left as they are, so a repeated propagation does
                // not stack the parent flag twice.
                if (_Address.Indirect < IndirectAccessMode.ParentHasIndirection
                    && _Address.Indirect != IndirectAccessMode.IECPointer
                    )
                    if (_Address.Indirect == IndirectAccessMode.Direct)
                        _Address.Indirect = IndirectAccessMode.ParentHasIndirection;
                    else if (_Address.Indirect == IndirectAccessMode.IndirectAddress)
                        _Address.Indirect = IndirectAccessMode.ParentHasIndirectionAndLocalIsIndirectAddress;
            }
            else
                if (_Address.Indirect >= IndirectAccessMode.ParentHasIndirection)
            {
                switch (_Address.Indirect)
                {
                    case IndirectAccessMode.ParentHasIndirection:
                        _Address.Indirect = IndirectAccessMode.Direct;
                        break;
                    case IndirectAccessMode.ParentHasIndirectionAndLocalIsIndirectAddress:
                        _Address.Indirect = IndirectAccessMode.IndirectAddress;
                        break;
                }
            }
        }

        protected void WhenBitsDefinitionAsChanged()
        {
            if (OnBitsDefinitionChanged != null)
                OnBitsDefinitionChanged(this);
            HasBeenModified();
        }

        protected void WhenValueModificationRateChanged()
        {
            // Like the address, the rate change is refused on a read only link after the change
            // has been made.
            if (_AttachedToLink.ReadOnly)
                throw new LinkAccessException(_AttachedToLink);
            if (OnValueModificationRateChanged != null)
                OnValueModificationRateChanged(this);
            HasBeenModified();
        }

        protected virtual void ValidateTypeFromDataTypeKind()
        {
            bool RaiseForUserDataTypeName = false;
            // Set during the whole check, and reset on the single exit below.
            AvoidMultipleNotification = true;
            if (_DataTypeKind <= DataTypeKind.ComplexDataType)
            {//Set Type to null
                if (_AttachedType != null)
                {
                    DetachFromDataType();
                    DetachAndDisposeSubSymbols();//Security could be performed by an Invalidate list since subNodes aren't mentionned by DataTypeKind
                    _AttachedType = null;
                    RaiseOnSymbolDataTypeModified();
                    RaiseForUserDataTypeName = (_DataTypeKind == DataTypeKind.NotDefined);
                    if (OnUserVisibleTypeNameChanged != null)
                        OnUserVisibleTypeNameChanged(this);

                }
                // Non string simple kinds keep a zero string length; listeners are notified before
                // the field is reset, so they still read the old length.
                if (_DataTypeKind != DataTypeKind.String && _DataTypeKind != DataTypeKind.UnicodeString
                    && _StringLength != 0)
                {
                    RaiseOnStringLengthModified();
                    _StringLength = 0;
                }
            }
            // A bit field or bit string always gets a fresh, empty bits definition, even when the
            // kind was already a bit kind; every other kind drops it.
            if (_DataTypeKind == DataTypeKind.BitField || _DataTypeKind == DataTypeKind.BitString)
            {
                if (_BitsDefinition != null)
                {
                    _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                    _BitsDefinition = null;
                }
                _BitsDefinition = new BitsManagement(_AttachedToLink);
                _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
                if (OnBitsDefinitionChanged != null)
                    OnBitsDefinitionChanged(this);
            }
            else if (_BitsDefinition != null)
            {
                _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                _BitsDefinition = null;
                if (OnBitsDefinitionChanged != null)
                    OnBitsDefinitionChanged(this);
            }
            // Date and time kinds carry no unit, so a local unit is cleared through the property,
            // which raises OnUnitChanged.
            if (_DataTypeKind == DataTypeKind.IECDate
                || _DataTypeKind == DataTypeKind.IECDateAndTime
                || _DataTypeKind == DataTypeKind.IECTime
                || _DataTypeKind == DataTypeKind.IECTimeOfDay)
            {
                if (_Unit != null)
                    Unit = null;
            }
            // The user visible name falls back to the kind name, so listeners are told when a
            // local name exists or when the attached type has just been dropped.
            if(!string.IsNullOrEmpty(_UserVisibleTypeName)|| RaiseForUserDataTypeName)
            {
                if (OnUserVisibleTypeNameChanged != null)
                    OnUserVisibleTypeNameChanged(this); // Notify UI that an externnal modification occure in the object
            }
            ManageRangeDefinitionAccordingToDataType();
            AvoidMultipleNotification = false;
        }

        protected virtual void ValidateTypeFromAttachedType()
        {
            // Reset on each exit, including the early return for a null type.
            AvoidMultipleNotification = true;
            if (_AttachedType == null)
            {
                // The kind is set on the field, since the property rejects NotDefined.
                if (_DataTypeKind != DataTypeKind.NotDefined)
                {
                    _DataTypeKind = DataTypeKind.NotDefined;
                    ValidateTypeFromDataTypeKind();
                    RaiseOnDataTypeKindModified();
                }
                if (_BitsDefinition != null)
                {
                    _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                    _BitsDefinition = null;
                    if (OnBitsDefinitionChanged != null)
                        OnBitsDefinitionChanged(this);
                }
                if (_StringLength != 0)
                {
                    _StringLength = 0;
                    RaiseOnStringLengthModified();
                }
                AvoidMultipleNotification = false;
                if (OnUserVisibleTypeNameChanged != null)
                    OnUserVisibleTypeNameChanged(this);
                return;
            }

            // Types with sub elements reuse the existing list and rebind it to the new type; other
            // types dispose it.
            if (_AttachedType.ManageSubElements)
            {
                if (_SubSymbols != null)
                    _SubSymbols.AttachedType = _AttachedType;
                else
                    CreatesAndAttachToSubSymbolList();
            }
            else
                DetachAndDisposeSubSymbols();
            // With an attached type the bits come from that type through BitsDefinition, so a
            // local definition for a bit kind is dropped.
            if (_DataTypeKind == DataTypeKind.BitField || _DataTypeKind == DataTypeKind.BitString)
            {
                if (_BitsDefinition != null)
                {
                    _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                    _BitsDefinition = null;
                    if (OnBitsDefinitionChanged != null)
                        OnBitsDefinitionChanged(this);
                }
            }
            
            if (_DataTypeKind == DataTypeKind.String || _DataTypeKind == DataTypeKind.UnicodeString)
            {
                if (_StringLength != 0)
                {
                    _StringLength = 0;
                    RaiseOnStringLengthModified();
                }
            }
            // The kind is derived from the attached type's kind and is set on the field, which
            // bypasses the setter's check that rejects complex kinds.
            if (_DataTypeKind != DataTypeBase.ConvertAsDataTypeKind(_AttachedType.Kind))
            {
                _DataTypeKind = DataTypeBase.ConvertAsDataTypeKind(_AttachedType.Kind);
                RaiseOnDataTypeKindModified();
            }
            // Listeners are added only after the checks above, and DetachFromDataType removes
            // them, so each attached type is subscribed once.
            AttachToDataType();
            if (OnUserVisibleTypeNameChanged != null)
                OnUserVisibleTypeNameChanged(this);// This type was a user data type, there is a change ->  notify.
            ManageRangeDefinitionAccordingToDataType();
            AvoidMultipleNotification = false;
        }

        /// <summary>
        /// Manage The RangeDefinition attribute : 
        /// If RangeDefinition must be Null (For FunctionBlock, Arrays,...) : Dispose RangeDefintion object and set to null.
        /// If RangeDefinition must not be null (For enum, primiotives) : Create it if needed or mandatory ChangeTypeFor
        /// </summary>
        protected void ManageRangeDefinitionAccordingToDataType()
        {
            if (_AttachedType != null)
            {
                switch (_AttachedType.Kind)
                {
                    case ComplexDataTypeKind.Array:
                    case ComplexDataTypeKind.Structure:
                    case ComplexDataTypeKind.FunctionBlock:
                        RemovesRangeDefinition(Notify: true);
                        break;
                    case ComplexDataTypeKind.Enumeration:
                        if (_RangeDefinition == null)
                        {
                            _RangeDefinition = new RangeDefinition(this, (_AttachedType as EnumerationDataType).BaseOfType);
                            _RangeDefinition.OnRangeDefinitionChanged += WhenSymbolRangeDefinitionAsChanged;
                            _DelayedRangeDefinitionNotification = true;
                        }
                        else
                            _RangeDefinition.ChangeRangeDefinitionDataType((_AttachedType as EnumerationDataType).BaseOfType);
                        _CanSetRangeDefinition = true;
                        break;
                    case ComplexDataTypeKind.NamedBasicType:
                        if (_RangeDefinition == null)
                        {
                            _RangeDefinition = new RangeDefinition(this, (_AttachedType as NamedBasicDataType).OverridenType);
                            _RangeDefinition.OnRangeDefinitionChanged += WhenSymbolRangeDefinitionAsChanged;
                            _DelayedRangeDefinitionNotification = true;
                        }
                        else
                            _RangeDefinition.ChangeRangeDefinitionDataType((_AttachedType as NamedBasicDataType).OverridenType);
                        _CanSetRangeDefinition = true;
                        break;
                }
            }
            else
            {
                if (_DataTypeKind == DataTypeKind.NotDefined)
                {
                    RemovesRangeDefinition(Notify: true);
                }
                else
                {
                    if (_RangeDefinition == null)
                    {
                        _RangeDefinition = new RangeDefinition(this, _DataTypeKind);
                        _RangeDefinition.OnRangeDefinitionChanged += WhenSymbolRangeDefinitionAsChanged;
                        _DelayedRangeDefinitionNotification = true;
                    }
                    else
                        _RangeDefinition.ChangeRangeDefinitionDataType(_DataTypeKind);
                    _CanSetRangeDefinition = true;
                }
            }
        }

        protected void DetachAndDisposeSubSymbols()
        {
            if (_SubSymbols != null)
            {
                // The list reports ManageSubElements as false while it is cleared, so handlers
                // raised during ClearList and the notification below already see no sub elements.
                _SubSymbolListIsSupressed = true;
                _SubSymbols.ClearList();
                //To clear listview content
                 RaiseOnManageSubElementsModified();

                _SubSymbols.Dispose();
                _SubSymbols.OnListChanged -= WhenSubSymbolListChanged;
                _SubSymbols = null;
                _SubSymbolListIsSupressed = false;
            }

        }
        protected void CreatesAndAttachToSubSymbolList()
        {
            _SubSymbols = new SubSymbolList(this);
            _SubSymbols.OnListChanged += WhenSubSymbolListChanged;
            // The notification is raised before the list is bound to the type, so listeners see
            // ManageSubElements as true before the elements are filled in.
            RaiseOnManageSubElementsModified();
            _SubSymbols.AttachedType = _AttachedType;
        }
        protected virtual void WhenDataTypeDeleted(DataTypeBase TheDataType)
        {
            AttachedType = null;
        }
        protected void AttachToValueModificationRate()
        {
            _ValueModificationRate.OnElementChanged += WhenValueModificationRateChanged;
        }
        protected void DetachFromValueModificationRate()
        {
            _ValueModificationRate.OnElementChanged -= WhenValueModificationRateChanged;
        }
        private void RemovesRangeDefinition(bool Notify = true)
        {
            if (_RangeDefinition != null)
            {
                _RangeDefinition.OnRangeDefinitionChanged -= WhenSymbolRangeDefinitionAsChanged;
                _RangeDefinition.Dispose();
                _RangeDefinition = null;
                if (Notify)
                {
                    if (OnSymbolRangeDefinitionChanged != null)
                        OnSymbolRangeDefinitionChanged(this); // Notify UI that an externnal modification occure in the object
                }
            }
            // The flag is cleared even when there was no range, so complex types can never set a
            // range.
            _CanSetRangeDefinition = false;
        }

        private void OnAttachedTypeModified(DataTypeBase TheDataTypeBase)
        {
            // Only the currently attached type may report its own change.
            if (_AttachedType != TheDataTypeBase)
                throw new SymbolsSharingException("The DataType that raised the OnItemModified Event is not the same than the AttachedType.");
            this.SubSymbols.InvalidateList();
            HasBeenModified();
        }

        private void WhenAccessModeChanged(DataTypeBase TheDataType)
        {
            AccessMode Access_l = _Access;
            // The locally requested access is combined with the new type access.
            // CalculateLocalAccessCombinaison is not applied here, unlike in the Access setter.
            _Access = Utility.Utilities.CalculateAccessConbinaison(_AttachedType.Access, _SetAccess);
            // Now notify of the modification of the symbol's DataType if needed
            if (Access_l != _Access)
            {
                RaiseAccessModified();
                HasBeenModified();
            }
        }

        private void WhenUnitChanged(DataTypeBase TheDataType)
        {
            // A local unit hides the type unit, so a change of the type unit is not seen on this
            // symbol.
            if (_Unit != null)
                return;
            else
                RaiseOnUnitModified();
        }

        private void DataTypeReplaced(DataTypeBase CurrentDataType, DataTypeBase ByNewDataType)
        {
            // During an update the replacement is not applied; the flag only suppresses the next
            // OnSymbolDataTypeChanged, and it is cleared by the next DataTypeKind or AttachedType
            // assignment.
            if (AttachedToLink.State != SymbolsLinkState.UpdateInProgress)
                this.AttachedType = ByNewDataType;
            else
                _Filter_DataTypeReplacement = true;
        }

        private void WhenSubSymbolListChanged(SubSymbol Element)
        {
            if (OnSubSymbolChanged != null)
                OnSubSymbolChanged(Element);
            HasBeenModified();
        }
    }

}
