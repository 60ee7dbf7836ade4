/*
 * Models where a shared symbol lives and how a symbol-sharing format module is described.
 * SymbolAddress holds either a network address (Located), an UnlocatedAddress (named, or
 * base/offset/indirect offset), or both, and its setters create or drop the UnlocatedAddress to
 * keep the two parts consistent with LocatingType. Changes inside an UnlocatedAddress reach the
 * owner through an internal OnElementChanged event, which the owner relays to its own public
 * events. Unit is a value plus a power-of-ten scale. LinkFormatList raises events around every
 * change, and LinkFormat loads one module description from an encrypted, checksummed XML file,
 * which LoadFileDescription decrypts and then parses.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;

//! Namespace of Published DLL
namespace JaldeMex.SymbolSharing
{
    //! Adress Model for a given Symbol
    public class SymbolAddress : IDisposable
    {
        //! Intial Implementation
        public SymbolAddress()
        {
            // By default a newly created address will be able to be located
            _UnlocatedAddress = new UnlocatedAddress();

            // Subscribing here makes every edit of the unlocated part reach
            // WhenUnlocatedAddressChanged. Every path that drops or replaces _UnlocatedAddress
            // removes this handler first, so a discarded object no longer calls back into this
            // address.
            _UnlocatedAddress.OnElementChanged += new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
        
        }

        //! Constructor from Properties
        public SymbolAddress(LocatingType WithLocatedType, IndirectAccessMode TheIndirectAccess, string TheNetworkAddress, UnlocatedAddress TheUnlocatedAddress)
        {
            // The four values are stored directly, not through the property setters. No template
            // check, no clearing of the network part and no change event happens here, whatever
            // LocatingType is passed.
            _LocatedType = WithLocatedType;
            _Indirect = TheIndirectAccess;
            _NetworkAddress = TheNetworkAddress;
            _UnlocatedAddress = TheUnlocatedAddress; // It is the responsibility of the callerto keep consitency of data

            // TheUnlocatedAddress is dereferenced to attach the handler, so passing null throws
            // NullReferenceException here, even when WithLocatedType is Located.
            _UnlocatedAddress.OnElementChanged += new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
        
        }

   

    #region --- Properties ---

        //! Provided only for Backward compatibility with SES V1
        public bool IsLocated
        {
            // Both counts as located, so only UnLocated gives false.
            get { return _LocatedType == LocatingType.Located || _LocatedType == LocatingType.Both ; }
        }

        //! Set/Get the interpretation of Address (Located or Undefined/Notlocated)
        public LocatingType LocatedType
        {
            get
            {
                return _LocatedType;
            }

            set
            {
                // Assigning the current value returns at once: no sub-object is created or dropped
                // and no event fires.
                if (_LocatedType != value)
                {
                    // A template address accepts only UnLocated. Both and Located throw before any
                    // state is touched.
                    if (_UseAsTemplate && value != LocatingType.UnLocated)
                    {
                        throw new SymbolsSharingException("A Field address can't be Located");
                    }

                    LocatingType OldValue = _LocatedType;

                    // The old type decides what happens to the unlocated part. Located to
                    // UnLocated or Both creates a fresh empty one. UnLocated or Both to Located
                    // drops it. UnLocated and Both switching between each other keep the same
                    // object.
                    switch (OldValue)
                    {
                        // When leaving Located there is no unlocated part to keep, so a new empty
                        // one is built and subscribed.
                        case LocatingType.Located:
                            // We need to create the unlocated Stuff
                            _UnlocatedAddress = new UnlocatedAddress();
                            _UnlocatedAddress.OnElementChanged += new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
                            break;

                        case LocatingType.UnLocated:
                        case LocatingType.Both:
                            // Moving between UnLocated and Both keeps the same UnlocatedAddress,
                            // so its name and base/offset survive.
                            if (value == LocatingType.Located)
                            {
                                // We need to clear the Unlocated stuff
                                _UnlocatedAddress.OnElementChanged -= new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
                                // After this, UnlocatedAddress returns null. A reference a caller
                                // fetched earlier still exists, but its edits no longer raise
                                // events on this address.
                                _UnlocatedAddress = null;

                            }
                            break;

                        default:
                            System.Diagnostics.Debug.Assert(false); // should not occured
                            break;
                    }

                    // _LocatedType still holds the old type at this point. The network string is
                    // erased only when going from Located or Both to UnLocated. Located to Both,
                    // and UnLocated to Both, keep it.
                    if ((_LocatedType == LocatingType.Both || _LocatedType == LocatingType.Located))
                    {
                        if (value == LocatingType.UnLocated)
                        {
                            // Erase Network part
                            _NetworkAddress = string.Empty;
                        }
                    }


                    // The field is set before the events fire, so handlers see the new type.
                    // OnElementChanged fires first, then OnLocatedChanged.
                    _LocatedType = value;
                    if (OnElementChanged != null)
                    {
                        OnElementChanged();
                    }

                    if (OnLocatedChanged != null)
                    {
                        OnLocatedChanged(this);
                    }
                }
            }
        }

        //! Set/Get the indirect access mode for Address
        public IndirectAccessMode Indirect
        {
            get
            {
                return _Indirect;
            }

            set
            {
                // Indirect has no template restriction and does not touch the network or unlocated
                // parts. Only the two events depend on it.
                if (_Indirect != value)
                {
                    _Indirect = value;
                    if (OnElementChanged != null)
                    {
                        OnElementChanged();
                    }

                    if (OnIndirectModeChanged != null)
                    {
                        OnIndirectModeChanged(this);
                    }
                }
            }
        }

        //! Set/Get the Network Address associated to the address
        /// \note Setting a network address on a SymbolAddress changes its LocatingType to Located (if not empty or null) or UnLocated (if Empty, null, or null adress for a Located)
        public string NetworkAddress
        {
            get
            {
                return _NetworkAddress;
            }

            set
            {
                // The string comparison is by content, so null and string.Empty count as different
                // values and both lead into the branches below.
                if (_NetworkAddress != value)
                {
                    LocatingType OldType = _LocatedType;
                    // Any non-empty string takes the locating branch. Null or empty takes the
                    // clearing branch.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Set as NetworkAddress
                        if (_UseAsTemplate)
                        {
                            // A template can never hold a network address. The exception is thrown
                            // before anything changes.
                            throw new SymbolsSharingException("Network Address can't be set for a Field");
                        }

                        // Only UnLocated is switched, to Located, and its unlocated part is
                        // dropped. A Both address stays Both and keeps its unlocated part
                        // alongside the new string.
                        if (_LocatedType == LocatingType.UnLocated)
                        {
                            _UnlocatedAddress.OnElementChanged -= new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
                            _UnlocatedAddress = null;
                            _LocatedType = LocatingType.Located;
                        }

                        _NetworkAddress = value;

                        if (OnElementChanged != null)
                        {
                            OnElementChanged();
                        }
                        // OldType was captured before the switch. OnLocatedChanged therefore fires
                        // only for UnLocated to Located, while OnNetworkAddressChanged fires for
                        // every non-empty change.
                        if (OldType != _LocatedType)
                        {
                            // Located Changed
                            if (OnLocatedChanged != null)
                            {
                                OnLocatedChanged(this);
                            }
                        }

                        if (OnNetworkAddressChanged != null)
                        {
                            OnNetworkAddressChanged(this);
                        }
                    }
                    else
                    {
                        // Clearing matters only for Located or Both, which become UnLocated. On an
                        // UnLocated address the new null or empty value is not stored and no event
                        // fires, so setting null over "" leaves "" in place.
                        if (_LocatedType == LocatingType.Both || _LocatedType == LocatingType.Located)
                        {
                            // Become Unlocated - this cause a SymbolAddress internal logic reset
                            _LocatedType = LocatingType.UnLocated;
                            // A Both address already has an unlocated part and keeps it. A Located
                            // one gets a fresh empty one.
                            if (_UnlocatedAddress == null)
                            {
                                _UnlocatedAddress = new UnlocatedAddress();
                                _UnlocatedAddress.OnElementChanged += new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
                            }

                            // Update network address only if SymbolAddress can car about it
                            _NetworkAddress = value;

                            // The clearing path raises OnElementChanged and OnLocatedChanged but
                            // never OnNetworkAddressChanged.
                            if (OnElementChanged != null)
                            {
                                OnElementChanged();
                            }
                            if (OnLocatedChanged != null)
                            {
                                OnLocatedChanged(this);
                            }
                        }
                    }
                }
            }
        }

        //! Get the UnloacatedAddress
        /// \note returns null if LocatingType is Located. And the Address object may be invalid after address model change.
        public UnlocatedAddress UnlocatedAddress
        {
            // This returns the live object, not a copy. Any type change that creates or drops the
            // unlocated part replaces this reference.
            get { return _UnlocatedAddress; }
        }

    #endregion

    #region --- Overrides ---

        //! Implements IDisposable interface
        /// \note Once SymbolAdress is disposed it can't be used anymore
        public void Dispose()
        {
            // Detaching the handler releases the unlocated part's reference back to this address.
            // Afterwards UnlocatedAddress is null and the network part and events are left as they
            // were.
            if (_UnlocatedAddress != null)
            {
                _UnlocatedAddress.OnElementChanged -= new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
                _UnlocatedAddress = null;
            }
        }

        //! Overrides the Hashcode implementation
        public override int GetHashCode()
        {
            // Compute its own HashCode

            int aRes = base.GetHashCode(); // Default one
     
            // The result starts from the object's default hash. Depending on the type, it XORs in
            // the network string's hash with bit 30 forced on (1 << 30 = 1073741824), the
            // unlocated part's hash, or both for Both. Empty strings and a null unlocated part add
            // nothing.
            switch (_LocatedType)
            {
                case LocatingType.Located :
                    if (!string.IsNullOrEmpty(_NetworkAddress))
                    {
                        // we use 30th bit now as the base hash value has a pretty uniform distribution (above 8K +-500) 
                        aRes ^= (1 << 30) | _NetworkAddress.GetHashCode();
                    }
                    break;

                case LocatingType.UnLocated :
                    if (_UnlocatedAddress != null)
                    {
                        aRes ^= _UnlocatedAddress.GetHashCode();
                    }
                    break;

                case LocatingType.Both :
                    if (!string.IsNullOrEmpty(_NetworkAddress))
                    {
                        aRes ^= (1 << 30) | _NetworkAddress.GetHashCode();
                    }

                    if (_UnlocatedAddress != null)
                    {
                        aRes ^= _UnlocatedAddress.GetHashCode();
                    }
                    break;
            }

            return aRes;
        }

        //! Compare for equality
        public bool Equals(SymbolAddress With)
        {
            if (With != null)
            {
                // Type, indirect mode and network string must all match, and the string comparison
                // is ordinal by content.
                bool Equal = _LocatedType == With._LocatedType
                           && _Indirect == With._Indirect
                           && _NetworkAddress == With._NetworkAddress;

                // The unlocated parts are compared only when this side has one.
                // UnlocatedAddress.Equals returns false when With's part is null.
                if (Equal && _UnlocatedAddress != null)
                {
                    Equal &= _UnlocatedAddress.Equals(With._UnlocatedAddress);
                }

                return Equal;
            }

            return false;
        }

        //! Special writer for the SCU Gross data
        public override string ToString()
        {
            string aRes = string.Empty;

            // Any mode other than Direct prefixes its enum name and "|"; a Direct address has no
            // prefix.
            if (_Indirect != IndirectAccessMode.Direct)
            {
                aRes = _Indirect.ToString() + "|";
            }
            // Located gives the network string, or "Located!" when it is empty. UnLocated gives
            // either the base/offset triple or the name. Both gives "network/" followed by the
            // same unlocated text.
            switch (_LocatedType)
            {
                case LocatingType.Located:
                    if (string.IsNullOrEmpty(_NetworkAddress))
                    {
                        return aRes + "Located!";
                    }

                    return aRes +  _NetworkAddress;

              
                case LocatingType.UnLocated:
                    // With InternalAddressing, Base 2, Offset 5 and IndirectOffset 1 give "base:2,
                    // Offset:5, IndirectOffset:1". Without it, only the name is written.
                    if (_UnlocatedAddress.InternalAddressing)
                    {
                            return aRes + "base:" + _UnlocatedAddress.Base.ToString()
                                         + ", Offset:" + _UnlocatedAddress.Offset.ToString()
                                         + ", IndirectOffset:" + _UnlocatedAddress.IndirectOffset.ToString();
                    }
                    else
                    {
                        return aRes + _UnlocatedAddress.Name;
                    }

               

                default: // Both
                    // Any type that is neither Located nor UnLocated falls here and is formatted
                    // as Both.
                    aRes = aRes + _NetworkAddress +"/";

                    if (_UnlocatedAddress.InternalAddressing)
                    {
                        return aRes +"base:" + _UnlocatedAddress.Base.ToString()
                                        + ", Offset:" + _UnlocatedAddress.Offset.ToString()
                                        + ", IndirectOffset:" + _UnlocatedAddress.IndirectOffset.ToString();
                    }
                    else
                    {
                        return aRes + _UnlocatedAddress.Name;
                    }
            }
        }
        
        //! Used by Factory when it has to clone another SymbolAddress
        /// \note do not directly copy the variable: assign to the values to use properties operations.
        /// If Dest is a LocatingType.Located, changing its address type to UnLocated will destroy all member
        /// of the network addressing... this is why we have to be carefull.
        /// \exception CloneOperationException if the new or old address type is invalid
        public void CloneFrom(SymbolAddress TheSource)
        {
            // The copy goes through the setters, and the order matters. Indirect first, then
            // NetworkAddress, which may switch this address to Located or UnLocated, then
            // LocatedType, which fixes up the unlocated part.
            Indirect = TheSource._Indirect;
            // If the source has a non-empty string and this address is UnLocated, it becomes
            // Located and loses its unlocated part. An empty source string turns a Located or Both
            // target into UnLocated. On a template target, a non-empty string throws
            // SymbolsSharingException.
            NetworkAddress = TheSource._NetworkAddress;
            // This settles the final type. For example, a Both source copied onto an UnLocated
            // target first becomes Located, then Both here, which creates a new empty unlocated
            // part.
            LocatedType = TheSource._LocatedType;
            if (_LocatedType == LocatingType.UnLocated || _LocatedType == LocatingType.Both)
            {
                // Normally the setters above already provide an unlocated part. This covers a
                // target whose part was removed, for example by Dispose.
                if (_UnlocatedAddress == null)
                {
                    _UnlocatedAddress = new UnlocatedAddress();
                    _UnlocatedAddress.OnElementChanged += new InternalSubElementEventHandler(WhenUnlocatedAddressChanged);
                }

                // This is checked only after the type and network string have been copied, so a
                // failing clone leaves the target partly updated.
                if (TheSource._UnlocatedAddress == null)
                {
                    throw new CloneOperationException("Source address has an invalid Unlocated Address");
                }

                // do not have to clone it as it is fully manipulated by it owner
                _UnlocatedAddress.Name = TheSource._UnlocatedAddress.Name;
                // InternalAddressing is copied after Name because a non-empty Name forces it to
                // false. Reversing the two lines would lose an internal-addressing source whose
                // Name is non-empty.
                _UnlocatedAddress.InternalAddressing = TheSource._UnlocatedAddress.InternalAddressing;
                // These setters write the raw fields without events and without forcing
                // InternalAddressing. Because they copy the source's Base and Offset getters, the
                // values are 0 whenever the source is not in internal addressing.
                _UnlocatedAddress.SetBaseForInternalAddressing(TheSource._UnlocatedAddress.Base);
                _UnlocatedAddress.SetOffSetForInternalAddressing(TheSource._UnlocatedAddress.Offset);
                // IndirectOffset goes through its property, so it fires the element-changed event
                // when the value differs.
                _UnlocatedAddress.IndirectOffset = TheSource._UnlocatedAddress.IndirectOffset; // do not check if we are not in Internal addressing mode

            }
         }
    #endregion

    #region --- Events ---

        //! Implementation of OnLocatedChanged
        public event AddressEventHandler OnLocatedChanged;

        //! Implementation of OnIndirectModeChanged
        public event AddressEventHandler OnIndirectModeChanged; 

        //! Implementation of OnNetworkAddressChanged
        public  event AddressEventHandler OnNetworkAddressChanged;

        //! Implementation of OnUnlocatedAddressChanged
        public event AddressEventHandler OnUnlocatedAddressChanged;
    #endregion

        //! Indicates whether this instance states for a gross data definition for a StructDefinition
        public bool UseAsTemplate
        {
            get { return _UseAsTemplate; }
            // The flag only gates later assignments to LocatedType and NetworkAddress. Turning it
            // on does not change an address that is already Located.
            set { _UseAsTemplate = value; }
        }

        /// <summary>
        /// Produces an independent copy by writing fields directly, so no setter rule runs and no
        /// event fires on either object. Handlers attached to this address are not carried over,
        /// and neither is UseAsTemplate.
        /// </summary>
        internal SymbolAddress Clone()
        {
            SymbolAddress Copy = new SymbolAddress();
            Copy._Indirect = _Indirect;
            Copy._LocatedType = _LocatedType;
            Copy._NetworkAddress = _NetworkAddress;
            // For UnLocated or Both, the copy gets a new UnlocatedAddress instead of sharing this
            // one, so later edits to one do not affect the other.
            if (_LocatedType == LocatingType.UnLocated || _LocatedType == LocatingType.Both)
            {
                Copy._UnlocatedAddress = new UnlocatedAddress();
                Copy._UnlocatedAddress.Name = _UnlocatedAddress.Name;
                Copy._UnlocatedAddress.InternalAddressing = _UnlocatedAddress.InternalAddressing;
                uint aBase, aOffset, aIndirectOffset;
                // The raw triple is read and written instead of using the Base and Offset getters,
                // so values hidden while InternalAddressing is false are still copied.
                _UnlocatedAddress.RetriveInternalAddressingData(out aBase, out aOffset, out aIndirectOffset);
                Copy._UnlocatedAddress.StoreInternalAddressingData(aBase, aOffset, aIndirectOffset);
                // The handler is bound to Copy's method, so changes in the copied unlocated part
                // raise events on the copy, not on this address.
                Copy._UnlocatedAddress.OnElementChanged += new InternalSubElementEventHandler(Copy.WhenUnlocatedAddressChanged);
            }

            return Copy;
        }

        //! internal event used to force Address Wrapper to flush the Unlocated DataGridView
        internal event  InternalSubElementEventHandler OnElementChanged;

    #region --- Privates ----

        //! callback for Unlocated value changed
        private void WhenUnlocatedAddressChanged()
        {
            // A change inside the unlocated part raises the public OnUnlocatedAddressChanged with
            // this address as sender first, then the internal OnElementChanged.
            if (OnUnlocatedAddressChanged != null)
            {
                OnUnlocatedAddressChanged(this);
            }

            // We also fire the container event
            if (OnElementChanged != null)
            {
                OnElementChanged();
            }

        }

    #endregion //privates

    #region --- Properties backend ---

        // All member properly initialized
        private bool _UseAsTemplate;                //!< True if the Address to be interpreted as a definition template of structured of DUTs
        /// <summary>
        /// The default type is UnLocated, which matches the parameterless constructor always
        /// creating an unlocated part.
        /// </summary>
        private LocatingType _LocatedType = LocatingType.UnLocated;  //!< Located / UnLocated / Ambigous(for compatibility)
        private IndirectAccessMode _Indirect;      //!< Physical / Indirect Setting
        private string _NetworkAddress = string.Empty; //!< Network Located address
        private UnlocatedAddress _UnlocatedAddress;//!< Unlocated address

        #endregion
    }

    //! Holds the Undefined Address Information
    public class UnlocatedAddress
    {
        //! Builds an empty UnlocatedAddress
        public UnlocatedAddress()
        {

        }

        #region --- Properties ---

        //! Gets Sets the Variable name
        /// \note Setting the variable name to non empty string causes InternalAddressing to become false
        public string Name
        {
            get { return _Name; }
            set 
            {
                // An identical value returns without an event.
                if (_Name != value)
                {
                    _Name = value;
                    // Only a non-empty name switches to name-based addressing. Setting null or ""
                    // leaves InternalAddressing as it was. The field is written directly, so only
                    // one event fires for both changes.
                    if (!string.IsNullOrEmpty(_Name))
                    {
                        // Name override Internal Addressing
                        _InternalAddressing = false;
                    }

                    if (OnElementChanged != null)
                    {
                        OnElementChanged();
                    }
                }
            }
        }

        //! Addressing mode
        /// \note Named Based or Direct Address
        public bool InternalAddressing
        {
            get { return _InternalAddressing; }
            set
            {
                // Toggling the mode does not touch Name, Base or Offset. It only changes which of
                // them the getters, Equals and ToString use.
                if (_InternalAddressing != value)
                {
                    _InternalAddressing = value;
                    if (OnElementChanged != null)
                    {
                        OnElementChanged();
                    }
                }
            }
        }

        //! Gets/Sets The Base part of Direct Address
        public uint Base
        {
            // In name mode the getter reports 0, but the stored _Base is kept and shows again when
            // internal addressing is switched back on.
            get { return _InternalAddressing ? _Base : 0; }
            set
            {
                if (_Base != value)
                {
                    _Base = value;
                    // Writing a new base switches the address to base/offset mode and clears the
                    // name. Both changes, and the value, are covered by the single event below.
                    if (!_InternalAddressing)
                    {
                        // We forced it
                        _InternalAddressing = true;
                        _Name = string.Empty;
                    }
                    if (OnElementChanged != null)
                    {
                        OnElementChanged();
                    }
                }
                else
                {
                    // Writing the current value still forces internal addressing, but it raises no
                    // event and leaves _Name untouched.
                    _InternalAddressing = true; // in case a call has been made for nothing, we still have to clear the Name and force the address
                }
            }
        }

        //! Gets/Sets The Offset part of Direct Address
        public uint Offset
        {
            // Works like Base: 0 is reported in name mode while the stored offset is kept.
            get { return _InternalAddressing ? _Offset : 0; }
            set
            {
                if (_Offset != value)
                {
                    _Offset = value;

                    if (!_InternalAddressing)
                    {
                        _InternalAddressing = true;
                        _Name = string.Empty;
                    }
                    if (OnElementChanged != null)
                    {
                        OnElementChanged();
                    }
                }
                else
                {
                    _InternalAddressing = true; // in case a call has been made for nothing, we still have to clear the Name and force the address
                }
            }
        }

        //! Gets/Sets the indirect Part of the SymbolAddress
        public uint IndirectOffset
        {
            // Unlike Base and Offset, IndirectOffset is returned as stored in either mode, and
            // setting it never changes the addressing mode.
            get { return _IndirectOffset; }
            set
            {
               
                if (_IndirectOffset != value)
                {
                    _IndirectOffset = value;

                    if (OnElementChanged != null)
                    {
                        OnElementChanged();
                    }
                }
            }
        }
        #endregion

        #region --- overrides ---
        //! Implements the Hascode
        public override int GetHashCode()
        {
            // Returns a default value if not initialized or enough information for a
            // valid key otherwise
            int aRes = 0;
            // The hash depends only on the active mode's data, consistent with Equals, so a hidden
            // name or base does not affect it.
            if (_InternalAddressing)
            {
               // For example, Base 2, Offset 5 and IndirectOffset 1 give 16777216 + 131072 + 5 + 1
               // = 16908294. The uint to int conversion and the additions are unchecked by
               // default, so large values wrap instead of throwing.
               aRes = (1 << 24) + (int)(_Base << 16) + (int)_Offset + (int)_IndirectOffset;
            }
            else
            {
                // A null name hashes to 0. An empty name hashes like any other string.
                if (_Name != null)
                {
                    aRes = _Name.GetHashCode();
                }

            }

            return aRes;
       }

        //! Overload of ToString()
        public override string ToString()
        {
            // Internal mode gives, for example, "2 : 5 : 1" from the raw fields. Name mode returns
            // _Name, which can be null.
            if (_InternalAddressing)
            {
                return _Base.ToString() + " : " + _Offset.ToString() + " : " + _IndirectOffset.ToString();
            }
            else
            {
                return _Name;
            }
        }

        //! Implements the Equals operator
        public bool Equals(UnlocatedAddress With)
        {
            if (With != null)
            {
                // The modes must match first. Then only the active mode's data is compared, so two
                // name-mode addresses with different hidden bases are still equal.
                bool Equal = _InternalAddressing == With._InternalAddressing;

                if (_InternalAddressing)
                {
                    // Compare the addresses
                    Equal &= _Base == With._Base && _Offset == With._Offset && _IndirectOffset == With._IndirectOffset;
                }
                else
                {
                    // Compare the names
                    Equal &= _Name == With._Name;
                }

                return Equal;
            }

            return false;
        }

        //! \cond DontDoDoc
        // PRIVATE METHODS
        internal void SetBaseForInternalAddressing(uint WithBase)
        {// for internal use of SDKEngine only
            // Raw write: no event and no switch of addressing mode, unlike the Base setter.
            _Base = WithBase;
        }

        public void SetOffSetForInternalAddressing(uint WithOffset)
        {// for internal use of SDKEngine only have to be public for access in Symbol.cs --> for internal X on SDK 2.4
            // Raw write of the offset, with no event and no change of addressing mode.
            _Offset = WithOffset;
        }

        //! Internal use only
        //  END OF PRIVATE METHODS
        
        //! \endcond
        
        //! Gets the offset only
        public uint GetOffSetForInternalAddressing()
        {// for internal use of SDKEngine only
            // Returns the stored offset even in name mode, where the Offset property would report
            // 0.
            return _Offset;
        }

        //! Store either Offset or Indirect offset
        public void StoreInternalAddressingData(uint WithBase, uint WithOffset, uint WithIndirectOffset)
        {
            // Writes all three raw fields at once without raising OnElementChanged or changing the
            // addressing mode.
            _Base = WithBase;
            _Offset = WithOffset;
            _IndirectOffset = WithIndirectOffset;
        }


        // Retreive Base, Offset and Indirect Offset
        public void RetriveInternalAddressingData(out uint WithBase, out uint WithOffset, out uint WithIndirectOffset)
        {
            // Reads the three raw fields whatever the addressing mode, which is how Clone copies
            // values the getters would hide.
            WithBase = _Base;
            WithOffset = _Offset;
            WithIndirectOffset = _IndirectOffset;
        }

        #endregion

        //! internal event used to force Address Wrapper to flush the Unlocated DataGridView ... or SymbolAddress container
        internal event InternalSubElementEventHandler OnElementChanged;

        // data

        private bool _InternalAddressing; //! If set to true, the base and offset address will be used else the Name will be considered
        private uint _Base; //! The direct address base
        private uint _Offset; //! The direct address offset
        private uint _IndirectOffset; //! The indirect offset
        private string _Name = string.Empty; //! The named address
    }

    //! Helper class for Manipulating Unit attachment
    [DebuggerDisplay("Unit = 10^{_UnitScaling}.{_Value}")]
    public sealed class Unit
    {
        //constructors
        //! Builds an empty Unit (use AsUnit to test if empty or not)
        public Unit()
        {

        }

        /// <summary>
        /// Stores both values without the null check the Value setter applies and without raising
        /// OnUnitChanged.
        /// </summary>
        public Unit(string WithValue, int WithUnitScaling)
        {
            _Value = WithValue;
            _UnitScaling = WithUnitScaling;
        }

        //! True if a Unit value is set
        public bool AsUnit
        {
            // An empty or null value counts as no unit, whatever UnitScaling holds.
            get { return (_Value != null && _Value != string.Empty) ; }
        }

        //! Gets or the unit value and conversion factor (Physical = Conversion * Factor) e.g. "S",-1 => "mS" 
        public string Value
        {
            get { return _Value; }
            set
            {
                // Null is rejected, but string.Empty is accepted and makes AsUnit false.
                if (value == null)
                {
                    throw new ArgumentNullException("Value", "Value cannot be null!");
                }

                // Only a real change fires OnUnitChanged.
                if (value != _Value)
                {
                    _Value = value;
                    if (OnUnitChanged != null)
                    {
                        OnUnitChanged();
                    }
                }
            }
        }

        //! Gets/Sets the Unit scaling factor
        public int UnitScaling
        {
            get { return _UnitScaling; }
            set
            {
                // As with Value, writing the current scale fires nothing.
                if (value != _UnitScaling)
                {
                    _UnitScaling = value;
                    if (OnUnitChanged != null)
                    {
                        OnUnitChanged();
                    }
                }
            }
        }

        //! Overload the hashcode
        public override int GetHashCode()
        {
            // XOR of both hashes, matching the two fields Equals compares. _Value is dereferenced,
            // so a null value would throw here.
            int aRes = _Value.GetHashCode() ^ _UnitScaling.GetHashCode();
            return aRes;
        }

        //! Implements the Equals operator
        public bool Equals(Unit With)
        {
            if (With != null)
            {
                // Value uses an ordinal string comparison, so "S" and "s" are different units.
                bool aRes  = _Value == With._Value
                             && _UnitScaling == With._UnitScaling;

                return aRes;
            }
            return false;
        }

        //! Overrides the Tostring
        public override string ToString()
        {
            // A zero scale returns the bare value. Otherwise, for example, "S" with -1 gives
            // "10^-1.S", and a value containing '-' or '.', such as "m.s" with 3, is parenthesised
            // as "10^3.(m.s)" so it cannot be read as part of the exponent.
            if (_UnitScaling != 0)
            {
                string aMantiss;
                if (_Value.IndexOfAny(new char[] { '-', '.' }) > -1)
                {
                    aMantiss = "(" + _Value + ")";
                }
                else
                {
                    aMantiss = _Value;
                }

                return "10^" + _UnitScaling.ToString() + "." + aMantiss;
            }
            else
            {
                return _Value;
            }
        }

        //! Simplified Clone Implementation
        public void CloneFrom(Unit Unit)
        {
            // The old values are captured before the copy, so at most one OnUnitChanged fires, and
            // only when the value or the scale actually differs.
            string OldValue = _Value;
            int OldScaling = _UnitScaling;

            _Value = Unit._Value;
            _UnitScaling = Unit._UnitScaling;

            // Compare the raisons for OnUnitChanged
            if (OldValue != _Value || OldScaling != _UnitScaling)
            {
                // OnUnitChanged
                if (OnUnitChanged != null)
                {
                    OnUnitChanged();
                }
            }
        }

        //! Creates a copy of the Unit
        internal Unit Clone()
        {
            // Field-level copy: the new Unit has no OnUnitChanged handlers and no event fires.
            Unit Copy = new Unit();
            Copy._UnitScaling = _UnitScaling;
            Copy._Value = _Value;

            return Copy;
        }

        #region --- privates ---

        /// <summary>
        /// Raised by Value, UnitScaling and CloneFrom whenever they change something.
        /// </summary>
        internal event InternalSubElementEventHandler OnUnitChanged;

        // data
        private int _UnitScaling; //!< Physical = Conversion * Factor
        /// <summary>
        /// Starts as empty, so a default Unit has AsUnit false and ToString returns "".
        /// </summary>
        private string _Value = string.Empty;    //!< e.g. "S" 


        #endregion
    }

    //! Typed Collection of LinkFormat Type
    public class LinkFormatList : List<LinkFormat>
    {
      
        //! Override the Item[] getter and setter management for filling the list
        /// \note The ID is managed by the SSMD
        public new LinkFormat this[int index]
        {
            // The getter is the List indexer. The hiding setter replaces an item in steps so that
            // listeners see a removal followed by an addition.
            get { return base[index]; }
            set
            {
                // A null replacement is rejected before the list or any listener is touched.
                if (value == null)
                {
                    throw new ArgumentNullException("LinkFormat value cannot be null!", "Index");
                }
                LinkFormat aTheOldItem = base[index];
                // OnLinkFormatRemoving fires while the old item is still in the list.
                // OnLinkFormatAdded fires after the new item is in place.
                RaiseOnLinkFormatRemovingEvent(aTheOldItem);

                base.Remove(aTheOldItem);
                base.Insert(index, value);
                RaiseOnLinkFormatAddedEvent(value);
            }
        }

        //! Get one or the other LinkFormat using its ID
        public LinkFormat GetByID(string WithID)
        {
            // Null, empty and whitespace-only IDs are refused. Lookup does not search this list;
            // it goes to UniqueIDGenerator's cache of loaded formats.
            if (string.IsNullOrWhiteSpace(WithID))
            {
                throw new SymbolsSharingException("Format ID cant be null or empty");
            }

            // SymbolsSharingException from the lookup is rethrown unchanged with its original
            // stack, and any other exception passes through untouched.
            try
            {
                return UniqueIDGenerator.GetLinkFormatAssociatedToID(WithID);
            }
            catch (SymbolsSharingException)
            {
                throw;
            }            
        }

        #region --- Privates---

        // Hide then List<LinkFormat> modificator or change the event raising if needed
        internal new void Add(LinkFormat Item)
        {
            // These members hide the List methods only when called through a LinkFormatList
            // reference. Calls through List<LinkFormat> or an interface reach the base methods and
            // raise no events.
            base.Add(Item);
            RaiseOnLinkFormatAddedEvent(Item);
        }

        internal new void AddRange(IEnumerable<LinkFormat> Collection)
        {
            // A range operation raises a single event with a null item, meaning "several items".
            // Handlers must accept null.
            base.AddRange(Collection);
            RaiseOnLinkFormatAddedEvent(null);
        }
        internal new void Insert(int Index, LinkFormat Item)
        {
            base.Insert(Index, Item);
            RaiseOnLinkFormatAddedEvent(Item);
        }
        internal new void InsertRange(int Index, IEnumerable<LinkFormat> Collection)
        {
            base.InsertRange(Index, Collection);
            RaiseOnLinkFormatAddedEvent(null);
        }

        internal new void Remove(LinkFormat TheItem)
        {

            // The removing event fires first so handlers still find the item in the list. It fires
            // even if the item is not present.
            RaiseOnLinkFormatRemovingEvent(TheItem);
            base.Remove(TheItem);
        }

        internal new void RemoveAt(int Index)
        {
            // The item is read before removal so the event can name it. An invalid index throws
            // here, before any event.
            LinkFormat aTheOldItem = base[Index];
            RaiseOnLinkFormatRemovingEvent(aTheOldItem);
            base.RemoveAt(Index);
        }

        internal new void RemoveRange(int Index, int Count)
        {
            // As with ranges on the add side, one event with a null item stands for all removed
            // items, and it fires before they are gone.
            RaiseOnLinkFormatRemovingEvent(null);
            base.RemoveRange(Index, Count);
        }
        internal new int RemoveAll(Predicate<LinkFormat> match)
        {
            // The event fires before the predicate is evaluated, so listeners are not told which
            // items matched, or whether any did.
            RaiseOnLinkFormatRemovingEvent(null);
            return base.RemoveAll(match);
        }

        internal new void Clear()
        {
            // One removing event per item, all while the list is still intact, then a single base
            // Clear.
            foreach (LinkFormat LinkFromatToRemove in this)
            {
                RaiseOnLinkFormatRemovingEvent(LinkFromatToRemove);
            }

            base.Clear();
        }

        internal void RemoveByID(string TheID)
        {
            // Null and empty get different exception types. A whitespace-only ID passes and simply
            // matches nothing.
            if (TheID == null)
            {
                throw new ArgumentNullException("TheID", "Parameter TheID cannot be null!");
            }
            if (TheID == string.Empty)
            {
                throw new ArgumentException("Parameter TheID cannot be empty String!", "TheID");
            }

            LinkFormat theLinkFormatToRemove = null;
            // Only the first format with a matching ID is removed. An unknown ID is silently
            // ignored.
            foreach (LinkFormat aLink in this)
            {
                if (aLink.ID == TheID)
                {
                    theLinkFormatToRemove = aLink;
                    break;
                }
            }

            if (theLinkFormatToRemove != null)
            {
                // This calls the hiding Remove above, so listeners receive the removing event for
                // the found format.
                this.Remove(theLinkFormatToRemove);
            }
        }

        #endregion

        #region "Events & Event handlers"

        // Event relative to internal modification of ModuleInformationList object... Fire consumer events
        //! Event Fired when a format is added
        internal event LinkFormatEventHandler OnLinkFormatAdded;
        //! Event Fire when a format is removed
        internal event LinkFormatEventHandler OnLinkFormatRemoving;

        // private central function to check and fire the events
        private void RaiseOnLinkFormatAddedEvent(LinkFormat TheItem)
        {
            // The sender is the list itself. The item is null for range operations.
            if (OnLinkFormatAdded != null)
            {
                OnLinkFormatAdded(this, TheItem);
            }
        }
        private void RaiseOnLinkFormatRemovingEvent(LinkFormat TheItem)
        {
            if (OnLinkFormatRemoving != null)
            {
                OnLinkFormatRemoving(this, TheItem);
            }
        }

        #endregion

    }

    //! Holder class for the file extension support
    public sealed class LinkFormat : IDisposable
    {
        /// Internal Default ctor needed because used by Serialization
        internal LinkFormat()
        {
            // Only the description is built here. All other data stays null or default until
            // LoadFileDescription fills it from the file.
            _ModuleDescription = new MultiLanguageString(10);
        }

        #region --- Properties ---
        //! Link Format identification
        public string ID
        {
            // Set only by LoadFileDescription, from the Module element's ID attribute, and
            // released again by Dispose.
            get { return _ID; }
        }

        internal string DllName
        {
            get { return _DllName; }
        }

        //! Defines the format Manufacturer
        public string Manufacturer
        {
            get { return _Manufacturer; }
        }

        //! Defines the file name definition for this SSMD file
        internal string XmlDescriptionFileName { get; set; }

        //! Name of the root class of the format
        /// \note This not related to a support Symbols file (not applicable)
        internal string RootClassName
        {
            get { return _RootClassName; }
        }

        //! Provided if the format can open file
        public bool SupportsFileConnection
        {
            get { return _SupportsFileConnection; }
        }

        //! True if the format used new Dynamic API
        public bool SupportsDynamicConnection
        {
            // Read from the Dynamic attribute of ModuleType: true only for the exact text "true".
            get { return _SupportsDynamicConnection; }
        }

        //! Subscriber / Publisher / Both
        public SymbolsFormatAccess FormatAccess { get; internal set; }

        //! True for Public SSMD, False for private ones
        public FormatVisibility Visibility { get; private set; }
        //! True if the Minimal required engine version includes the current engine version
        /// \note Private property for Engine usage
        internal bool IsCompatibleWithEngine
        {
            // Compares the engine version with the format's minimal version. A missing minimal
            // version records an internal error and reports the format as incompatible.
            get
            {
                if (string.IsNullOrEmpty(_MinimalEngineVersion))
                {
                    SymbolsSharingManager.SetInternalError(ErrorCodes.InvalidXmlModuleDescription, "Format " + _ID + ": Missing Compatible Version information");
                    return false;
                }
                string EngineCurrentVersion = SymbolsSharingManager.EngineVersion;

                // Full up the second part of version if needed (Eg : "2.1"->"2.1.0.0")
                int CurrentMainVersionSeparatorOffset = EngineCurrentVersion.IndexOf('.');

                int MinimalMainVersionSeparatorOffset = _MinimalEngineVersion.IndexOf('.');

                // Engine "10.2" against minimal "2.1" has its first dot at 2 against 1, so the
                // minimal becomes "02.1". This keeps the major parts the same length for the
                // string comparison used when parsing fails.
                if (CurrentMainVersionSeparatorOffset > MinimalMainVersionSeparatorOffset)
                {
                    // The padded value is stored back into the field, so later calls start from
                    // it. With the same engine version the dots then line up and no further
                    // padding happens.
                    _MinimalEngineVersion = _MinimalEngineVersion.Insert(0, "0"); //prepend "0" to format version
                }
                else
                    if (CurrentMainVersionSeparatorOffset < MinimalMainVersionSeparatorOffset)
                    {
                        EngineCurrentVersion = EngineCurrentVersion.Insert(0, "0"); //prepend "0" to engine version
                    }

                System.Version aCurrentVersion, aMinimalVersion;
                // When both strings parse as System.Version, the comparison is numeric. Leading
                // zeros do not matter, so "02.1" parses as 2.1 and 10.2 >= 2.1 is true.
                if (System.Version.TryParse(EngineCurrentVersion, out aCurrentVersion) && System.Version.TryParse(_MinimalEngineVersion, out aMinimalVersion))
                {
                    return aCurrentVersion >= aMinimalVersion;
                }

                // If either string fails to parse, the result falls back to string.CompareTo. That
                // comparison is culture-sensitive and compares text, not numbers.
                return (EngineCurrentVersion.CompareTo(_MinimalEngineVersion) >= 0);
            }
        }

        //! Maintain a list of extension supported
        public List<FileSupportInformation> ListOfFileSupportInformation
        {
            // Null unless the file declares file support. LoadFileDescription builds it only in
            // that case, and Dispose sets it to null again.
            get { return _ListOfFileSupportInformation; }
        }


        //! List of Network address/alias for the format
        public SortedList NetworkAliasList
        {
            get { return _NetworkAliasList; }
        }

        //! List of Equipment Filters to apply on the format symbols
        public SortedList EquipmentFiltersList
        {
            get { return _EquipmentFiltersList; }
        }

        public MultiLanguageString ModuleDescription
        {
            get { return _ModuleDescription; }
        }

        // format version
        public string Version
        {
            get { return _Version; }
        }
       
        // Debug Parameters (propagated using setParameterValue)
        public string ModuleParameters
        {
            get { return _ModuleParameters; }
        }

        // Internal Infos
        public string InternalAdds
        {
            get { return _InternalAdds; }
        }

        // Log level
        public IntensiveLogLevel FormatLogLevel
        {
            get { return _FormatLogLevel; }
        }

        // no longer used but providd for backward compatability
        public bool UseGuid
        {
            // Always true, whatever the description file contains.
            get { return true; }
        }

        #endregion

        #region --- Overrides ---

        //! Implements the Dispose()
        public void Dispose()
        {
            // Each collection is cleared and dropped, so the properties return null afterwards.
            // The description is disposed but keeps its reference.
            if (_ListOfFileSupportInformation != null)
            {
                _ListOfFileSupportInformation.Clear();
                _ListOfFileSupportInformation = null;
            }
            if (_EquipmentFiltersList != null)
            {
                _EquipmentFiltersList.Clear();
                _EquipmentFiltersList = null;
            }
            _ModuleDescription.Dispose();
            if (_NetworkAliasList != null)
            {
                _NetworkAliasList.Clear();
                _NetworkAliasList = null;
            }

            // Releases the ID that LoadFileDescription cached, so GetByID no longer finds this
            // format.
            UniqueIDGenerator.ReleaseLinkFormatID(_ID);
        }

        //! Override the ToString()
        public override string ToString()
        {
            string aDescr;
            // Tries the current UI culture first, then "en-GB", then whatever value the
            // description holds first. The result reads like "ID : text".
            aDescr = _ModuleDescription.ToString(CultureInfo.CurrentUICulture);
            if (string.IsNullOrEmpty(aDescr))
            {
                aDescr = _ModuleDescription["en-GB"];
                if (string.IsNullOrEmpty(aDescr))
                {
                    aDescr = _ModuleDescription.FirstValue;
                }
            }
            return _ID + " : " + aDescr;
        }
        #endregion
        //! \cond DontDoDoc
        // Internal function
        public bool IsAssemblyIsThisFormat(string AssemblyCandicateName)
        {
            // Exact, case-sensitive match against the File attribute read from the description.
            return (AssemblyCandicateName == _DllName);
        }

        /// <summary>
        /// Decrypts the description file, then reads its elements into the fields. Returns false
        /// when the decrypted root has an unexpected name, or when any other exception occurs,
        /// which is also recorded. Only InvalidOperationException escapes, wrapped in
        /// SymbolsSharingException.
        /// </summary>
        internal bool LoadFileDescription() //! Load the Xml Module Custom Description from an SSMD file 
        {
            bool aRes = true;

            XmlDocument aXmlFileDocument = null;
            try
            {
                // Returns the decrypted document, whose root is the SymbolsSharingModuleDefinition
                // element with the plain description inside. Checksum or decryption failures throw
                // and land in the generic catch.
                aXmlFileDocument = DecriptConfigurationFileContent();

                XmlElement Root = aXmlFileDocument.DocumentElement;

                // A successful decryption whose root has another name is treated as a non-matching
                // file: false is returned without recording an error.
                if (Root.Name == "SymbolsSharingModuleDefinition")
                {
                    XmlNode aXmlNode;

                    aXmlNode = Root.SelectSingleNode("Module");
                    _ID = aXmlNode.Attributes["ID"].Value;
                    // The ID is registered with UniqueIDGenerator before the remaining attributes
                    // are read, so GetByID can already find this object while the rest is still
                    // being loaded.
                    UniqueIDGenerator.CacheLinkFormatID(_ID, this);

                    _DllName = aXmlNode.Attributes["File"].Value;
                    _RootClassName = aXmlNode.Attributes["Class"].Value;
                    // Mandatory attributes: a missing one yields a null attribute, whose Value
                    // access throws NullReferenceException, and the file is reported as invalid.
                    _MinimalEngineVersion = aXmlNode.Attributes["MinimalEngineVersion"].Value;

                    aXmlNode = Root.SelectSingleNode("Manufacturer");
                    _Manufacturer = aXmlNode.Attributes["Name"].Value;

                    FormatVisibility aTheVisilibility;
                    // Scope is read from the Manufacturer element. A value that does not parse as
                    // FormatVisibility falls back to Private.
                    if (Enum.TryParse(aXmlNode.Attributes["Scope"].Value, out aTheVisilibility))
                    {
                        Visibility = aTheVisilibility;
                    }
                    else
                    {
                        Visibility = FormatVisibility.Private;
                    }

                    // Each DescriptionValue adds one text under its lang attribute.
                    XmlNodeList aXmlNodeList = Root.SelectNodes("Description/DescriptionValue");
                    foreach (XmlNode aNode in aXmlNodeList)
                    {
                        _ModuleDescription.AddString(aNode.InnerText, aNode.Attributes["lang"].Value);
                    }

                    aXmlNode = Root.SelectSingleNode("ModuleType");
                    _Version = aXmlNode.Attributes["Version"].Value;
                    // Flags are true only for the exact text "true", so "True" or "1" read as
                    // false.
                    _SupportsFileConnection = (aXmlNode.Attributes["FileSupport"].Value == "true");
                    _SupportsDynamicConnection = (aXmlNode.Attributes["Dynamic"].Value == "true");

                    // Access is built from two flags: subscriber only, publisher only, or
                    // SubscriberPublisher when both are "true". If neither is set, FormatAccess
                    // keeps its default value.
                    if (aXmlNode.Attributes["IsSubscriber"].Value == "true")
                    {
                        FormatAccess = SymbolsFormatAccess.Subscriber;
                    }
                    if (aXmlNode.Attributes["IsPublisher"].Value == "true")
                    {
                        // Eventually add the Publisher Access
                        if (FormatAccess == SymbolsFormatAccess.Subscriber)
                        {
                            FormatAccess = SymbolsFormatAccess.SubscriberPublisher;
                        }
                        else
                        {
                            FormatAccess = SymbolsFormatAccess.Publisher;
                        }
                    }


                    // File descriptions are read only when FileSupport is "true". Otherwise the
                    // list stays null.
                    if (_SupportsFileConnection)
                    {
                        aXmlNodeList = Root.SelectNodes("FileSupport/FileDescription");

                        // Get the list of supported extension
                        _ListOfFileSupportInformation = new List<FileSupportInformation>();
                        // Extensions are indexed in document order, so three FileDescription nodes
                        // get FileExtensionIndex 0, 1 and 2.
                        uint aFilterIndex = 0;
                        foreach (XmlNode SupportNode in aXmlNodeList)
                        {
                            FileSupportInformation aOpenFileFilter = new FileSupportInformation(SupportNode.Attributes["Extension"].Value);
                            foreach (XmlNode aDescNode in SupportNode.SelectNodes("FileDescriptionValue"))
                            {
                                aOpenFileFilter.FileOpenFilterText.AddString(aDescNode.InnerXml, aDescNode.Attributes["lang"].Value);
                            }

                            aOpenFileFilter.Owner = this;
                            aOpenFileFilter.FileExtensionIndex = (int)aFilterIndex;
                            aFilterIndex++; // for init of next extension index
                            _ListOfFileSupportInformation.Add(aOpenFileFilter);

                        }

                    }

                    // Get The list of Equipement filters
                    _EquipmentFiltersList = new SortedList();
                    aXmlNodeList = Root.SelectNodes("Manufacturer/EquipmentFilter");
                    if (aXmlNodeList.Count > 0)
                    {
                        foreach (XmlNode aFilterNode in aXmlNodeList)
                        {
                            // Keyed by the filter name. A duplicate name makes SortedList.Add
                            // throw ArgumentException, which fails the whole load.
                            _EquipmentFiltersList.Add(aFilterNode.Attributes["Name"].Value, aFilterNode.Attributes["Name"].Value);
                        }

                    }


                    // The alias list is always created, possibly empty. It maps each Internal name
                    // to its Alias, and a duplicate Internal name also fails the load.
                    _NetworkAliasList = new SortedList();
                    aXmlNodeList = Root.SelectNodes("DefinitionAliases/NetworkNaming/NetworkUIName");
                    if (aXmlNodeList.Count > 0)
                    {
                        foreach (XmlNode aNetworkNode in aXmlNodeList)
                        {
                            // .. if the values change the Format will be marked as Unvaild .. 
                            _NetworkAliasList.Add(aNetworkNode.Attributes["Internal"].Value, aNetworkNode.Attributes["Alias"].Value);
                        }
                    }

                    aXmlNode = Root.SelectSingleNode("ModuleParameters");
                    if (aXmlNode != null)
                    {
                        // The inner XML of ModuleParameters is wrapped in a Parameters element, so
                        // the result is always a single-rooted fragment.
                        _ModuleParameters = "<Parameters>" + aXmlNode.InnerXml + "</Parameters>";

                        // Standard is the base level. Each IntensiveLog attribute that is present
                        // ORs in its flag; only presence counts, so StateChanges="false" still
                        // enables it.
                        _FormatLogLevel = IntensiveLogLevel.Standard;
                        aXmlNode = aXmlNode.SelectSingleNode("IntensiveLog");
                        if (aXmlNode != null)
                        {
                            _FormatLogLevel = IntensiveLogLevel.Standard;
                            var aXmlAttribute = aXmlNode.Attributes["StateChanges"];
                            if (aXmlAttribute != null)
                            {
                                _FormatLogLevel |= IntensiveLogLevel.StateChanges;
                            }
                            aXmlAttribute = aXmlNode.Attributes["ConnectionChange"];
                            if (aXmlAttribute != null)
                            {
                                _FormatLogLevel |= IntensiveLogLevel.ConnectionChange;
                            }
                            aXmlAttribute = aXmlNode.Attributes["LinkEvents"];
                            if (aXmlAttribute != null)
                            {
                                _FormatLogLevel |= IntensiveLogLevel.LinkEvents;
                            }
                            aXmlAttribute = aXmlNode.Attributes["Any"];
                            if (aXmlAttribute != null)
                            {
                                _FormatLogLevel |= IntensiveLogLevel.Any;
                            }
                            

                        }
                    }
                    else
                    {
                        // Without a ModuleParameters element, the parameters are an empty
                        // Parameters element and _FormatLogLevel keeps its default.
                        _ModuleParameters = "<Parameters/>";
                    }

                    aXmlNode = Root.SelectSingleNode("InternalAdds");
                    if (aXmlNode != null)
                    {
                        // Optional. When the element is missing, InternalAdds stays null.
                        _InternalAdds = aXmlNode.InnerText;
                    }
                }
                else
                {
                    aRes = false;
                }
            }

            catch (InvalidOperationException aOpException)
            {
                // InvalidOperationException is the only exception wrapped and rethrown rather than
                // recorded.
                throw new SymbolsSharingException("Format Configuration error :" + aOpException.Message);
            }
            catch (Exception aException)
            {
                // The recorded detail joins the file name, message and source with "|" separators.
                string aDetailMgt = Path.GetFileName(XmlDescriptionFileName);
                aDetailMgt += "|" + aException.Message;
                aDetailMgt += "|" + aException.Source;

                SymbolsSharingManager.SetInternalError(ErrorCodes.InvalidXmlModuleDescription, aDetailMgt);
                aRes = false;
            }
            finally
            {
                aXmlFileDocument = null;
            }
            
            return aRes;
        }

        /// <summary>
        /// Loads the file, checks the checksum in the root's "badle" attribute against the root's
        /// inner XML, then decrypts that content. The cipher text is placed into a fixed XML
        /// Encryption template declaring AES-256-CBC, and EncryptedXml decrypts it and swaps the
        /// plain XML in.
        /// </summary>
        XmlDocument DecriptConfigurationFileContent()
        {
            XmlDocument aRes = new XmlDocument();
            // With no resolver, the document loads without fetching external resources.
            aRes.XmlResolver = null;
            // Whitespace is kept so InnerXml below has exactly the characters the checksum was
            // computed over.
            aRes.PreserveWhitespace = true;
            aRes.Load(XmlDescriptionFileName);

            XmlNode aTheRoot = aRes.DocumentElement;
            // The encrypted root must be SymbolsSharingModuleDefinition_E; anything else fails
            // with FileFormatException.
            if (aTheRoot.Name != "SymbolsSharingModuleDefinition_E")
            {
                throw new FileFormatException("File is not a valid Crypted SSMD");
            }

            string aTheCrcFromFile = null;
            // A missing attribute and a blank one are both reported as a missing checksum.
            XmlAttribute aCrcAttribute = aTheRoot.Attributes["badle"];
            if (aCrcAttribute != null)
            {
                aTheCrcFromFile = aCrcAttribute.Value;
                if (string.IsNullOrWhiteSpace(aTheCrcFromFile))
                {
                    throw new FileFormatException("CRC is missing for Crypted SSMD");
                }
            }
            else
            {
                throw new FileFormatException("CRC is missing for Crypted SSMD");
            }

            // The checksum covers the root's inner XML exactly as loaded, whitespace included.
            string aTheCryptedContent = aTheRoot.InnerXml;
            // checking CRC
            char[] aXmlCryptedContent = aTheCryptedContent.ToCharArray();
            string aSum="";
            int aSize = aTheCryptedContent.Length;
            int aSumAmount = 0;
            // Characters are taken in threes, and a trailing one or two are ignored. For "abc" the
            // step adds ((97 | 98) + 99) % 197 = (99 + 99) % 197 = 1. The total is compared as a
            // decimal string.
            for (int It = 0; It < aSize - 2; It += 3)
            {
                aSumAmount += ((aXmlCryptedContent[It + 0] | aXmlCryptedContent[It + 1]) + aXmlCryptedContent[It + 2]) % 197;
            }

            aSum = aSumAmount.ToString();

            // The comparison is ordinal, so "0012" would not match a computed "12".
            if (aSum != aTheCrcFromFile)
            {
                throw new FileFormatException("Invalid CRC- CRC not verified");
            }

            // Decrypting content
            XmlDocument aXmlDummyContainer = new XmlDocument();

            // The template gives EncryptedXml what it needs to know. It names AES-256-CBC as the
            // method, and its root element is the SymbolsSharingModuleDefinition that
            // LoadFileDescription expects once the plain data replaces EncryptedData.
            string aXmlBaseEncryptedDescr = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                "<SymbolsSharingModuleDefinition>" +
                                    "<EncryptedData Type=\"http://www.w3.org/2001/04/xmlenc#EncryptedKey\""
                                                   + " xmlns=\"http://www.w3.org/2001/04/xmlenc#\">" +
                                        "<EncryptionMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#aes256-cbc\" />" +
                                        "<CipherData>" +
                                          "<CipherValue/>" +
                                        "</CipherData>" +
                                    "</EncryptedData>" +
                                "</SymbolsSharingModuleDefinition>";

            aXmlDummyContainer.LoadXml(aXmlBaseEncryptedDescr);

            XmlNode aEncryptedDataNode = aXmlDummyContainer.GetElementsByTagName("CipherValue")[0];

            // The file's encrypted payload becomes the CipherValue content, which EncryptedData
            // reads as the cipher bytes.
            aEncryptedDataNode.InnerXml = aTheRoot.InnerXml;

            XmlElement aEncryptedDataElement = aXmlDummyContainer.GetElementsByTagName("EncryptedData")[0] as XmlElement;

            RijndaelManaged aDecryptionAgo = new RijndaelManaged();
            // The key is the static field shared by every LinkFormat. EncryptionMethod declares
            // AES-256, so the key length must match.
            aDecryptionAgo.Key = _ExpectedXmlSignatureKey;

            EncryptedData aEncData = new EncryptedData();
            aEncData.LoadXml(aEncryptedDataElement);

            // DecryptData uses the symmetric algorithm passed in, not a key lookup, so no key
            // resolution happens.
            EncryptedXml aTheXmlCryptoDecryptingMethod = new EncryptedXml();
            // very important to just grab the returning data and replace it yourself. in .net 4.0 there was a data replacer, but not on previous version
            byte[] data = aTheXmlCryptoDecryptingMethod.DecryptData(aEncData, aDecryptionAgo); // take some time: non blocking for others if called on ReadFileContent()
    
            // ReplaceData swaps the EncryptedData element for the decrypted XML, leaving the plain
            // description directly under the template's root.
            aTheXmlCryptoDecryptingMethod.ReplaceData(aEncryptedDataElement, data); // affect the farest node... data encoded in xml format

            aDecryptionAgo.Dispose(); //is it necessary? we want to reduce memory footprint...

            // Returns the template document, now holding the plain description, instead of the
            // loaded file.
            return aXmlDummyContainer;

        }

    // Data --------
    // Identification

    private string _ID;               //!< Indentification as declared in the file description "A4795556-1F88-45D0-8CC4-E1A6C2A9B0F9"

        private string _Manufacturer;    //!< Name of the equipment manufacturer
        private bool _SupportsFileConnection;   //!< True if the format support Symbols directly linked from data file
        /// <summary>
        /// Filled from ModuleType's Dynamic attribute during LoadFileDescription.
        /// </summary>
        private bool _SupportsDynamicConnection;
        private string _Version;          //!< File description Version
        private readonly MultiLanguageString _ModuleDescription; //!< Link Format Textual description
        
        private string _DllName;            //!< Name of the assembly file that contains this link format
        
        private string _RootClassName;      //!< Name of the class that implement IFormatConnector

        /// <summary>
        /// Read from the Module element. IsCompatibleWithEngine may rewrite it with a leading "0".
        /// </summary>
        private string _MinimalEngineVersion; //!< Compatible version info
        private List<FileSupportInformation> _ListOfFileSupportInformation; //!< List of file extensions supported and their associated filters strings
        private SortedList _EquipmentFiltersList; //!< List of Equipement filters
        private string _ModuleParameters; //!< XML Module parameters section
        private string _InternalAdds; //!< XML ModuleCustomData section
        private SortedList _NetworkAliasList; //!< List of Network Address Alias
        private IntensiveLogLevel _FormatLogLevel;  //!< Intensive log setting :StateChanges, ConnectionChange or LinkEvents;

        /// <summary>
        /// Used only as the decryption key in DecriptConfigurationFileContent. It is static and
        /// readonly, so every format file must be encrypted with this same key.
        /// </summary>
        private static readonly byte[] _ExpectedXmlSignatureKey = new byte[] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    }

}
