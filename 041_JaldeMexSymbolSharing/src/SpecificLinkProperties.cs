/*
 * Keeps a link's specific properties in one XmlDocument whose Properties root has three sections:
 * IDs, Communications and Others. Getters find Property elements by their Name attribute through
 * XPath and read their Value attribute, giving null or an empty list when a section or entry is
 * absent. Setters first refuse to run when the attached link is read-only, then edit the XML and
 * raise OnPropertiesChanged after a change. Communications can hold several Communication elements
 * with the same Name, one per interface, picked by a 1-based interface number. ToSerial and
 * FromSerial turn the sections into a string without the root element and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class holding the specific link properties
    /// </summary>
    [DataContract(Name = "SpecificLinkProperties", Namespace = "http://symbols.example/SSB")]
    public class SpecificLinkProperties : IDisposable, IExtensibleDataObject
    {
        /// <summary>
        /// The whole property tree; the constructor loads it with empty IDs, Communications and
        /// Others sections, and InternalData or FromSerial can replace its content.
        /// </summary>
        XmlDocument _Properties;
        /// <summary>
        /// The link whose ReadOnly flag gates every setter; a read-only link makes them throw
        /// LinkAccessException before the XML is touched.
        /// </summary>
        ISymbolsLink _AttachedTolink;
        /// <summary>
        /// Raised with no arguments after a setter has changed the XML, so the owner can react to
        /// the edit.
        /// </summary>
        internal event InternalSubElementEventHandler OnPropertiesChanged;

        /// <summary>
        /// Drops both references, so any later call that reads _Properties or _AttachedTolink ends
        /// in a NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _AttachedTolink = null;
            _Properties = null;
        }

        /// <summary>
        /// List all identification properties
        /// </summary>
        public List<string> GetListOfIdentificationProperties()
        {
            List<string> ReturnList = new List<string>();
            // The XPath is relative to the root, so only the IDs section directly under Properties
            // is searched.
            XmlNode IdsNode = _Properties.DocumentElement.SelectSingleNode("IDs");
            if (IdsNode != null)
            {
                foreach (XmlNode PropertyNode in IdsNode.ChildNodes)
                {
                    // Children without a Name attribute, such as text or comment nodes, are
                    // skipped rather than listed.
                    XmlAttribute PropertyName = PropertyNode.Attributes["Name"];
                    if (PropertyName != null)
                        ReturnList.Add(PropertyName.Value);
                }
            }

            return ReturnList;
        }

        /// <summary>
        /// Get the value of the specified Identification properties
        /// </summary>
        /// <param name="PropertyName">Name of the identification properties</param>
        /// <returns></returns>
        public string GetIdentificationProperties(string PropertyName)
        {
            string ReturnValue = null;
            XmlNode IdsNode = _Properties.DocumentElement.SelectSingleNode("IDs");
            if (IdsNode != null)
            {
                // Picks the first Property child whose Name attribute equals PropertyName; further
                // entries with the same name are never reached.
                IdsNode = IdsNode.SelectSingleNode("Property[@Name=\"" + PropertyName + "\"]");
                if (IdsNode != null)
                {
                    XmlAttribute PropertyValue = IdsNode.Attributes["Value"];
                    if (PropertyValue != null)
                        ReturnValue = PropertyValue.Value;
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Set Identification properties
        /// </summary>
        /// <param name="IdentificationProperties">an XML fragment holding the identification properties</param>
        public void SetIdentificationProperties(string IdentificationProperties)
        {
            // This check runs outside the try block, so a LinkAccessException reaches the caller
            // unwrapped.
            if (_AttachedTolink.ReadOnly)
                throw new LinkAccessException(_AttachedTolink);

            try
            {
                XmlNode IdsNode = _Properties.DocumentElement.SelectSingleNode("IDs");
                // An equal string leaves the XML as it is and raises no event.
                if (IdsNode.InnerXml != IdentificationProperties)
                {
                    // Setting InnerXml parses the fragment; malformed XML throws, and the catch
                    // below reports it as SymbolsSharingException.
                    IdsNode.InnerXml = IdentificationProperties;
                    if (OnPropertiesChanged != null) 
                        OnPropertiesChanged();
                }
            }
            catch
            {
                // Any failure inside the try block, including a missing IDs section after
                // FromSerial, comes out as this one exception with the original error dropped.
                throw new SymbolsSharingException("Properties are not organized as an Xml Fragment");
            }
        }

        /// <summary>
        /// Get number of declared interfaces for the specified communication protocol
        /// </summary>
        /// <param name="ProtocolName">Name of the communicatin protocol</param>
        public int GetCommunicationPropotolNumberOfInterfaces(string ProtocolName)
        {
            int ReturnValue = 0;

            // Each Communication element with this Name counts as one interface, so two elements
            // for one protocol give 2, and an unknown protocol gives 0.
            XmlNodeList Nodes = _Properties.DocumentElement.SelectNodes("Communications/Communication[@Name=\"" + ProtocolName + "\"]");
            if (Nodes != null)
            {
                ReturnValue = Nodes.Count;
            }
            return ReturnValue;
        }

        /// <summary>
        /// List all communication protocols
        /// </summary>
        public List<string> GetListOfCommunicationPropotolNames()
        {
            List<string> ReturnList = new List<string>();
            XmlNode CommunicationsNode = _Properties.DocumentElement.SelectSingleNode("Communications");
            if (CommunicationsNode != null)
            {
                // A protocol with several interfaces has several Communication elements with the
                // same Name, so the Contains check keeps each name once in order of first
                // appearance.
                foreach (XmlNode CommPropotolsNode in CommunicationsNode.ChildNodes)
                    {
                        XmlAttribute CommPropotol = CommPropotolsNode.Attributes["Name"];
                        if (CommPropotol != null)
                            if (!ReturnList.Contains(CommPropotol.Value))
                                ReturnList.Add(CommPropotol.Value);
                    }
            }

            return ReturnList;
        }

        /// <summary>
        /// List all communication properties for one communication protocol
        /// </summary>
        /// <param name="ProtocolName">Name of the communicatin protocol</param>
        /// <param name="InterfaceNumber">The interface number</param>
        public List<string> GetListOfCommunicationPropotolInterfaceProperties(string ProtocolName, int InterfaceNumber)
        {
            List<string> ReturnList = new List<string>();

            XmlNodeList Nodes = _Properties.DocumentElement.SelectNodes("Communications/Communication[@Name=\"" + ProtocolName + "\"]");
            // An unknown protocol yields an empty list without checking InterfaceNumber.
            if (Nodes.Count > 0)
            {
                // Interface numbers are 1-based, but 0 also selects the first: 0 and 1 both become
                // index 0, 2 becomes index 1.
                if (InterfaceNumber > 0) InterfaceNumber--;
                // Only negative numbers or numbers past the last interface fail here; with two
                // interfaces, 3 gives index 2 and throws.
                if (InterfaceNumber < 0 || InterfaceNumber > Nodes.Count - 1)
                    throw new ArgumentOutOfRangeException("InterfaceNumber", InterfaceNumber, "Possible values are 0.." + Nodes.Count.ToString());

                XmlNode CommunicationNode = Nodes.Item(InterfaceNumber);
                if (CommunicationNode != null)
                {
                    foreach (XmlNode CommunicationPropertyNode in CommunicationNode.ChildNodes)
                    {
                        // Only children carrying a Name attribute are listed; their Value
                        // attributes are not read.
                        var PropertyName = CommunicationPropertyNode.Attributes["Name"];
                        if (PropertyName != null)
                        {
                            ReturnList.Add(PropertyName.Value);
                        }
                    }
                }
            }

            return ReturnList;
        }

        /// <summary>
        /// Get the value of the specified communication protocol properties
        /// </summary>
        /// <param name="ProtocolName">Name of the communicatin protocol</param>
        /// <param name="InterfaceNumber">The interface number</param>
        /// <param name="PropertyName">Property Name</param>
        /// <returns></returns>
        public string GetCommunicationPropotolProperties(string ProtocolName, int InterfaceNumber, string PropertyName)
        {
            string ReturnValue = null;

            XmlNodeList Nodes = _Properties.DocumentElement.SelectNodes("Communications/Communication[@Name=\"" + ProtocolName + "\"]");
            if (Nodes.Count > 0)
            {
                // Same mapping as in the list method: 0 and 1 pick the first Communication element
                // of the protocol.
                if (InterfaceNumber > 0) InterfaceNumber--;
                if (InterfaceNumber < 0 || InterfaceNumber > Nodes.Count - 1)
                    throw new ArgumentOutOfRangeException("InterfaceNumber", InterfaceNumber, "Possible values are 0.." + Nodes.Count.ToString());

                XmlNode CommunicationNode = Nodes.Item(InterfaceNumber);
                if (CommunicationNode != null)
                {
                    // Inside the chosen interface, the first Property with the given Name is used,
                    // and its Value attribute is returned if present.
                    CommunicationNode = CommunicationNode.SelectSingleNode("Property[@Name=\"" + PropertyName + "\"]");
                    if (CommunicationNode != null)
                    {
                        XmlAttribute PropertyValue = CommunicationNode.Attributes["Value"];
                        if (PropertyValue != null)
                            ReturnValue = PropertyValue.Value;
                    }
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Set communication protocol properties
        /// </summary>
        /// <param name="ProtocolName">Name of the communicatin protocol</param>
        /// <param name="InterfaceNumber">Number of the interface associated with this declaration.</param>
        /// <param name="CommunicationPropotolProperties">an XML fragment holding the communication protocol properties</param>
        public void SetCommunicationPropotolProperties(string ProtocolName, int InterfaceNumber, string CommunicationPropotolProperties)
        {           
            if (_AttachedTolink.ReadOnly)
                throw new LinkAccessException(_AttachedTolink);

            try
            {
                XmlNodeList Nodes = _Properties.DocumentElement.SelectNodes("Communications/Communication[@Name=\"" + ProtocolName + "\"]");
                XmlNode N = null;
                // Maps the 1-based number to an index with 0 treated as 1, so 0 and 1 both address
                // the first existing interface.
                if (InterfaceNumber == 0) InterfaceNumber = 1;
                InterfaceNumber--;
                // An index equal to Nodes.Count is left without a node, which the branch below
                // reads as a request for a new interface; with two interfaces, number 3 creates a
                // third.
                if (InterfaceNumber >= 0 && InterfaceNumber < Nodes.Count)
                {
                    N = Nodes.Item(InterfaceNumber);                    
                }

                if (InterfaceNumber > Nodes.Count)
                    throw new ArgumentOutOfRangeException("InterfaceNumber", InterfaceNumber , "Possible values are 0.." + Nodes.Count.ToString());

                // A new Communication element carrying only the Name attribute is appended to the
                // Communications section, after any existing ones.
                if (N == null)  // This Communication node doesn't yet exists
                {
                    // An empty fragment for an interface that does not exist changes nothing and
                    // raises no event.
                    if (string.IsNullOrEmpty(CommunicationPropotolProperties)) return;

                    N = _Properties.CreateElement("Communication");
                    XmlAttribute NameAttr = _Properties.CreateAttribute("Name");
                    NameAttr.Value = ProtocolName;
                    N.Attributes.Append(NameAttr);
                    _Properties.DocumentElement.SelectSingleNode("Communications").AppendChild(N);
                }

                // An existing interface whose content already equals the fragment is left alone
                // and raises no event.
                if (N.InnerXml != CommunicationPropotolProperties)
                {
                    // An empty fragment removes the whole Communication element, so later
                    // interfaces of the same protocol move down one number.
                    if (string.IsNullOrEmpty(CommunicationPropotolProperties))
                        N.ParentNode.RemoveChild(N);
                    else
                    {
                        N.InnerXml = CommunicationPropotolProperties;
                    }
                    if (OnPropertiesChanged != null) 
                        OnPropertiesChanged();
                }
            }
            catch
            {
                throw new SymbolsSharingException("Properties are not organized as an Xml Fragment");
            }
        }

                    
        /// <summary>
        /// List all other properties
        /// </summary>
        public List<string> GetListOfOtherProperties()
        {
            List<string> ReturnList = new List<string>();
            // Works like the IDs listing but on the Others section, with entries lacking a Name
            // attribute skipped.
            XmlNode OtherNode = _Properties.DocumentElement.SelectSingleNode("Others");
            if (OtherNode != null)
            {
                foreach (XmlNode PropertyNode in OtherNode.ChildNodes)
                {
                    XmlAttribute PropertyName = PropertyNode.Attributes["Name"];
                    if (PropertyName != null)
                        ReturnList.Add(PropertyName.Value);
                }
            }

            return ReturnList;
        }
        
        /// <summary>
        /// Get the value of the specified other properties
        /// </summary>
        /// <param name="PropertyName">Name of the other properties</param>
        /// <returns></returns>
        public string GetOtherProperties(string PropertyName)
        {
            string ReturnValue = null;
            XmlNode OtherNode = _Properties.DocumentElement.SelectSingleNode("Others");
            if (OtherNode != null)
            {
                // The first Property in Others with this Name wins; a missing entry or Value
                // attribute returns null.
                OtherNode = OtherNode.SelectSingleNode("Property[@Name=\"" + PropertyName + "\"]");
                if (OtherNode != null)
                {
                    XmlAttribute PropertyValue = OtherNode.Attributes["Value"];
                    if (PropertyValue != null)
                        ReturnValue = PropertyValue.Value;
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Set Others properties
        /// </summary>
        /// <param name="OtherProperties">an XML fragment holding the others properties</param>
        public void SetOtherProperties(string OtherProperties)
        {
            if (_AttachedTolink.ReadOnly)
                throw new LinkAccessException(_AttachedTolink);

            try
            {
                // Replaces the whole Others section, dropping entries that SetOtherProperty added
                // one by one.
                XmlNode OthersNode = _Properties.DocumentElement.SelectSingleNode("Others");
                if (OthersNode.InnerXml != OtherProperties)
                {
                    OthersNode.InnerXml = OtherProperties;
                    if (OnPropertiesChanged != null) 
                        OnPropertiesChanged();
                }
            }            
            catch
            {
                throw new SymbolsSharingException("Properties are not organized as an Xml Fragment");
            }
        }
        
        /// <summary>
        /// Set an other property
        /// </summary>
        /// <param name="PropertyName">Name of the property to set</param>
        /// <param name="Value">Value of the property</param>
        public void SetOtherProperty(string PropertyName, string Value)
        {
            if (_AttachedTolink.ReadOnly)
                throw new LinkAccessException(_AttachedTolink);

            try
            {
                XmlNode OthersNode = _Properties.DocumentElement.SelectSingleNode("Others");
                // Looks for an existing entry so a name is added once and afterwards only its
                // Value changes.
                XmlNode N = OthersNode.SelectSingleNode("Property[@Name=\"" + PropertyName + "\"]");
                if (N == null)
                {
                    // New nodes are made by the section's own document, since XmlNode only accepts
                    // children created by its owner document.
                    N = OthersNode.OwnerDocument.CreateElement("Property");
                    XmlAttribute A = OthersNode.OwnerDocument.CreateAttribute("Name");
                    A.Value = PropertyName;
                    N.Attributes.Append(A);
                    A = OthersNode.OwnerDocument.CreateAttribute("Value");
                    A.Value = Value;
                    N.Attributes.Append(A);
                    OthersNode.AppendChild(N);
                    if (OnPropertiesChanged != null) OnPropertiesChanged();
                }
                else
                {
                    // Only the Value attribute of the found entry is written; its Name and any
                    // other attributes stay unchanged.
                    XmlAttribute A = N.Attributes["Value"];
                    if (A.Value != Value)
                        A.Value = Value;

                    if (OnPropertiesChanged != null)
                           OnPropertiesChanged();
                }
            }
            catch (Exception e)                
            {
                // The original message is logged here because the exception thrown next does not
                // carry it.
                LogHelper.Error("SpecificLinkProperties.SetOtherProperty :" + e.Message);
                throw new SymbolsSharingException("Properties are not organized as an Xml Fragment");
            }
        }


        #region internal members and internal event handler

        internal SpecificLinkProperties(ISymbolsLink AttachedTolink)
        {
            _AttachedTolink = AttachedTolink;
            _Properties = new XmlDocument();
            // Starts every instance with the three empty sections that the setters'
            // SelectSingleNode calls expect to find.
            _Properties.LoadXml("<Properties>"+
                                    "<IDs/>" +
                                    "<Communications/>" +
                                    "<Others/>" +
                                "</Properties>");
        }

        internal string ToSerial()
        {
            // Only the root's inner XML is returned, without the Properties wrapper, and
            // FromSerial adds that wrapper back.
            string StringToSerial = _Properties.DocumentElement.InnerXml;
            return StringToSerial;
        }

        internal void FromSerial(string Data)
        {
            // Replaces the whole document; sections missing from Data are absent afterwards, so
            // getters return empty results and setters for those sections end in
            // SymbolsSharingException.
            _Properties.LoadXml("<Properties>" + Data + "</Properties>");
        }

        #endregion

        #region [DataMembers] Serialization members

        /// <summary>
        /// For Data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// For Data contract serialization
        /// </summary>
        [DataMember(Name = "InternalData", IsRequired = true, Order = 0)]
        internal XmlDocument InternalData
        {
            // Hands out the live document, so serialization reads the same XML the getters and
            // setters use.
            get { return _Properties; }
            // A deserialized document replaces the current one entirely, with no change event
            // raised.
            set { _Properties = value; }
        }

        #endregion
    }

}
