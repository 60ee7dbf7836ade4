/*
 * Holds up to seven separate extension implementations for one item, one slot per
 * IItemExtensionType kind, and answers GetExtensionFor with the slot for a single kind. Slots are
 * filled in three ways: SetExtensionImplementation installs a caller-built single-kind
 * implementation, CloneFrom copies every kind present in another extension, and the FromSerializer
 * overloads load data. Missing slots are created through
 * ItemExtensionProvider.CreatesIItemExtension with this provider's Owner. The inherited
 * _SupportedExtension mask records which kinds are advertised; it starts at value plus object
 * properties with an owner and at NoExtension without one.
 */
using System;
using System.Xml;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// A new Class that enables multiple extension piling in an extension tree.
    /// </summary>
    public class MultiExtensionProvider:ItemExtensionBase
    {
        #region private data
        /// <summary>
        /// IItemExtension for Value
        /// </summary>
        private IValueProvider _ValueProvider;
        /// <summary>
        /// One slot per extension kind; each stays null until set, cloned or deserialized, and
        /// GetExtensionFor returns it as it is, null included.
        /// </summary>
        private IObjectPropertiesExtension _ObjectPropertiesExtensionProvider;
        private IMappingReferenceExtension _MappingReferenceProvider;
        private IRemoteControlExtension _RemoteControleProvider;
        private IRemoteFeedbackExtension _RemoteFeedBackProvider;
        /// <summary>
        /// The user and reserved slots have no dedicated interface, so any IItemExtension fits
        /// them.
        /// </summary>
        private IItemExtension _UserProvider;
        private IItemExtension _ReservedProvider;

        #endregion private data
        #region constructor
        public MultiExtensionProvider()
            : base()
        {
            // Without an owner no kind is advertised until CloneFrom or SetExtensionImplementation
            // adds one.
            _SupportedExtension = IItemExtensionType.NoExtension;
        }
        public MultiExtensionProvider(IItemCommonProperties WithOwner)
            : base(WithOwner)
        {
            // Both kinds are advertised from the start while their slots are still null, so
            // GetExtensionFor on either returns null until a slot is filled.
            _SupportedExtension = IItemExtensionType.ValueExtension | IItemExtensionType.ObjectPropertiesExtension;
        }
        #endregion constructor

        #region Overrided methods

        /// <summary>
        /// Looks up by exact value, so a combined mask such as ValueExtension |
        /// ObjectPropertiesExtension matches no case and throws, as does NoExtension; a single kind
        /// whose slot is empty returns null rather than throwing.
        /// </summary>
        public sealed override IItemExtension GetExtensionFor(IItemExtensionType SupportedExtension)
        {
            switch (SupportedExtension)
            {
                case IItemExtensionType.ObjectPropertiesExtension:
                    return _ObjectPropertiesExtensionProvider;
                case IItemExtensionType.ValueExtension:
                    return _ValueProvider;
                case IItemExtensionType.MappingReferenceExtension:
                    return _MappingReferenceProvider;
                case IItemExtensionType.RemoteControlExtension:
                    return _RemoteControleProvider;
                case IItemExtensionType.RemoteFeedbackExtension:
                    return _RemoteFeedBackProvider;
                case IItemExtensionType.UserExtension:
                    return _UserProvider;
                case IItemExtensionType.ReservedExtension:
                    return _ReservedProvider;
                default:
                    throw new SymbolsSharingException(SupportedExtension.ToString() + " not supported by MultiExtensionProvider");
            }
        }

        public override void CloneFrom(IItemExtension Source)
        {
            if (Source == null)
            {
                throw new CloneOperationException("Source is null while cloning a MultiExtensionProvider IItemExtension");
            }
            // Each flag in the source mask is handled on its own. The slot is created through the
            // factory with this Owner only when it is empty, and an existing slot is reused and
            // overwritten by the clone. The kind is then added to this provider's supported mask.
            if ((Source.SupportedExtension & IItemExtensionType.ValueExtension) > 0)
            {
                if (_ValueProvider == null)
                {
                    _ValueProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ValueExtension, Owner) as IValueProvider;
                }
                // Each slot clones from the source's own slot for that kind, fetched through
                // GetExtensionFor, so a source that advertises a kind but returns null for it
                // passes null to this slot's CloneFrom.
                _ValueProvider.CloneFrom(Source.GetExtensionFor(IItemExtensionType.ValueExtension));
                // Take a source that advertises ValueExtension and RemoteControlExtension, cloned
                // into a provider whose value slot is set and whose remote control slot is empty:
                // the first slot is reused, the second is created, both flags are added, and the
                // other five slots and flags stay as they were.
                _SupportedExtension |= IItemExtensionType.ValueExtension;
            }
            if ((Source.SupportedExtension & IItemExtensionType.ObjectPropertiesExtension) > 0)
            {
                if (_ObjectPropertiesExtensionProvider == null)
                {
                    _ObjectPropertiesExtensionProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ObjectPropertiesExtension, Owner) as IObjectPropertiesExtension;
                }
                _ObjectPropertiesExtensionProvider.CloneFrom(Source.GetExtensionFor(IItemExtensionType.ObjectPropertiesExtension));
                _SupportedExtension |= IItemExtensionType.ObjectPropertiesExtension;
            }
            if ((Source.SupportedExtension & IItemExtensionType.RemoteControlExtension) > 0)
            {
                if (_RemoteControleProvider == null)
                {
                    _RemoteControleProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.RemoteControlExtension, Owner) as IRemoteControlExtension;
                }
                _RemoteControleProvider.CloneFrom(Source.GetExtensionFor(IItemExtensionType.RemoteControlExtension));
                _SupportedExtension |= IItemExtensionType.RemoteControlExtension;
            }
            if ((Source.SupportedExtension & IItemExtensionType.RemoteFeedbackExtension) > 0)
            {
                if (_RemoteFeedBackProvider == null)
                {
                    _RemoteFeedBackProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.RemoteFeedbackExtension, Owner) as IRemoteFeedbackExtension;
                }
                _RemoteFeedBackProvider.CloneFrom(Source.GetExtensionFor(IItemExtensionType.RemoteFeedbackExtension));
                _SupportedExtension |= IItemExtensionType.RemoteFeedbackExtension;
            }
            if ((Source.SupportedExtension & IItemExtensionType.MappingReferenceExtension) > 0)
            {
                if (_MappingReferenceProvider == null)
                {
                    _MappingReferenceProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.MappingReferenceExtension, Owner) as IMappingReferenceExtension;
                }
                _MappingReferenceProvider.CloneFrom(Source.GetExtensionFor(IItemExtensionType.MappingReferenceExtension));
                _SupportedExtension |= IItemExtensionType.MappingReferenceExtension;
            }
            if ((Source.SupportedExtension & IItemExtensionType.UserExtension) > 0)
            {
                if (_UserProvider == null)
                {
                    _UserProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.UserExtension, Owner);
                }
                _UserProvider.CloneFrom(Source.GetExtensionFor(IItemExtensionType.UserExtension));
                _SupportedExtension |= IItemExtensionType.UserExtension;
            }
            if ((Source.SupportedExtension & IItemExtensionType.ReservedExtension) > 0)
            {
                if (_ReservedProvider == null)
                {
                    _ReservedProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ReservedExtension, Owner);
                }
                _ReservedProvider.CloneFrom(Source.GetExtensionFor(IItemExtensionType.ReservedExtension));
                _SupportedExtension |= IItemExtensionType.ReservedExtension;
            }
        }

        /// <summary>
        /// Handles one kind per call: each block compares ExtensionType for equality, so at most
        /// one of the seven runs. It creates its slot on first use and hands the string to that
        /// slot.
        /// </summary>
        public override void FromSerializer(string Data, IItemExtensionType ExtensionType)
        {
            // A combined mask matches none of the equality tests and is ignored without error, and
            // filling a slot here does not change _SupportedExtension.
            if (ExtensionType == IItemExtensionType.ValueExtension)
            {
                if (_ValueProvider == null)
                {
                    _ValueProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ValueExtension, Owner) as IValueProvider;
                }
                _ValueProvider.FromSerializer(Data, IItemExtensionType.ValueExtension);
            }
            if (ExtensionType == IItemExtensionType.ObjectPropertiesExtension)
            {
                if (_ObjectPropertiesExtensionProvider == null)
                {
                    _ObjectPropertiesExtensionProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ObjectPropertiesExtension, Owner) as IObjectPropertiesExtension;
                }
                _ObjectPropertiesExtensionProvider.FromSerializer(Data, IItemExtensionType.ObjectPropertiesExtension);
            }
            if (ExtensionType == IItemExtensionType.RemoteControlExtension)
            {
                if (_RemoteControleProvider == null)
                {
                    _RemoteControleProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.RemoteControlExtension, Owner) as IRemoteControlExtension;
                }
                _RemoteControleProvider.FromSerializer(Data, IItemExtensionType.RemoteControlExtension);
            }
            if (ExtensionType == IItemExtensionType.RemoteFeedbackExtension)
            {
                if (_RemoteFeedBackProvider == null)
                {
                    _RemoteFeedBackProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.RemoteFeedbackExtension, Owner) as IRemoteFeedbackExtension;
                }
                _RemoteFeedBackProvider.FromSerializer(Data, IItemExtensionType.RemoteFeedbackExtension);
            }
            if (ExtensionType == IItemExtensionType.MappingReferenceExtension)
            {
                if (_MappingReferenceProvider == null)
                {
                    _MappingReferenceProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.MappingReferenceExtension, Owner) as IMappingReferenceExtension;
                }
                _MappingReferenceProvider.FromSerializer(Data, IItemExtensionType.MappingReferenceExtension);
            }
            if (ExtensionType == IItemExtensionType.UserExtension)
            {
                if (_UserProvider == null)
                {
                    _UserProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.UserExtension, Owner) as IObjectPropertiesExtension;
                }
                _UserProvider.FromSerializer(Data, IItemExtensionType.UserExtension);
            }
            if (ExtensionType == IItemExtensionType.ReservedExtension)
            {
                if (_ReservedProvider == null)
                {
                    _ReservedProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ReservedExtension, Owner) as IObjectPropertiesExtension;
                }
                _ReservedProvider.FromSerializer(Data, IItemExtensionType.ReservedExtension);
            }
            // NoExtension throws here instead of being passed over quietly like a combined mask.
            if(ExtensionType== IItemExtensionType.NoExtension)
            {
                throw new System.NotImplementedException("Feature not implemented in V2.1");
            }
        }

        public override void FromSerializer(System.Xml.XmlNode FromNode, IItemExtensionType ExtensionType)
        {
            // Ignores ExtensionType and loads both the value slot and the object-properties slot
            // from the same node, value first. It needs a non-null Owner whose link is writable,
            // and otherwise throws without touching any slot.
            if ((Owner != null) && !Owner.AttachedToLink.ReadOnly)
            {
                if (_ValueProvider == null)
                {
                    _ValueProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ValueExtension, Owner) as IValueProvider;
                }
                _ValueProvider.FromSerializer(FromNode, IItemExtensionType.ValueExtension);
                // If loading the value slot throws, the object-properties slot is never reached.
                if (_ObjectPropertiesExtensionProvider == null)
                {
                    _ObjectPropertiesExtensionProvider = ItemExtensionProvider.CreatesIItemExtension(IItemExtensionType.ObjectPropertiesExtension, Owner) as IObjectPropertiesExtension;
                }
                _ObjectPropertiesExtensionProvider.FromSerializer(FromNode, IItemExtensionType.ObjectPropertiesExtension);
            }
            else
            {
                throw new SymbolsSharingException("Can't execute FromSerializer : Link is read Only or Owner is null");
            }
        }

        public override string ToSerializer(IItemExtensionType ExtensionType)
        {
            throw new System.NotImplementedException("Feature not implemented in V2.1");
        }

        public override void ToSerializer(System.Xml.XmlNode ToNode, IItemExtensionType ExtensionType)
        {
            throw new System.NotImplementedException("Feature not implemented in V2.1");
        }
        #endregion Overrided method
        #region specific methods
        /// <summary>
        /// Installs a caller-built extension into the slot for the one kind it advertises. The
        /// slot's previous reference is replaced, and the kind is then added to
        /// _SupportedExtension.
        /// </summary>
        public void SetExtensionImplementation(IItemExtension Implementation)
        {
            // An implementation is accepted only if it covers exactly one kind: NoExtension is
            // rejected here, and masks with several bits are rejected by the test below.
            if (Implementation.SupportedExtension == IItemExtensionType.NoExtension)
            {
                throw new SymbolsSharingException("Can't provide implementation not specified extension");
            }
            // x & (x - 1) clears the lowest set bit, so it is non-zero only when two or more bits
            // are set: a mask of 6 gives 6 & 5 = 4 and is rejected, while 4 gives 4 & 3 = 0 and
            // passes.
            if ((((int)Implementation.SupportedExtension) & (((int)Implementation.SupportedExtension) - 1)) > 0)
            {
                throw new SymbolsSharingException("Can't set multiple extension");
            }
            switch (Implementation.SupportedExtension)
            {
                case IItemExtensionType.ObjectPropertiesExtension:
                    _ObjectPropertiesExtensionProvider = Implementation as IObjectPropertiesExtension;
                    break;
                case IItemExtensionType.ValueExtension:
                    _ValueProvider = Implementation as IValueProvider;
                    break;
                case IItemExtensionType.MappingReferenceExtension:
                    _MappingReferenceProvider = Implementation as IMappingReferenceExtension;
                    break;
                case IItemExtensionType.RemoteControlExtension:
                    _RemoteControleProvider = Implementation as IRemoteControlExtension;
                    break;
                case IItemExtensionType.RemoteFeedbackExtension:
                    _RemoteFeedBackProvider = Implementation as IRemoteFeedbackExtension;
                    break;
                case IItemExtensionType.UserExtension:
                    _UserProvider = Implementation;
                    break;
                case IItemExtensionType.ReservedExtension:
                    _ReservedProvider = Implementation;
                    break;
                // A single bit that matches none of the seven known kinds ends here, before any
                // slot or the mask is changed.
                default:
                    throw new SymbolsSharingException(Implementation.SupportedExtension.ToString() + " not supported by MultiExtensionProvider");
             }
            if(Implementation!=null)
                _SupportedExtension |=Implementation.SupportedExtension;
            else
                _SupportedExtension &= ~Implementation.SupportedExtension;
        }
        #endregion specific methods
    }
}
