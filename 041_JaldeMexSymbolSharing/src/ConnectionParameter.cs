/*
 * Models one named connection setting with a value, default, type, direction and an optional list
 * of allowed values, and reports changes through four events. Public writes to Value pass a chain
 * of guards (read-only, direction, lock) before the value is stored, then are re-validated against
 * ValueList and announced. Most protected metadata setters raise the settings-changed event
 * through HasBeenModified, while Type and ReadOnly raise their own events. Subclasses can hook
 * WhenValueSet and use ForceValue to bypass the guards, and assembly-internal code can set Locked
 * and InternalSetValue directly.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace JaldeMex.SymbolSharing
{
    public class ConnectionParameter
    {
        /// <summary>
        /// The field is internal, so it is assigned from within the assembly; subclasses read it
        /// through Owner.
        /// </summary>
        internal ConnectionParametersList _Owner;

		/// <summary>
		/// Only subclasses and CloneFrom write this flag, and it is read back through
		/// ImpactConnectionStatus.
		/// </summary>
		[CLSCompliant(false)]
		protected bool _ImpactConnectionStatus;
        /// <summary>
        /// When true, the Value setter skips its read-only check so a subclass can write a
        /// read-only parameter; the direction and lock checks still apply.
        /// </summary>
        protected bool _InternalValueSet;

        private string _Name;
		private string _Type;
		private string _Value;
		private string _DefaultValue;
		private bool _Private;
		private ParameterDirection _Direction;
		private string[] _ValueList;
        private string _Label;
        private bool _ParameterValueInError;

        private bool _Mandatory;

        private bool _IsConnectionIdentifier;
        private bool _ReadOnly;
        private bool _Locked;
        /// <summary>
        /// Subclass-controlled lock that Locked ORs with _Locked.
        /// </summary>
        private bool _ForceLock;

        public ConnectionParameter()
        {
        
        }

        /// <summary>
        /// An empty or null WithValue falls back to WithDefault, e.g. WithValue "" with WithDefault
        /// "9600" stores "9600". Fields are written directly, so no setter guards or events run.
        /// WhenValueSet is virtual, so a subclass override runs here before the subclass
        /// constructor body.
        /// </summary>
        public ConnectionParameter(string WithName, string WithLabel, string WithDefault, string WithType, bool WithMandatory, ParameterDirection WithDirection, bool WithIsConnectionIdentifier, string WithValue)
        {
            _Name = WithName;
            _Label = WithLabel;
            _DefaultValue = WithDefault;
            _Type = WithType;
            _Mandatory = WithMandatory;
            _Direction = WithDirection;
            _IsConnectionIdentifier = WithIsConnectionIdentifier;

            if (!string.IsNullOrEmpty(WithValue))
            {
                _Value = WithValue;
            }
            else
            {
                _Value = _DefaultValue;
            }

            WhenValueSet();
        }


        public event ConnectionParameterEventHandler OnConnectionParameterSettingsChanged;
        public event ConnectionParameterEventHandler OnConnectionParameterValueChanged;
        public event ConnectionParameterEventHandler OnConnectionParameterTypeChanged;
        public event ConnectionParameterEventHandler OnConnectionParameterReadOnlyChanged;


        public string Name
        {
            get { return _Name; }
            protected set
            { if (_Name != value) { _Name = value; HasBeenModified(); }
            }
        }

        /// <summary>
        /// Falls back to Name when the label is null, empty or whitespace; the setter raises no
        /// event.
        /// </summary>
        public string Label
        {
            get
            {
                if(string.IsNullOrWhiteSpace(_Label))
                {
                    return _Name;
                }
                else
                {
                    return _Label;
                }
            }
            protected set
            {
                if(_Label != value)
                {
                    _Label = value;
                }
            }
        }

        /// <summary>
        /// Changing the type raises OnConnectionParameterTypeChanged, not the settings event; Value
        /// treats "Activation" and "Selection" specially.
        /// </summary>
        public string Type
        {
            get { return _Type; }
            protected set
            {
                if (_Type != value)
                {
                    _Type = value;
                    if (OnConnectionParameterTypeChanged != null)
                        OnConnectionParameterTypeChanged(this);
                }
            }
        }
        
        public bool Mandatory
        {
            get { return _Mandatory; }
            protected set
            {
                if (_Mandatory != value)
                {
                    _Mandatory = value;
                    HasBeenModified();
                }
            }

        }

        /// <summary>
        /// The setter applies its guards in this order: read-only throws unless _InternalValueSet
        /// is true; an unchanged value returns quietly; a FromConnection parameter silently ignores
        /// the write; a locked one throws ConnectionException. Because read-only is tested before
        /// equality, assigning the same value to a read-only parameter still throws.
        /// </summary>
        public virtual string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if(_ReadOnly && !_InternalValueSet)
                {
                    throw new ConnectionException("Parameter is read only");
                }

                if (_Value != value)
                {
                    if (_Direction == ParameterDirection.FromConnection)
                    {
                        return;
                    }

                    if (Locked == true)
                    {
                        throw new ConnectionException("Connection is locked ; Parameter value can't be changed");
                    }

                    // Activation values are stored lower-cased, so "True" becomes "true"; a null
                    // value here throws NullReferenceException.
                    if (_Type == "Activation")
                    {
                        _Value = value.ToLowerInvariant();
                    }
                    else
                    {
                        _Value = value;
                    }

                    // Selection parameters are checked against ValueList here even when a
                    // WhenValueSet override skips the base check.
                    if (_Type == "Selection")
                    {
                        ChecksValueAgainstList();
                    }

                    WhenValueSet();

                    // Handlers see the already stored value and the refreshed error flag.
                    if (OnConnectionParameterValueChanged != null)
                        OnConnectionParameterValueChanged(this);
                }
            }
        }

        /// <summary>
        /// Stores the value directly, bypassing the read-only, lock and direction checks, list
        /// validation and all events.
        /// </summary>
        internal string InternalSetValue
        {
            set
            {
                _Value = value;
            }
        }

        internal bool ImpactConnectionStatus
        {
            get { return _ImpactConnectionStatus; }
        }

        /// <summary>
        /// Lets a subclass keep the parameter locked whatever the internal _Locked setting is.
        /// </summary>
        protected bool ForceLock
        {
            get { return _ForceLock; }

            set
            {
                if (_ForceLock != value)
                {
                    bool _PreviousValue = _ForceLock;
                    _ForceLock = value;
                    if (!_Locked)
                    {
                        //when locked force lock couldn't be changed, so don't fire settings changed
                        if (OnConnectionParameterSettingsChanged != null)
                            OnConnectionParameterSettingsChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike most setters here, this one raises no event.
        /// </summary>
        public bool IsConnectionIdentifier
        {
            get { return _IsConnectionIdentifier; }
            protected set { _IsConnectionIdentifier = value; }
        }

        public string DefaultValue
        {
            get { return _DefaultValue; }
            protected set
            {
                if (_DefaultValue != value)
                {
                    _DefaultValue = value;
                    HasBeenModified();
                }
            }
        }

        public bool ParameterValueInError
        {
            get { return _ParameterValueInError; }
            protected set
            {
                if (_ParameterValueInError != value)
                {
                    _ParameterValueInError = value;
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// The check runs only when a different array reference is assigned: it re-checks the
        /// current value, then raises the settings event. Mutating the existing array does neither.
        /// </summary>
        public string[] ValueList
        {
            get { return _ValueList; }
            protected set
            {
                if (_ValueList != value)
                {
                    _ValueList = value;
                    ChecksValueAgainstList();
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Raises its own event rather than the settings event.
        /// </summary>
        public bool ReadOnly
        {
            get { return _ReadOnly; }
            protected set
            {
                if (_ReadOnly != value)
                {
                    _ReadOnly = value;
                    if (OnConnectionParameterReadOnlyChanged != null)
                        OnConnectionParameterReadOnlyChanged(this);
                }
            }
        }

        public bool Private
        {
            get { return _Private; }
            protected set
            {
                if (_Private != value)
                {
                    _Private = value;
                    HasBeenModified();
                }
            }
        }

        public ParameterDirection Direction
        {
            get { return _Direction; }
            protected set
            {
                if (_Direction != value)
                {
                    _Direction = value;
                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Reads true when either the internal lock or ForceLock is set. The internal setter
        /// touches only _Locked and raises no event, so clearing it leaves a ForceLock in effect.
        /// </summary>
        public virtual bool Locked
        {
            internal set
            {
                _Locked = value;
            }
            get
            {
                return _Locked || ForceLock;
            }
        }

        /// <summary>
        /// Compares with another object of the same type
        /// </summary>
        /// <param name="Obj"></param>
        /// <returns></returns>
        /// <see cref="M:System.Object.Equals(System.Object)"/>
        public override bool Equals(object Obj)
        {
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // ConnectionParameter, even with identical fields.
            if (Obj == null)
                return false;

            if (GetType() != Obj.GetType())
                return false;

            var _ConnectionParameter = (ConnectionParameter)Obj;

            return Equals(_ConnectionParameter);
        }

        /// <summary>
        /// Check parameters
        /// </summary>
        /// <param name="OtherConnectionParameter"></param>
        /// <returns></returns>
        public bool Equals(ConnectionParameter OtherConnectionParameter)
        {
            // Compares name, type, mandatory flag, value, default, value list contents, direction,
            // private flag and identifier flag; label, read-only, lock state and error flag are
            // ignored. Name, Type, Value and DefaultValue are compared with instance Equals, so a
            // null in this instance throws NullReferenceException instead of returning false.
            if (OtherConnectionParameter == null)
            {
                return false;
            }

            if (!_Name.Equals(OtherConnectionParameter._Name))
            {
                return false;
            }

            if (!_Type.Equals(OtherConnectionParameter._Type))
            {
                return false;
            }

            if (!_Mandatory.Equals(OtherConnectionParameter._Mandatory))
            {
                return false;
            }

            if (!_Value.Equals(OtherConnectionParameter._Value))
            {
                return false;
            }

            if (!_DefaultValue.Equals(OtherConnectionParameter._DefaultValue))
            {
                return false;
            }

            // Two null lists match, and one null with one non-null fails. Otherwise elements are
            // compared in order, so {"a","b"} differs from {"b","a"}.
            if (!(_ValueList == null ? OtherConnectionParameter._ValueList == null : OtherConnectionParameter._ValueList != null && _ValueList.SequenceEqual(OtherConnectionParameter._ValueList)))
            {
                return false;
            }

            if (!_Direction.Equals(OtherConnectionParameter._Direction))
            {
                return false;
            }

            if (!_Private.Equals(OtherConnectionParameter._Private))
            {
                return false;
            }

            if (!_IsConnectionIdentifier.Equals(OtherConnectionParameter._IsConnectionIdentifier))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the inherited reference-based hash, not the fields Equals compares, so hash-based
        /// collections distinguish instances by reference.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies fields directly, raising no events and running no validation, and the ValueList
        /// array reference is shared. _ForceLock, _ReadOnly, _ParameterValueInError,
        /// _InternalValueSet and _Owner keep their current values.
        /// </summary>
        public void CloneFrom(ConnectionParameter OtherConnectionParameter)
        {
            _ImpactConnectionStatus = OtherConnectionParameter._ImpactConnectionStatus;
            _IsConnectionIdentifier = OtherConnectionParameter._IsConnectionIdentifier;
            _Direction = OtherConnectionParameter._Direction;
            _Name = OtherConnectionParameter._Name;
            _Label = OtherConnectionParameter._Label;
            _Mandatory = OtherConnectionParameter._Mandatory;
            _Private = OtherConnectionParameter._Private;
            _Type = OtherConnectionParameter._Type;
            _Value = OtherConnectionParameter._Value;
            _ValueList = OtherConnectionParameter._ValueList;
            _DefaultValue = OtherConnectionParameter._DefaultValue;
            _Locked = OtherConnectionParameter._Locked;
        }

        /// <summary>
        /// Hook run after a value change by the constructor, the Value setter and ForceValue; the
        /// base version only refreshes ParameterValueInError.
        /// </summary>
        protected virtual void WhenValueSet()
        {
            ChecksValueAgainstList();
        }

        /// <summary>
        /// Lets a subclass change the value while skipping the read-only, direction and lock checks
        /// and the Activation lower-casing. It still validates and raises the value-changed event
        /// when the value differs.
        /// </summary>
        protected void ForceValue(string Value)
        {
            if (_Value != Value)
            {
                _Value = Value;
                if (_Type == "Selection")
                {
                    ChecksValueAgainstList();
                }
                WhenValueSet();

                if (OnConnectionParameterValueChanged != null)
                    OnConnectionParameterValueChanged(this);
            }
        }

        private void HasBeenModified()
        {
            if (OnConnectionParameterSettingsChanged != null)
                OnConnectionParameterSettingsChanged(this);
        }

        /// <summary>
        /// With no ValueList, the error flag is left as it is. Otherwise it becomes true when the
        /// value is missing from the list, e.g. list {"A","B"} with value "C" gives true. Going
        /// through the ParameterValueInError setter raises the settings event when the flag
        /// changes.
        /// </summary>
        private void ChecksValueAgainstList()
        {
            if (_ValueList != null)
                ParameterValueInError = !_ValueList.Contains(_Value);
        }

        protected ConnectionParametersList Owner
        {
            get { return _Owner; }
        }

    }
}
