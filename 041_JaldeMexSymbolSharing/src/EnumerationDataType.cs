using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using JaldeMex.SymbolSharing.Utility;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Definition of an Enumeration type data type
    /// </summary>
    [CLSCompliant(false)]
    public class EnumerationDataType : DataTypeBase
    {
        #region private fields
        /// <summary>
        /// the list of values and labels
        /// </summary>
        private readonly EnumerationValueList _Values;

        /// <summary>
        /// the integer type for the enumeration
        /// </summary>
        private DataTypeKind _BaseOfType;

        /// <summary>
        /// only for ByteField and eventually BitString the definition of each bit (some bits could be associated to _RESERVED_
        /// </summary>
        private BitsManagement _BitsDefinition = null;

        /// <summary>
        /// That value is recalculate and contain the maximul value according to size or to the base of type
        /// </summary>
        private ulong _MaximumValue = 0;
        /// <summary>
        /// the optional size in bits of the enumeration (eg. size = 3 => only value 0 to 7 can be associated to the enumeration
        /// </summary>
        private int _Size = -1;


        /// <summary>
        /// Build a  new Enumeration DataType
        /// </summary>
        /// <param name="AttachedTo"></param>
        /// <param name="TheParentGroup"></param>
        public EnumerationDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup)
            : base(ComplexDataTypeKind.Enumeration, AttachedTo, TheParentGroup)
        {
            // Unit can't be associated to an Enumeration
            _SupportsUnit = false;
            _Values = new EnumerationValueList(this);
            _Values.OnElementChanged += WhenListElementChanged;
            AddToParent();
        }


        /// <summary>
        /// Build a  new Enumeration DataType
        /// </summary>
        /// <param name="AttachedTo"></param>
        /// <param name="TheParentGroup"></param>
        /// <param name="WithBaseOfType"></param>
        public EnumerationDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, DataTypeKind WithBaseOfType)
        : base(ComplexDataTypeKind.Enumeration, AttachedTo, TheParentGroup)
        {
            // Unit can't be associated to an Enumeration
            _SupportsUnit = false;

            _Values = new EnumerationValueList(this);
            _Values.OnElementChanged += WhenListElementChanged;
            // Kinds at or above this marker cannot be an enumeration base. The check relies on the
            // enum's numeric order.
            if ((int)WithBaseOfType >= (int)DataTypeKind.Unsuported_DataType_With_InterTypeLink)
            {
                throw new ArgumentOutOfRangeException("WithBaseOfType", "Unsuported Base of Type");
            }

            _BaseOfType = WithBaseOfType;
            // Only bit-oriented bases carry a per-bit definition. The other constructors leave it
            // null until BaseOfType is set.
            if (_BaseOfType == DataTypeKind.BitField || _BaseOfType == DataTypeKind.BitString)
            {
                _BitsDefinition = new BitsManagement(_AttachedToLink);
                _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
            }

            AddToParent();
        }
        /// <summary>
        /// Build a  new Enumeration DataType (new Builder)
        /// </summary>
        /// <param name="AttachedTo"></param>
        /// <param name="TheParentGroup"></param>
        /// <param name="WithBaseOfType"></param>
        public EnumerationDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID, DataTypeKind WithBaseOfType)
        : base(ComplexDataTypeKind.Enumeration, AttachedTo, TheParentGroup, WithID)
        {
            // Unit can't be associated to an Enumeration
            _SupportsUnit = false;

            _Values = new EnumerationValueList(this);
            _Values.OnElementChanged += WhenListElementChanged;

            if ((int)WithBaseOfType >= (int)DataTypeKind.Unsuported_DataType_With_InterTypeLink)
            {
                throw new ArgumentOutOfRangeException("WithBaseOfType", "Unsuported Base of Type");
            }

            _BaseOfType = WithBaseOfType;
            if (_BaseOfType == DataTypeKind.BitField || _BaseOfType == DataTypeKind.BitString)
            {
                _BitsDefinition = new BitsManagement(_AttachedToLink);
                _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
            }
            AddToParent();
        }

        /// <summary>
        /// Build a  new Enumeration DataType (old Builder)
        /// </summary>
        /// <param name="AttachedTo"></param>
        /// <param name="TheParentGroup"></param>
        /// <param name="WithID"></param>
        /// <param name="WithName"></param>
        public EnumerationDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID, string WithName)
        : base(ComplexDataTypeKind.Enumeration, AttachedTo, TheParentGroup, WithID, WithName)
        {
            // Unit can't be associated to an Enumeration
            _SupportsUnit = false;

            _Values = new EnumerationValueList(this);
            _Values.OnElementChanged += WhenListElementChanged;
            AddToParent();
        }


        /// <summary>
        /// Build a new Enumeration DataType for replacement
        /// </summary>
        /// <param name="ReplacedDataTypeBase"></param>
        internal EnumerationDataType(DataTypeBase ReplacedDataTypeBase) :
            base(ComplexDataTypeKind.Enumeration, ReplacedDataTypeBase)
        {
            _Values = new EnumerationValueList(this);
            _Values.OnElementChanged += WhenListElementChanged;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Get/Set the integer type for the enumeration
        /// </summary>
        public DataTypeKind BaseOfType
        {
            get
            {
                return _BaseOfType;
            }
            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (value == DataTypeKind.NotDefined)
                {
                    throw new SymbolsSharingException("Can't set Invalid DataTypeKind");
                }
                if ((int)value >= (int)DataTypeKind.Unsuported_DataType_With_InterTypeLink)
                {
                    throw new SymbolsSharingException("Unsuported Data Type");
                }
                if (_BaseOfType != value)
                {
                    _BaseOfType = value;
                    // Must run after _BaseOfType is updated: ValidateType rebuilds or drops the
                    // bits definition and recalculates the size for the new base.
                    ValidateType();
                    int theMaxSize = Utility.Utilities.BitSize(_BaseOfType);
                    // Clears a size that does not fit below the new base width. CalculateSize
                    // inside ValidateType has already set Size, so this only catches a size equal
                    // to or above the new width.
                    if (_Size >= theMaxSize)
                    {
                        // -1 means no explicit size. It is the only non-positive value the setter
                        // accepts.
                        Size = -1;
                    }
                    if (OnBaseTypeChanged != null)
                    {
                        OnBaseTypeChanged(this);
                    }
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Get/Set the optionnal size in bits of the enumeration, if the size of the enumeration is less than size the DataTypeKind base used
        /// to manage enumeration: eg if size was set to 3 only value from 0 to 7 could be associated to the enumeration
        /// </summary>
        public int Size
        {
            get
            {
                return _Size;
            }
            internal set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }
                if (_Size != value)
                {
                    // -1 is the sentinel for no size. Every other value must be a positive bit
                    // count.
                    if (value <= 0 && value != -1)
                    {
                        throw new ArgumentException("Enumeration Size can't be 0 or négative");
                    }
                    // The check uses the current base, so the base type has to be set before the
                    // size when both change.
                    if (value > Utilities.BitSize(_BaseOfType))
                    {
                        throw new ArgumentException("Enumeration Size in bit can't be greater than the DataTypeKind Size in bit");
                    }

                    _Size = value;
                    if (OnSizeChanged != null)
                    {
                        OnSizeChanged(this);
                    }
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Get the List of enumerated values
        /// </summary>
        public EnumerationValueList Values
        {
            get
            {
                return _Values;
            }
        }

        /// <summary>
        /// Could an Enumeration be synchronous or Asynchronous ?
        /// </summary>
        public sealed override bool Synchronous
        {
            get
            {
                return _Synchronous;
            }
            // Ignored on purpose: the value always comes from the base class field.
            set
            {
                //The property can't be set
            }
        }
        /// <summary>
        /// only for ByteField and eventually BitString the definition of each bit (some bits could be associated to _RESERVED_
        /// </summary>
        public BitsManagement BitsDefinition
        {
            get
            {
                return _BitsDefinition;
            }
        }

        #endregion

        #region public methods


        /// <summary>
        /// Check the data type is valid, and if it is possible associate values without bit conflict
        /// </summary>
        /// <returns></returns>
        public bool CheckAndFormatContent()
        {
            bool isvalid = true;

            // Stops at the first failure. Later pairs are not examined once isvalid is false.
            for (int i = 0; i < _Values.Count && isvalid; i++)
            {
                // Check the value is not beyond the enumeration possibility
                isvalid = !Utility.Utilities.ValidateDynamicDataTypeKind(_Values[i].Value, _BaseOfType);

                // Check that value are sorted in ascending values
                if (i != 0 && i != _Values.Count)
                {
                    // Requires strictly ascending values; CalculateSize takes the last element as
                    // the maximum.
                    isvalid &= Utility.Utilities.TypedValue1IsLowerThanValue2(_Values[i - 1].Value, _Values[i].Value, this.BaseOfType);
                }
                // Check the value are uniques (names)
                for (int j = 0; j < i; j++)
                {
                    // Names must be unique. The comparison is case sensitive and throws if a name
                    // is null.
                    isvalid &= !(_Values[i].Name.Equals(_Values[j].Name));
                }
            }
            return isvalid;
        }


        #endregion
        #region public methods from Object class

        /// <summary>
        /// Destroy the object via the Dispose method
        /// </summary>
        public override void Dispose()
        {
            // The handler is detached before disposing the list, so disposal does not call back
            // into this object.
            _Values.OnElementChanged -= WhenListElementChanged;
            _Values.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Get the Hashcode of the structure
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Shifts put base and size into different bit ranges before everything is combined
            // with XOR.
            int result = (_BaseOfType.GetHashCode() << 8) + (_Size.GetHashCode() << 16);
            if(_BitsDefinition !=null)
            {
                result ^= _BitsDefinition.GetHashCode();
            }
            else
            {
                // Constant stands in for a missing bits definition so that types with and without
                // one hash differently.
                result ^= 0xA0;
            }
            result ^= _Values.GetHashCode();
            return base.GetHashCode() ^ result;
        }
        /// <summary>
        /// Check if the caller object is identical to the parameter object
        /// </summary>
        /// <param name="With">The object used to check equivalence</param>
        /// <returns>true if the structures are similar, false otherwise</returns>
        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }
            EnumerationDataType WithType = With as EnumerationDataType;
            if (WithType == null)
            {
                return false;
            }
            bool result = base.Equals(With) && this._BaseOfType == WithType._BaseOfType
                && _Size == WithType._Size
                && _Values.Equals(WithType._Values);
            // Only compared when this side has a bits definition. When only the other side has
            // one, it is ignored, so equality is not symmetric in that case.
            if (result && _BitsDefinition != null)
            {
                result &= _BitsDefinition.Equals(WithType._BitsDefinition);
            }
            return result;
        }
        #endregion


        #region public events
        /// <summary>
        /// Invoked each time the type has been changed
        /// </summary>
        public event DataTypeEventHandler OnBaseTypeChanged;
        /// <summary>
        /// Invoked each time the size of the Enumeration
        /// </summary>
        public event DataTypeEventHandler OnSizeChanged;
        /// <summary>
        /// Invoked each time the bits definition has changed
        /// </summary>
        public event DataTypeEventHandler OnBitsDefinitionChanged;
        /// <summary>
        /// Invoked each time the enumeration has changed (add a new member)
        /// </summary>
        public event DataTypeEventHandler OnEnumerationChanged;
        #endregion



        internal ulong MaximumValue
        {
            get
            {
                return _MaximumValue;
            }
        }


        #region internal methods
        /// <summary>
        /// Clone all the public fields (not the read only properties and public events) 
        /// </summary>
        /// <param name="DestinationLink"></param>
        internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
        {
            DataTypesGroup newParent = null;

            if (this.GroupOwner != null)
            {
                // Search if any
                newParent = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
                // The destination may not hold the group yet. Cloning it first ensures the new
                // type can be attached to its owner.
                if (newParent == null)
                {
                    // Not found clone the parent
                    GroupOwner.InternalSimpleCloneTo(DestinationLink);
                    // and rescan
                    newParent = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
                }
            }
            // Uses the ID/name constructor, which creates no bits definition. Fields are then set
            // directly so no setter validation, events or modification marks run during cloning.
            EnumerationDataType NewE = new EnumerationDataType(DestinationLink, newParent, _ID, _Name);

            // // transfer all generic properties
            NewE.CloneFrom(this);
            NewE._BaseOfType = this._BaseOfType;
            NewE._Size = this._Size;
            if (_BitsDefinition != null)
            {
                // The clone gets no OnElementChanged handler, so bit changes on the clone do not
                // raise OnBitsDefinitionChanged.
                NewE._BitsDefinition = new BitsManagement(DestinationLink);
                NewE._BitsDefinition.CloneFrom(this._BitsDefinition);
            }
            // Values are copied last, after the base and size, so any recalculation they trigger
            // sees the final base type.
            NewE._Values.CloneFrom(this);
        }



        /// <summary>
        /// Clone the DataTypeBase given as a parameter inside the current object, the properties of the destination object are cleared before the cloning
        /// </summary>
        /// <param name="SourceEnumerationDataType"></param>
        internal void CopyPropertiesFrom(EnumerationDataType SourceEnumerationDataType, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
        {
            // copy generic properties
            base.CopyPropertiesFrom(SourceEnumerationDataType);

            // The base goes through the setter before Size, because the Size setter checks against
            // the current base width. Both setters throw on a read-only link.
            this.BaseOfType = SourceEnumerationDataType._BaseOfType;

            this.Size = SourceEnumerationDataType._Size;

            if (SourceEnumerationDataType._BitsDefinition != null)
            {
                if (_BitsDefinition == null)
                {
                    _BitsDefinition = new BitsManagement(_AttachedToLink);
                    _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
                }
                _BitsDefinition.CloneFrom(SourceEnumerationDataType._BitsDefinition);
                if (OnBitsDefinitionChanged != null)
                {
                    OnBitsDefinitionChanged(this);
                }
            }
            else if (_BitsDefinition != null)
            {
                _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                _BitsDefinition = null;

                if (OnBitsDefinitionChanged != null)
                {
                    OnBitsDefinitionChanged(this);
                }
            }
            // Values are copied last. Their change notification recalculates the size against the
            // already-copied base.
            _Values.CloneFrom(SourceEnumerationDataType);

        }
        #endregion

        /// <summary>
        /// Clear events and specific fields of an EnumerationDataType
        /// </summary>
        protected override void OnClearSpecificDataAndEvents()
        {
            if (_BitsDefinition != null)
            {
                _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                _BitsDefinition = null;
                if (OnBitsDefinitionChanged != null)
                {
                    OnBitsDefinitionChanged(this);
                }
            }
            // Subscribers are removed after the final bits notification, so they still receive
            // that event.
            OnBitsDefinitionChanged = null;
            OnBaseTypeChanged = null;
            OnEnumerationChanged = null; 
            OnSizeChanged = null;
        }

        #region private methods
        private void ValidateType()
        {
            // Suppresses repeated modification notifications while the bits definition and size
            // are rebuilt.
            AvoidMultipleNotification = true;
            if (_BaseOfType == DataTypeKind.BitField || _BaseOfType == DataTypeKind.BitString)
            {
                // Any existing definition is discarded, so changing between BitField and BitString
                // loses the per-bit definitions.
                if (_BitsDefinition != null)
                {
                    // remove the associated bits definition
                    _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                    _BitsDefinition = null;
                }
                if (_BitsDefinition == null)
                {
                    _BitsDefinition = new BitsManagement(_AttachedToLink);
                    _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
                    if (OnBitsDefinitionChanged != null)
                    {
                        OnBitsDefinitionChanged(this);
                    }
                }
            }
            else if (_BitsDefinition != null)
            {
                _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                _BitsDefinition = null;
                if (OnBitsDefinitionChanged != null)
                {
                    OnBitsDefinitionChanged(this);
                }
            }

            CalculateSize();
            AvoidMultipleNotification = false;
        }


        private void WhenListElementChanged()
        {
            // Suppresses repeated modification notifications while CalculateSize may change Size,
            // then reports a single modification.
            AvoidMultipleNotification = true;
            CalculateSize();
            if (OnEnumerationChanged != null)
            {
                OnEnumerationChanged(this);
            }
            HasBeenModified();
            AvoidMultipleNotification = false;
        }

        private void WhenBitsDefinitionAsChanged()
        {
            if (OnBitsDefinitionChanged != null)
            {
                OnBitsDefinitionChanged(this);
            }
            HasBeenModified();
        }


        private void CalculateSize()
        {
            if (_BaseOfType == DataTypeKind.BitField || _BaseOfType == DataTypeKind.BitString)
            {
                // Uses the bit count of the bits definition, not the base type. Example: 5 defined
                // bits gives 2^5-1 = 31 and Size 5. Assigning Size goes through the public setter,
                // so it throws if the link is read only.
                _MaximumValue = (ulong)(Math.Pow(2, _BitsDefinition.Length)-1);
                // Size must not exceed the bit size of the base type. A bits definition longer
                // than that makes the setter throw ArgumentException from inside this
                // recalculation.
                Size = _BitsDefinition.Length;
                return;
            }
            if (_BaseOfType == DataTypeKind.NotDefined || _BaseOfType == DataTypeKind.UnsigedGeneric)
            {
                _MaximumValue = ulong.MaxValue;
                Size = -1;
                return;
            }
            int maxBitInBase = Utilities.BitSize(_BaseOfType);
            int newSize = 0;
            if (_Values.Count > 0)
            {
                if (_BaseOfType == DataTypeKind.UInt64)
                {
                    // Reads the last element as the largest value, so this relies on the list
                    // being kept in ascending order (see CheckAndFormatContent). If it is
                    // unsorted, Size comes out too small.
                    ulong maxValue = (ulong)_Values[_Values.Count - 1].Value;
                    // Counts significant bits. Example: 5 (binary 101) gives 3 shifts, so Size 3
                    // and only values 0 to 7 fit.
                    for (ulong remainValue = maxValue; remainValue > 0; remainValue >>= 1)
                    {
                        newSize++;
                    }
                    // A maximum of 0 has no significant bits, but Size must be positive: the
                    // setter rejects 0. So the minimum is one bit.
                    if (newSize == 0)
                    {
                        newSize++;
                    }
                }
                else
                {
                    // For signed bases, a negative largest value never enters the loop and ends
                    // with a size of 1. The size only accounts for non-negative magnitudes.
                    long maxValue = (long)_Values[_Values.Count - 1].Value;
                    for (long remainValue = maxValue; remainValue > 0; remainValue >>= 1)
                    {
                        newSize++;
                    }
                    if (newSize == 0)
                    {
                        newSize++;
                    }
                }
            }
            else
            {
                // With no values, the size falls back to the full width of the base type.
                newSize = maxBitInBase;
            }
            if (_BaseOfType == DataTypeKind.UInt64)
            {
                // Math.Pow returns a double, and 2^64-1 cannot be represented exactly, so UInt64
                // is handled apart to keep the exact maximum.
                _MaximumValue = UInt64.MaxValue;
            }
            else
            {
                // Example: a 16-bit base gives 2^16-1 = 65535. The maximum follows the base width,
                // not the computed Size.
                _MaximumValue = (ulong)(Math.Pow(2, maxBitInBase)-1);
            }
            // Only accepted if newSize does not exceed maxBitInBase. A stored value wider than the
            // base would make this throw.
            Size = newSize;
        }

        #endregion
    }
}
