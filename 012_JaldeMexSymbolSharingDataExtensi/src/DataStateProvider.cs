using System;
using System.Linq;
using System.Xml;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// This class complies with interface <see cref="IDataStateProvider"/> and provides default implementation.
    /// </summary>
    public class DataStateProvider : ItemExtensionBase, IDataStateProvider
    {
        private DataStateQuality _DataQuality;

        /// <summary>
        /// Constructor 
        /// </summary>
        public DataStateProvider() :
            base()
        {
            _SupportedExtension = IItemExtensionType.DataState;
        }

        /// <summary>
        /// Constructor with direct association to <see cref="JaldeMex.SymbolSharing.IItemCommonProperties"/>
        /// </summary>
        /// <param name="WithOwner">the owner</param>
        public DataStateProvider(IItemCommonProperties WithOwner) :
            base(WithOwner)
        {
            _SupportedExtension = IItemExtensionType.DataState;
        }

        /// <summary>
        /// Constructor with direct association to <see cref="JaldeMex.SymbolSharing.IItemCommonProperties"/> and a <see cref="DataStateQuality"/>
        /// </summary>
        /// <param name="WithOwner">the owner</param>
        /// <param name="WithQuality">data state quality</param>
        public DataStateProvider(IItemCommonProperties WithOwner, DataStateQuality WithQuality) :
            base(WithOwner)
        {
            _SupportedExtension = IItemExtensionType.DataState;
            _DataQuality = WithQuality;
        }

        /// <summary>
        /// Gets or sets the data state quality
        /// </summary>
        public DataStateQuality DataQuality
        {
            get { return _DataQuality; }
            set
            {
                // Setting the quality needs an owner, because the read-only state is taken from
                // the owner's link.
                if (Owner == null)
                {
                    throw new SymbolsSharingException("The Owner of this DataStateProvider is null");
                }
                else
                {
                    if (Owner.AttachedToLink.ReadOnly)
                    {
                        throw new LinkAccessException(Owner.AttachedToLink);
                    }
                    else
                    {
                        // Assigning the current value again raises no event and does not mark the
                        // item as modified.
                        if (!value.Equals(_DataQuality))
                        {
                            _DataQuality = value;
                            // OnDataQualityChanged is raised before OnModified, so its handlers
                            // see the new value before generic modification listeners do.
                            if (OnDataQualityChanged != null)
                            {
                                OnDataQualityChanged(Owner);
                            }
                            
                            RaiseOnModified();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Provides IItemExtension whos has implementation for specific extension to query
        /// </summary>
        /// <param name="SupportedExtension">extension to query</param>
        /// <returns><see cref="IItemExtension"/> or 'null' if no implementation provider</returns>
        public sealed override IItemExtension GetExtensionFor(IItemExtensionType SupportedExtension)
        {
            if (SupportedExtension == IItemExtensionType.DataState)
                return this;

            return null;
        }

        /// <summary>
        /// Provide Cloning for the Extension
        /// </summary>
        /// <param name="Source">source of cloned values</param>
        public override void CloneFrom(IItemExtension Source)
        {
            // SupportedExtension is tested as a flag set, so any source whose flags include
            // DataState is accepted.
            if ((Source.SupportedExtension & IItemExtensionType.DataState) > 0)
            {
                base.CloneFrom(Source);

                // The value is read through IDataStateProvider, so a source with the DataState bit
                // that does not implement that interface fails here with a null reference.
                IDataStateProvider dataState = Source as IDataStateProvider;

                // The field is written directly, so cloning bypasses the read-only check and
                // raises no change events.
                _DataQuality = dataState.DataQuality;
            }
            else
            {
                throw new CloneOperationException("Source do not supports IItemExtensionType.DataState type");
            }
        }

        /// <summary>
        /// Create a clone of this extension
        /// </summary>
        public override IItemExtension GetNewClone()
        {
            // The clone is built without an owner; CloneFrom then takes the source's owner through
            // the base class.
            DataStateProvider theClone = new DataStateProvider();

            theClone.CloneFrom(this);

            return theClone;
        }

        #region SERIALIZER METHODS

        /// <summary>
        ///  Provides values extension from Serialize String
        /// </summary>
        /// <param name="Data">data to apply</param>
        /// <param name="ExtensionType">type of the extension to apply data</param>
        public override void FromSerializer(string Data, IItemExtensionType ExtensionType)
        {
            if (ExtensionType != IItemExtensionType.DataState)
            {
                throw new SymbolsSharingException("Can't set DataStateProvider for requested Extension Type");
            }
            else
            {
                if (Data == null)
                {
                    throw new SymbolsSharingException("Can't set DataStateProvider with null Data");
                }
                else
                {
                    // Reading in data goes through the DataQuality setter, so a missing owner or a
                    // read-only link is refused here before any parsing.
                    if (Owner != null && !Owner.AttachedToLink.ReadOnly)
                    {
                        // Without a readable "Quality:" entry the quality falls back to the enum's
                        // zero value.
                        DataStateQuality currentValue = 0;
                        String toParse;
                        int startIdx = Data.IndexOf("Quality:");

                        // The test is > 0, so a "Quality:" match at index 0 is skipped. The "{"
                        // written by ToSerializer keeps the match at index 1.
                        if (startIdx > 0)
                        {
                            // 8 is the length of "Quality:". The last character is then dropped as
                            // the closing brace, so "{Quality:Good}" gives "Good".
                            toParse = Data.Substring(startIdx + 8);
                            toParse = toParse.Substring(0, toParse.Length - 1);

                            // The return value is ignored. An unparsable name leaves currentValue
                            // at zero, and the zero value is then applied.
                            Enum.TryParse(toParse, out currentValue);
                        }

                        DataQuality = currentValue;
                    }
                    else
                    {
                        throw new SymbolsSharingException("Can't execute FromSerializer : Link is read Only or Owner is null");
                    }
                }
            }
        }

        /// <summary>
        ///  Provides values extension from XmlNode
        /// </summary>
        /// <param name="FromNode"> <see cref="System.Xml.XmlNode"/> representation of information </param>
        /// <param name="ExtensionType">type of the extension to apply</param>
        public override void FromSerializer(XmlNode FromNode, IItemExtensionType ExtensionType)
        {
            if (ExtensionType != IItemExtensionType.DataState)
            {
                throw new SymbolsSharingException("Can't get SimpleValueProvider for requested Extension Type");
            }
            else
            {
                if (Owner != null && !Owner.AttachedToLink.ReadOnly)
                {
                    // A missing Quality child or unparsable text applies the enum's zero value
                    // rather than keeping the current one.
                    DataStateQuality state = 0;
                    XmlNode nodeGet = FromNode.SelectSingleNode("Quality");
                    if (nodeGet != null)
                    {
                        Enum.TryParse(nodeGet.InnerText, out state);
                    }

                    DataQuality = state;
                }
                else
                {
                    throw new SymbolsSharingException("Can't execute FromSerializer : Link is read Only or Owner is null");
                }
            }
        }

        /// <summary>
        /// Provides serialized string from values
        /// </summary>
        /// <param name="ExtensionType">type of the extension to translate to serialized string</param>
        /// <returns>serialized string</returns>
        public override string ToSerializer(IItemExtensionType ExtensionType)
        {
              if (ExtensionType != IItemExtensionType.DataState)
              {
                  throw new SymbolsSharingException("Can't provide ToSerialize on DataStateProvider for requested Extension Type");
              }

              // This produces "{Quality:<name>}", the form that the string FromSerializer reads
              // back.
              string serialize = "{Quality:" + _DataQuality.ToString() + "}";

              return serialize;
        }

        /// <summary>
        /// Provides serialized result in a XmlNode container
        /// </summary>
        /// <param name="ToNode"><see cref="System.Xml.XmlNode"/> container for extension property</param>
        /// <param name="ExtensionType">type of the extension to apply</param>
        public override void ToSerializer(XmlNode ToNode, IItemExtensionType ExtensionType)
        {
            if (ExtensionType != IItemExtensionType.DataState)
            {
                throw new SymbolsSharingException("Can't provide ToSerialize on DataStateProvider for requested Extension Type");
            }
            if (ToNode != null)
            {
                // The element is created by ToNode.OwnerDocument, so ToNode must belong to a
                // document.
                XmlNode propertyNode = ToNode.OwnerDocument.CreateElement("Quality");
                propertyNode.InnerText = _DataQuality.ToString();

                ToNode.AppendChild(propertyNode);
            }
            else
            {
                throw new SymbolsSharingException("Can't provide ToSerialize on DataStateProvider ; ToNode parameter is null");
            }
        }

        #endregion

        #region EVENT HANDLERS

        /// <summary>
        /// DataState has been changed
        /// </summary>
        public event SymbolsListItemEventHandler OnDataQualityChanged;

        #endregion
    }
}
