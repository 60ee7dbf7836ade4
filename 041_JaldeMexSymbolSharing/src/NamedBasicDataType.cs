/*
 * Models a named alias of a basic data kind (the overridden type), with a range definition, an
 * optional bits definition, a string length and an optional display name. The kind must be below
 * DataTypeKind.DATETIME. Whenever it changes, ValidateOverridenType brings the dependent state
 * back in line: it zeroes the string length for non-string kinds, creates a fresh BitsManagement
 * for BitField and BitString or drops it otherwise, and retypes the range. Setters throw when the
 * attached link is read-only, and each real change raises its own event and then HasBeenModified.
 * Changes inside the range and bits objects are forwarded through subscribed handlers.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A named Data Type
    /// </summary>
    [System.CLSCompliant(false)]
    public class NamedBasicDataType : DataTypeBase
    {
        #region private variables

        /// <summary>
        /// Keeps the enum's default value in the constructors that take no kind.
        /// </summary>
        private DataTypeKind _OverridenType;
        /// <summary>
        /// Created in every public constructor; the internal replacement constructor leaves it
        /// null, so Dispose, Equals, OnClearSpecificDataAndEvents and ValidateOverridenType test it
        /// for null first.
        /// </summary>
        readonly private RangeDefinition _RangeDefinition;
        /// <summary>
        /// Created by ValidateOverridenType for BitField and BitString, or by CopyPropertiesFrom
        /// when the source has one; otherwise null.
        /// </summary>
        private BitsManagement _BitsDefinition;
        /// <summary>
        /// Only String and UnicodeString kinds may hold a non-zero value; both the setter and
        /// ValidateOverridenType enforce this.
        /// </summary>
        private int _StringLength;
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string _UserVisibleTypeName = string.Empty;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedBasicDataType"/> class.
        /// </summary>
        /// <param name="AttachedTo"> . </param>
        /// <param name="TheParentGroup"> . </param>
        public NamedBasicDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup)
            : base(ComplexDataTypeKind.NamedBasicType, AttachedTo, TheParentGroup)
        {
            // The range is typed Invalid because no kind is given yet.
            _SupportsUnit = true;
            _RangeDefinition = new RangeDefinition(this, DataTypeKind.Invalid);
            // no bits manageement allocated now
            _RangeDefinition.OnRangeDefinitionChanged += WhenRangeDefinitionChanged;
            AddToParent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedBasicDataType"/> class.
        /// </summary>
        /// <param name="AttachedTo"> . </param>
        /// <param name="TheParentGroup"> . </param>
        /// <param name="WithOverriddenType"> . </param>
        public NamedBasicDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, DataTypeKind WithOverriddenType)
            : base(ComplexDataTypeKind.NamedBasicType, AttachedTo, TheParentGroup)
        {
            // Rejected before any state changes; for example, passing DATETIME itself throws
            // ArgumentOutOfRangeException.
            if (WithOverriddenType >= DataTypeKind.DATETIME)
            {
                throw new ArgumentOutOfRangeException("WithOverriddenType", "Overriden Type must be Basic");
            }
            _OverridenType = WithOverriddenType;
            _SupportsUnit = true;
            // Runs before the range exists, so its retype step is skipped; the range is then
            // created directly with the given kind.
            ValidateOverridenType();
            _RangeDefinition = new RangeDefinition(this, WithOverriddenType);
            _RangeDefinition.OnRangeDefinitionChanged += WhenRangeDefinitionChanged;
            AddToParent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedBasicDataType"/> class.
        /// </summary>
        /// <param name="AttachedTo"> . </param>
        /// <param name="TheParentGroup"> . </param>
        /// <param name="WithID"> . </param>
        /// <param name="WithName"> . </param>
        public NamedBasicDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID, string WithName)
            : base(ComplexDataTypeKind.NamedBasicType, AttachedTo, TheParentGroup, WithID, WithName)
        {
            _SupportsUnit = true;
            _RangeDefinition = new RangeDefinition(this, DataTypeKind.Invalid);
            // no bits manageement allocated now
            _RangeDefinition.OnRangeDefinitionChanged += WhenRangeDefinitionChanged;
            AddToParent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedBasicDataType"/> class.
        /// </summary>
        /// <param name="AttachedTo"> . </param>
        /// <param name="TheParentGroup"> . </param>
        /// <param name="WithID"> . </param>
        /// <param name="WithOverriddenType"> . </param>
        public NamedBasicDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID, DataTypeKind WithOverriddenType)
            : base(ComplexDataTypeKind.NamedBasicType, AttachedTo, TheParentGroup, WithID)
        {
            if (WithOverriddenType >= DataTypeKind.DATETIME)
            {
                throw new ArgumentOutOfRangeException("WithOverriddenType", "Overriden Type must be Basic");
            }
            _OverridenType = WithOverriddenType;
            _SupportsUnit = true;
            // Unlike the constructor above, the range starts as Invalid, and ValidateOverridenType
            // retypes it to the given kind after the handler is attached.
            _RangeDefinition = new RangeDefinition(this, DataTypeKind.Invalid);
            _RangeDefinition.OnRangeDefinitionChanged += WhenRangeDefinitionChanged;
            ValidateOverridenType();
            AddToParent();
        }

        /// <summary>
        /// Sets up no range, no bits and no unit support, and does not call AddToParent.
        /// </summary>
        internal NamedBasicDataType(DataTypeBase ReplacedDataTypeBase)
            : base(ComplexDataTypeKind.NamedBasicType, ReplacedDataTypeBase)
        {
        }

        #endregion

        #region common implementation

        /// <summary>
        /// Disposes of resources used by the type.
        /// </summary>
        public override void Dispose()
        {
            // The null check covers instances built by the internal replacement constructor.
            if (_RangeDefinition != null)
            {
                _RangeDefinition.OnRangeDefinitionChanged -= WhenRangeDefinitionChanged;
                _RangeDefinition.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Shifts the kind's hash left by 8 and adds the length. Example: kind value 2 and
            // length 10 give 512 + 10 = 522; with no bits, 522 ^ 0x0A0 (160) = 682, which is then
            // XORed with the base hash. The range and display name are not included.
            int returnValue = (_OverridenType.GetHashCode() << 8) + StringLength.GetHashCode();

            if (_BitsDefinition != null)
            {
                returnValue ^= _BitsDefinition.GetHashCode();
            }
            else
            {
                returnValue ^= 0x0A0;
            }

            return base.GetHashCode() ^ returnValue; // XOR between previous unique value and current nique value

        }

        /// <summary>
        /// Returns a <see cref="bool"/> result of Value equivalency with the Object provided.
        /// </summary>
        /// <param name="With">The object to compare to the current symbol object.</param>
        /// <returns>true if Value and Object .Value match, otherwise false.</returns>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }

            NamedBasicDataType With2 = With as NamedBasicDataType;
            if (With2 == null)
            {
                return false;
            }

            // Kind and string length are compared even when the base comparison has failed; the
            // display name is not compared.
            bool returnValue = base.Equals(With);

            returnValue &= (_OverridenType == With2._OverridenType);
            returnValue &= (_StringLength == With2._StringLength);

            // Range and bits are compared only when every earlier check has passed and this
            // instance holds the object.
            if (returnValue && _RangeDefinition != null)
            {
                returnValue &= _RangeDefinition.Equals(With2._RangeDefinition);
            }

            if (returnValue && _BitsDefinition != null)
            {
                returnValue &= _BitsDefinition.Equals(With2._BitsDefinition);
            }

            return returnValue;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Event raised when Overridden type changed.
        /// </summary>
        public event DataTypeEventHandler OnOverridenTypeChanged;

        /// <summary>
        /// Event raised when bits definition changed.
        /// </summary>
        public event DataTypeEventHandler OnBitsDefinitionChanged;

        /// <summary>
        /// Event raised when range definition changed.
        /// </summary>
        public event DataTypeEventHandler OnRangeDefinitionChanged;

        /// <summary>
        /// Event raised when string length changed.
        /// </summary>
        public event DataTypeEventHandler OnStringLengthChanged;

        /// <summary>
        /// Event raised when user visible type name changed.
        /// </summary>
        public event DataTypeEventHandler OnUserVisibleTypeNameChanged;

        /// <summary>
        /// Returns the Type overriden Type
        /// </summary>
        public DataTypeKind OverridenType
        {
            get
            {
                return _OverridenType;
            }

            set
            {
                // Checks run in order: a read-only link throws LinkAccessException, then a kind at
                // or above DATETIME throws ArgumentOutOfRangeException.
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (value >= DataTypeKind.DATETIME)
                {
                    throw new ArgumentOutOfRangeException("OverridenType", "Type must be Basic");
                }

                // Setting the same kind again does nothing. On a real change, validation runs
                // before the event, so subscribers already see the adjusted string length, bits
                // and range.
                if (_OverridenType != value)
                {
                    _OverridenType = value;
                    ValidateOverridenType();
                    if (OnOverridenTypeChanged != null)
                    {
                        OnOverridenTypeChanged(this);
                    }
                    HasBeenModified();
                }
            }
        }
        /// <summary>
        /// Return the type Range specification
        /// </summary>
        public RangeDefinition RangeDefinition
        {
            get
            {
                return _RangeDefinition;
            }
        }

        /// <summary>
        /// Get/Set the synchronous state (NamedType is always asynchronous)
        /// </summary>
        public sealed override bool Synchronous
        {
            get
            {
                // Always false; the setter ignores the value it is given.
                return false;
            }
            set
            {
                // cannot be set to true
            }
        }

        /// <summary>
        /// Return the bits definition
        /// </summary>
        public BitsManagement BitsDefinition
        {
            get
            {
                // Null unless the kind required bits or some were copied in, so callers must
                // check.
                return _BitsDefinition;
            }
        }

        /// <summary>
        /// Get/Set String Length
        /// </summary>
        /// <exception cref="LinkAccessException">If WriteAccess is Disabled</exception>
        /// <exception cref="SymbolsSharingException">if OverridenType is different from Basic.String or Basic.UnicodeString and EnteredValue different from 0</exception>
        public int StringLength
        {
            get
            {
                return _StringLength;
            }

            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                // A non-string kind accepts only 0: setting 8 throws SymbolsSharingException,
                // while setting 0 goes through. String kinds accept any value here.
                if (DataTypeKind.String != _OverridenType)
                {
                    if (DataTypeKind.UnicodeString != _OverridenType)
                    {
                        // no string neither unicode, is value=0
                        if (value != 0)
                        {
                            throw new SymbolsSharingException("The OverridenType is not String or UnicodeString");
                        }
                    }
                }
                // Event then HasBeenModified, only on a real change.
                if (_StringLength != value)
                {
                    _StringLength = value;
                    if (OnStringLengthChanged != null)
                    {
                        OnStringLengthChanged(this);
                    }
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Return or set an optional UI string meant to replace the above OverridenType value in user interface.
        /// </summary>
        /// <exception cref="LinkAccessException">If WriteAccess is Disabled</exception>
        public string UserVisibleTypeName
        {
            get
            {
                return _UserVisibleTypeName;
            }
            set
            {
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                // Compared with string equality; assigning an equal string raises nothing.
                if (_UserVisibleTypeName != value)
                {
                    _UserVisibleTypeName = value;
                    if (OnUserVisibleTypeNameChanged != null)
                    {
                        OnUserVisibleTypeNameChanged(this);
                    }
                    HasBeenModified();
                }
            }
        }

        #endregion

        internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
        {
            DataTypesGroup ctg = null;
            // The owner is resolved in the destination by its ID, and cloned there first if
            // absent; with no owner, the clone gets a null group.
            if (GroupOwner != null)
            {
                ctg = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
                if (ctg == null)
                {
                    // need to clone it
                    GroupOwner.InternalSimpleCloneTo(DestinationLink);
                    ctg = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
                }
            }

            // The kind is written straight to the field, bypassing the setter's validation and
            // events, before CloneFrom copies the rest onto the new instance.
            NamedBasicDataType newSelection = new NamedBasicDataType(DestinationLink, ctg, _ID, _Name);
            newSelection._OverridenType = _OverridenType;
            newSelection.CloneFrom(this);

        }

        internal void CopyPropertiesFrom(NamedBasicDataType SourceNamedBasicDataType, Utility.DataTypeCopyResolver UsingDataTypeCopyResolver, Utility.AddressCopyResolver UsingAddressCopyResolver)
        {
            base.CopyPropertiesFrom(SourceNamedBasicDataType);
            // Goes through the setter, so a read-only link throws here, and ValidateOverridenType
            // adjusts string length, bits and range before they are copied below.
            OverridenType = SourceNamedBasicDataType.OverridenType;
            _RangeDefinition.CloneFrom(SourceNamedBasicDataType.RangeDefinition);
            // Bits follow the source. If the source has them, they are created and subscribed when
            // missing, then cloned. If it has none, any local bits are unsubscribed and dropped.
            // OnBitsDefinitionChanged fires when bits are copied or dropped.
            if (SourceNamedBasicDataType._BitsDefinition != null)
            {
                if (_BitsDefinition == null)
                {
                    _BitsDefinition = new BitsManagement(_AttachedToLink);
                    _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
                }
                _BitsDefinition.CloneFrom(SourceNamedBasicDataType._BitsDefinition);
                if (OnBitsDefinitionChanged != null)
                {
                    OnBitsDefinitionChanged(this);
                }
            }
            else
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
            }
            // Set after the kind, so the setter's string-kind check uses the copied kind.
            StringLength = SourceNamedBasicDataType.StringLength;
            UserVisibleTypeName = SourceNamedBasicDataType._UserVisibleTypeName;
        }


        protected override void OnClearSpecificDataAndEvents()
        {
            // Any bits object is detached, and its removal is announced once before the subscriber
            // lists are cleared, so current listeners still see it.
            if (_BitsDefinition != null)
            {
                _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                _BitsDefinition = null;
                if (OnBitsDefinitionChanged != null)
                {
                    OnBitsDefinitionChanged(this);
                }
            }
            OnBitsDefinitionChanged = null;
            OnStringLengthChanged = null;
            // range Definition need specific clear of events
            if (_RangeDefinition != null)
            {
                _RangeDefinition.Dispose();
            }
            OnRangeDefinitionChanged = null;
        }
        private NamedBasicDataType Copy(ISymbolsLink DestinationLink, DataTypesGroup TheParentGroup)
        {
            NamedBasicDataType returnValue = new NamedBasicDataType(DestinationLink, TheParentGroup);
            returnValue._Name = _Name;
            returnValue.Comment.CloneFrom(Comment);
            returnValue._Access = _Access;
            if (_BitsDefinition != null)
            {
                returnValue._BitsDefinition.CloneFrom(_BitsDefinition);
            }
            returnValue._RangeDefinition.CloneFrom(_RangeDefinition);
            returnValue._OverridenType = _OverridenType;
            returnValue._StringLength = _StringLength;
            returnValue._SupportsUnit = _SupportsUnit;
            returnValue._Synchronous = _Synchronous;
            return returnValue;
        }

        private void ValidateOverridenType()
        {
            // All the changes below run with AvoidMultipleNotification set, and it is set back to
            // false only after the range has been retyped.
            AvoidMultipleNotification = true;
            if (_OverridenType != DataTypeKind.String && _OverridenType != DataTypeKind.UnicodeString)
            {
                // Example: moving from String with length 20 to a non-string kind sets the length
                // to 0 and raises OnStringLengthChanged plus HasBeenModified.
                if (_StringLength != 0)
                {
                    _StringLength = 0;
                    RaiseStringLengthModified();
                }
            }
            if (_OverridenType == DataTypeKind.BitField || _OverridenType == DataTypeKind.BitString)
            {
                // For bit kinds a new BitsManagement always replaces any existing one, even when
                // switching between BitField and BitString, so earlier bit entries are not kept.
                if (_BitsDefinition != null)
                {
                    _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
                    _BitsDefinition = null;
                }
                _BitsDefinition = new BitsManagement(_AttachedToLink);
                _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
                if (OnBitsDefinitionChanged != null)
                {
                    OnBitsDefinitionChanged(this);
                }
            }
            else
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
            }

            // Null while the first kind-taking constructor runs, because that constructor creates
            // the range after validation.
            if (_RangeDefinition != null)
            {
                _RangeDefinition.ChangeRangeDefinitionDataType(_OverridenType);
            }
            AvoidMultipleNotification = false;
        }

        private void WhenBitsDefinitionAsChanged()
        {
            // Forwards element changes of the bits object as OnBitsDefinitionChanged, then marks
            // the type modified.
            if (OnBitsDefinitionChanged != null)
            {
                OnBitsDefinitionChanged(this);
            }
            HasBeenModified();
        }

        private void WhenRangeDefinitionChanged()
        {
            // Forwards range changes as this type's OnRangeDefinitionChanged, then marks the type
            // modified.
            if (OnRangeDefinitionChanged != null)
            {
                OnRangeDefinitionChanged(this);
            }
            HasBeenModified();
        }

        /// <summary>
        /// Standard modified selection raising
        /// </summary>
        protected void RaiseStringLengthModified()
        {
            // Called by ValidateOverridenType when it zeroes the length; follows the setter's
            // order of event first, then HasBeenModified.
            if (OnStringLengthChanged != null)
            {
                OnStringLengthChanged(this);
            }
            HasBeenModified();
        }
    }
}
