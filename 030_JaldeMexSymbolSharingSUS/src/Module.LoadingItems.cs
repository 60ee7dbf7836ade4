/*
 * Turns the symbol-sharing XML into the in-memory model and writes a container back out. It reads
 * enumeration, named basic, structure and function-block data types, their fields, nested symbol
 * groups, symbols and sub-symbols. Symbol loading runs LoadSymbolsList → LoadASymbol →
 * LoadASymbolBase → LoadASubSymbol, which calls LoadASymbolBase again for nested members. Fields
 * resolve complex types through GetDataTypeReference, which loads still-pending entries of
 * _DataTypesToProcess on demand, so the type order in the file matters less. Many bad items are
 * reported through _AssociatedLink.AddDataErrorInfo, sometimes also OnError, and loading
 * continues. Static helpers read or write shared sub-elements such as Address, Unit, Comment and
 * RangeDefinition.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing.SUS
{
    public partial class Module : IModuleExtension, IDisposable, IModuleExecutionContext
    {
        /// <summary>
        /// Fills an enumeration type from its XML node: base kind, optional bit slice, optional
        /// size, then one entry per ValueOfEnumeration child. The BaseOfType attribute is required;
        /// if it is absent or not a DataTypeKind name, an exception leaves this method, because
        /// nothing here catches it.
        /// </summary>
        void LoadEnumerationDataType(XmlNode TheNode, EnumerationDataType TheType)
        {
            TheType.BaseOfType = (DataTypeKind)Enum.Parse(typeof(DataTypeKind), TheNode.Attributes["BaseOfType"].Value);
            // A missing BitsManagement element leaves BitsDefinition unchanged, because the helper
            // returns early.
            LoadXmlBitsManagement(TheNode, TheType.BitsDefinition,this);

            //SIZE can be optional as the enumeration could be used as dataType for structures and all other cases than enumerations lists of Bits 

            if (TheNode.Attributes["Size"] != null)
            {
                // int.Parse throws on a non-numeric Size, and that exception is not caught here.
                TheType.Size = int.Parse(TheNode.Attributes["Size"].Value);                    
            }

            // Each child becomes one entry. The entry is only added when it has a Value attribute;
            // without one it is reported and dropped.
            foreach (XmlNode ValueOfEnumeration in TheNode.SelectNodes("ValueOfEnumeration"))
            {
                XmlAttribute EnumerationAttributes;
                ValueOfEnumerationDataType item = new ValueOfEnumerationDataType();

                EnumerationAttributes = ValueOfEnumeration.Attributes["Name"];
                if (EnumerationAttributes != null)
                {
                    item.Name = EnumerationAttributes.Value;
                }

                EnumerationAttributes = ValueOfEnumeration.Attributes["Value"];
                if (EnumerationAttributes != null)
                {
                    // The text is converted according to BaseOfType, so that kind must be set
                    // first, which is why it is parsed at the top of the method.
                    item.Value = Utilities.MakeValueForType(EnumerationAttributes.Value, TheType.BaseOfType);

                    // The comment is read only for entries that have a Value, so a Comment on a
                    // dropped entry is ignored.
                    LoadMultiLanguageStringComment(ValueOfEnumeration["Comment"], item.Description);
                    // A nameless entry takes its value's text as its name. For example, Value="3"
                    // with no Name gives an entry named "3".
                    if (string.IsNullOrWhiteSpace(item.Name))
                    {
                        item.Name = item.Value.ToString();
                    }
                    // Add can throw for an entry the collection rejects. The failure is recorded
                    // and the loop goes on with the next value, so one bad entry does not stop the
                    // type from loading.
                    try
                    {
                        TheType.Values.Add(item);
                    }
                    catch (Exception ex)
                    {
                        String Msg = "Invalid Enumeration value for : " + item.Name + " for Enumeration " + TheType.FullName + " - " + ex.Message;
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.XmlParsingError, Msg);
                    }
                }
                else
                {
                    // Without a Value attribute the entry is only reported. item.Name may still be
                    // null here if the Name attribute was also missing.
                    String Msg = "Invalid Enumeration value for : " + item.Name + " for Enumeration " + TheType.FullName;
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.XmlParsingError, Msg);
                }
            }
        }

        /// <summary>
        /// Fills a named basic type: the overridden basic kind, an optional display name, string
        /// length, ranges, unit and bit slice. OveriddenDataType is required and must parse as a
        /// DataTypeKind, otherwise an exception propagates.
        /// </summary>
        void LoadNamedBasicDataType(XmlNode TheNode, NamedBasicDataType TheType)
        {
            TheType.OverridenType = (DataTypeKind)Enum.Parse(typeof(DataTypeKind), TheNode.Attributes["OveriddenDataType"].Value);

            XmlAttribute Attr = TheNode.Attributes["UserVisibleType"];
            // An empty or whitespace UserVisibleType leaves the current display name in place.
            if (Attr != null && string.IsNullOrWhiteSpace(Attr.Value) == false)
            {
                TheType.UserVisibleTypeName = Attr.Value;
            }

            // Length comes from a StringInfo/@Length child. It is 0 when that child or attribute
            // is absent.
            TheType.StringLength = LoadXmlStringInfo(TheNode, 0, this); 
            LoadXmlRangeDefinition(TheNode, TheType.RangeDefinition, this);
            // A true return from LoadXmlUnit means the unit must change. With an existing unit and
            // no usable Unit element it is removed. With no unit and a Unit element that has a
            // Value, a new Unit is created and a second call fills it.
            if(LoadXmlUnit(TheNode["Unit"], TheType.Unit, this))
            {
                if (TheType.Unit != null)
                {
                    TheType.Unit = null;
                }
                else
                {
                    TheType.Unit = new Unit();
                    LoadXmlUnit(TheNode["Unit"], TheType.Unit, this);
                }
            }
            LoadXmlBitsManagement(TheNode, TheType.BitsDefinition, this);
            
        }
        
        /// <summary>
        /// Reads Synchronous and IsBlock with bool.Parse, which accepts "True"/"false" in any case
        /// but throws on other text. Every Field child is then loaded with ReadWrite, so their
        /// Access attributes are honoured.
        /// </summary>
        void LoadStructureDataType(XmlNode TheNode, StructureDataType TheType)
        {
            if (TheNode.Attributes["Synchronous"] != null)
            {
                TheType.Synchronous = bool.Parse(TheNode.Attributes["Synchronous"].Value);
            }

            if (TheNode.Attributes["IsBlock"] != null)
            {
                TheType.IsBlockMode = bool.Parse(TheNode.Attributes["IsBlock"].Value);
            }

            foreach (XmlNode FieldElement in TheNode.SelectNodes("Field"))
            {
                // LoadField adds the field to TheType.Fields through the Field constructor's owner
                // argument, so its return value is not needed here.
                this.LoadField(FieldElement, TheType.Fields, SymbolSharing.AccessMode.ReadWrite);
            }
        }
        /// <summary>
        /// Loads a function block's comment, its synchronous flag and four field groups taken from
        /// the InputFields, InOutFields, OutputFields and Parameters wrappers. Only Parameters is
        /// loaded with ReadWrite, so only parameter fields read an explicit Access attribute.
        /// </summary>
        void LoadFunctionBlockDataType(XmlNode TheNode, FunctionBlockDataType TheType)
        {
            LoadMultiLanguageStringComment(TheNode["Comment"], TheType.Comment);
            if (TheNode.Attributes["Synchronous"] != null)
            {
                // Unlike the structure loader, this is an exact, case-sensitive test: "True" or
                // any other text gives false, and nothing throws.
                TheType.Synchronous = (TheNode.Attributes["Synchronous"].Value == "true");
            }

            foreach (XmlNode FieldElement in TheNode.SelectNodes("InputFields/Field"))
            {
                this.LoadField(FieldElement, TheType.InputFields, SymbolSharing.AccessMode.Read);
            }

            foreach (XmlNode FieldElement in TheNode.SelectNodes("InOutFields/Field"))
            {
                this.LoadField(FieldElement, TheType.InOutFields, SymbolSharing.AccessMode.Read);
            }

            foreach (XmlNode FieldElement in TheNode.SelectNodes("OutputFields/Field"))
            {
                this.LoadField(FieldElement, TheType.OutputFields, SymbolSharing.AccessMode.Write);
            }

            foreach (XmlNode FieldElement in TheNode.SelectNodes("Parameters/Field"))
            {
                this.LoadField(FieldElement, TheType.Parameters, SymbolSharing.AccessMode.ReadWrite);
            }
        }

        /// <summary>
        /// Builds one field from a Field element and attaches it to Owner. ID and Name are
        /// required, and a missing one throws. A basic kind is read from DataTypeKind, a complex
        /// type through ComplexDataTypeId, then the display name, string length, access, comment,
        /// address, ranges, unit and bit slice.
        /// </summary>
        Field LoadField(XmlNode TheNode, FieldList Owner, AccessMode TargetedAccessMode)
        {
            XmlAttribute Attr;

            string TheID = TheNode.Attributes["ID"].Value;
            string TheName = TheNode.Attributes["Name"].Value;

            Field TheField = new Field(Owner, TheID, TheName);

            Attr = TheNode.Attributes["DataTypeKind"];
            if (Attr != null)
            {
                DataTypeKind Kind = (DataTypeKind)Enum.Parse(typeof(DataTypeKind), Attr.Value);
                // Only kinds ordered before NamedBasicType in the enum are stored as the field's
                // own kind. Complex kinds are expressed by AttachedType from ComplexDataTypeId
                // instead.
                if (Kind < DataTypeKind.NamedBasicType)
                {
                    TheField.DataTypeKind = Kind;
                }               
            }

            Attr = TheNode.Attributes["ComplexDataTypeId"];
            if (Attr != null)
            {
                // This may load the referenced data type right now if it has not been processed
                // yet. It returns null, after reporting, when the ID is unknown.
                TheField.AttachedType = this.GetDataTypeReference(Attr.Value);
            }

            if (TheNode.Attributes["UserVisibleType"] != null)
            {
                TheField.UserVisibleTypeName = TheNode.Attributes["UserVisibleType"].Value;
            }

            TheField.StringLength = LoadXmlStringInfo(TheNode, 0, this); 

            // The Access attribute is read only for ReadWrite targets. Other targets leave Access
            // as the Field constructor set it, and an unparsable value is silently ignored.
            if (TargetedAccessMode == AccessMode.ReadWrite)
            {
                Attr = TheNode.Attributes["Access"];
                AccessMode Mode;
                if (Attr != null && Enum.TryParse<AccessMode>(Attr.Value, out Mode))
                {
                    TheField.Access = Mode;
                }
            }

            LoadMultiLanguageStringComment(TheNode["Comment"], TheField.Comment);

            LoadXmlAddress(TheNode, TheField.Address);

            LoadXmlRangeDefinition(TheNode, TheField.RangeDefinition, this);
            // Same unit rule as in LoadNamedBasicDataType: remove an existing unit when the XML
            // has none usable, or create and fill one when the XML has a valued Unit and the field
            // has none.
            if (LoadXmlUnit(TheNode["Unit"], TheField.Unit, this))
            {
                if (TheField.Unit != null)
                {
                    TheField.Unit = null;
                }
                else
                {
                    TheField.Unit = new Unit();
                    LoadXmlUnit(TheNode["Unit"], TheField.Unit, this);
                }
            }

            LoadXmlBitsManagement(TheNode, TheField.BitsDefinition, this);
            
            return (TheField);
        }

        /// <summary>
        /// Walks one level of the symbol tree. Each SymbolGroup child becomes a group that is
        /// filled recursively, then each Symbol child is loaded into Owner. The result is false if
        /// a group name at this level or any symbol directly under TheNode failed.
        /// </summary>
        bool LoadSymbolsList(XmlNode TheNode, SymbolsGroup Owner)
        {
            bool FullyLoaded = true;

            foreach (XmlNode GroupNode in TheNode.SelectNodes("SymbolGroup"))
            {
                string TheID = GroupNode.Attributes["ID"].Value;
                string TheGroupName = GroupNode.Attributes["Name"].Value;

                // A group whose name fails the IEC name check is skipped along with everything
                // inside it, and the failure is reported to both the link and OnError.
                if (Utilities.IsItemNameIECCompatible(TheGroupName) == false)
                {
                    String Msg = "SymbolsGroup definition Error, Invalid Name for " + TheID + "/" + TheGroupName + " in " + XmlUtiliies.GetXPathOfNode(GroupNode);
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFilesCorrupted, Msg);
                    this.OnError(this, ErrorCodes.SourceParsingFailed, Msg);
                    FullyLoaded = false;
                    continue;
                }

                SymbolsGroup TheGroup = new SymbolsGroup(_AssociatedLink, Owner, TheID, TheGroupName);
                TheGroup.Origin = LoadXmlOrigin(GroupNode,this);

                LoadMultiLanguageStringComment(GroupNode["Comment"], TheGroup.Comment);

                LoadXmlItemExtension(GroupNode, TheGroup,this);

                // The recursion's own result is not folded into FullyLoaded, so failures deeper in
                // the tree do not change this level's return value.
                this.LoadSymbolsList(GroupNode, TheGroup);
            }

            foreach (XmlNode SymbolNode in TheNode.SelectNodes("Symbol"))
            {
                // &= keeps loading the remaining symbols after a failure while still remembering
                // it. For example, true, false, true gives false.
                FullyLoaded &= this.LoadASymbol(SymbolNode, Owner);
            }

            return (FullyLoaded);
        }

        /// <summary>
        /// Creates one symbol under Owner and loads its properties. It returns false and reports
        /// when the name is not IEC-compatible or when loading throws an internal or engine
        /// exception.
        /// </summary>
        bool LoadASymbol(XmlNode TheItem, SymbolsGroup Owner)
        {
            Symbol TheSymbol = null;

            // The ID and name start as empty strings so the error message in the catch can be
            // built even if reading the attributes was what failed.
            string TheName = "";
            string TheID = "";

            try
            {
                TheID = TheItem.Attributes["ID"].Value;
                TheName = TheItem.Attributes["Name"].Value;

                if (Utilities.IsItemNameIECCompatible(TheName) == false)
                {
                    String Msg = "Symbol definition Error, Invalid Name for " + TheID + "/" + TheName + " in " + XmlUtiliies.GetXPathOfNode(TheItem);
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFilesCorrupted, Msg);
                    this.OnError(this, ErrorCodes.SourceParsingFailed, Msg);
                    // This early return happens before the Symbol is constructed, so nothing needs
                    // disposing.
                    return (false);
                }

                TheSymbol = new Symbol(_AssociatedLink, Owner, TheID, TheName);
                TheSymbol.Origin = LoadXmlOrigin(TheItem, this);

                XmlAttribute Attr = TheItem.Attributes["Signature"];
                if (Attr != null)
                {
                    TheSymbol.Signature = Attr.Value;
                }

                // The base loader runs after Origin and Signature and before Synchronous. Its own
                // errors are reported inside it without throwing, so the symbol stays in place.
                this.LoadASymbolBase(TheItem, TheSymbol);

                Attr = TheItem.Attributes["Synchronous"];
                if (Attr != null)
                {
                    TheSymbol.Synchronous = (Attr.Value == "true");
                }
            }
            catch (Exception ex)
            {
                // Only internal and engine exceptions are absorbed here; any other exception is
                // rethrown to the caller unchanged.
                if (!IsInternalException(ex) && !IsEngineException(ex))
                {
                    throw;
                }

                // Should not break whole loading due to one symbol
                if(TheSymbol != null)
                {
                    // The half-built symbol is disposed so it does not remain in the model in a
                    // partial state.
                    TheSymbol.Dispose();
                }

                String Msg = "Symbol definition Error for " + TheID + "/" + TheName + " in " + XmlUtiliies.GetXPathOfNode(TheItem);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFilesCorrupted, Msg);

                OnError(this, ErrorCodes.SourceParsingFailed, Msg);

                return false;
            }

            return (true);
        }

        /// <summary>
        /// Loads what symbols and sub-symbols share: kind, comment, address, access, display name,
        /// then either basic-type details or sub-symbols of the attached complex type, and finally
        /// modification rate and extension. For sub-symbols (ForSubSymbol true) the kind and
        /// attached type come from the existing object instead of the XML.
        /// </summary>
        void LoadASymbolBase(XmlNode TheSymbolBaseNode, SymbolBase TheSymbolBase, bool ForSubSymbol = false)
        {
            XmlAttribute Attr;

            DataTypeKind Type;

            if (ForSubSymbol == false)
            {
                // The DataTypeKind attribute is required for top-level symbols. Without it, Attr
                // is null and the next line throws.
                Attr = TheSymbolBaseNode.Attributes["DataTypeKind"];
                string ItemType = Attr.Value;
                switch (ItemType)
                {
                    // Complex kinds are matched by exact text first. Anything else goes through a
                    // case-insensitive enum parse, so "int" or "INT" resolve the same way if such
                    // a member exists.
                    case "NamedBasicType":
                        Type = DataTypeKind.NamedBasicType;
                        break;
                    case "Enumeration":
                        Type = DataTypeKind.Enumeration;
                        break;
                    case "Array":
                        Type = DataTypeKind.Array;
                        break;
                    case "Structure":
                        Type = DataTypeKind.Structure;
                        break;
                    case "FunctionBlock":
                        Type = DataTypeKind.FunctionBlock;
                        break;
                    default:
                        if (Enum.TryParse<DataTypeKind>(ItemType, true, out Type) == false)
                        {
                            String Msg = "Symbol Type not supported for Symbol: " + TheSymbolBase.ID + " in "+XmlUtiliies.GetXPathOfNode(TheSymbolBaseNode);
                            this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFilesCorrupted, Msg);
                            OnError(this, ErrorCodes.SourceParsingFailed, Msg);
                            // An unknown kind stops this method before the address, access, range,
                            // unit, rate and extension are read, but the symbol itself is kept by
                            // the caller.
                            return;
                        }
                        break;
                }
            }
            else
            {
                Type = TheSymbolBase.DataTypeKind;
            }

            if (ForSubSymbol)
            {
                // A sub-symbol's XML comment goes to LocalComment, so it does not replace the
                // Comment a sub-symbol may carry from elsewhere.
                LoadMultiLanguageStringComment(TheSymbolBaseNode["Comment"], ((SubSymbol)TheSymbolBase).LocalComment);
            }
            else
            {
                LoadMultiLanguageStringComment(TheSymbolBaseNode["Comment"], TheSymbolBase.Comment);
            }

            LoadXmlAddress(TheSymbolBaseNode, TheSymbolBase.Address);

            Attr = TheSymbolBaseNode.Attributes["Access"];
            if(Attr != null)
            {
                AccessMode _MODE;
                // An unparsable Access value is reported but the previous Access is kept, and
                // loading continues.
                if (Enum.TryParse<AccessMode>(Attr.Value, out _MODE))
                {
                    TheSymbolBase.Access = _MODE;
                }
                else
                {
                    String Msg = "Access value not supported for Symbol: " + TheSymbolBase.ID + " in " + XmlUtiliies.GetXPathOfNode(TheSymbolBaseNode); ;
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFilesCorrupted, Msg);
                }
            }

            Attr = TheSymbolBaseNode.Attributes["UserVisibleType"];
            if(Attr != null)
            {
                string Alias = Attr.Value;
                // The display name is assigned only when it differs from the current one.
                if(Alias != TheSymbolBase.UserVisibleTypeName)
                {
                    TheSymbolBase.UserVisibleTypeName = Alias;
                }
            }

            // Basic kinds sort before NamedBasicType. For sub-symbols this branch does nothing,
            // because LoadASubSymbol loads ranges and units itself afterwards.
            if (Type < DataTypeKind.NamedBasicType)
            {
                if (!ForSubSymbol)
                {
                    TheSymbolBase.DataTypeKind = Type;

                    LoadXmlRangeDefinition(TheSymbolBaseNode, TheSymbolBase.RangeDefinition, this);

                    LoadXmlBitsManagement(TheSymbolBaseNode, TheSymbolBase.BitsDefinition, this);
                    // Same unit rule as for fields: a true result either removes the existing unit
                    // or creates one and fills it with a second call.
                    if (LoadXmlUnit(TheSymbolBaseNode["Unit"], TheSymbolBase.Unit, this))
                    {
                        if (TheSymbolBase.Unit != null)
                        {
                            TheSymbolBase.Unit = null;
                        }
                        else
                        {
                            TheSymbolBase.Unit = new Unit();
                            LoadXmlUnit(TheSymbolBaseNode["Unit"], TheSymbolBase.Unit, this);
                        }
                    }

                    // String length is read only for String and WString symbols. Other basic kinds
                    // keep their current StringLength.
                    if (Type == DataTypeKind.String || Type == DataTypeKind.WString)
                    {
                        TheSymbolBase.StringLength = LoadXmlStringInfo(TheSymbolBaseNode, 0, this);
                    }
                }
            }
            else
            {
                if (ForSubSymbol == false)
                {
                    // Top-level symbols look up their complex type directly in _ListOfDataTypes by
                    // ID. Sub-symbols keep the AttachedType they already have.
                    Attr = TheSymbolBaseNode.Attributes["ComplexDataTypeId"];
                    if (Attr != null)
                    {
                        TheSymbolBase.AttachedType = this._ListOfDataTypes.GetByID(Attr.Value);
                    }
                }

                try
                {

                    if (TheSymbolBase.AttachedType != null)
                    {
                        // Only types that manage sub-elements have their SubSymbols/SubSymbol
                        // children read. For other types those children are ignored.
                        if (TheSymbolBase.AttachedType.ManageSubElements)
                        {
                            XmlNode SubSymbolGroupNode = TheSymbolBaseNode.SelectSingleNode("SubSymbols");

                            if (SubSymbolGroupNode != null)
                            {
                                foreach (XmlNode SubSymbolNode in SubSymbolGroupNode.SelectNodes("SubSymbol"))
                                {
                                    // Each child updates an existing sub-symbol. For nested
                                    // complex members this re-enters LoadASymbolBase, so deeper
                                    // members are handled recursively.
                                    LoadASubSymbol(SubSymbolNode, TheSymbolBase);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An internal or engine exception from one sub-symbol stops the remaining
                    // sub-symbols of this symbol. It is recorded, and the rate and extension below
                    // are still loaded.
                    if (!IsInternalException(ex) && !IsEngineException(ex))
                    {
                        throw;
                    }

                    // Should not break whole loading due to one symbol

                    String Msg = "SubSymbol definition error in : " + TheSymbolBase.ID + " in " + XmlUtiliies.GetXPathOfNode(TheSymbolBaseNode);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFilesCorrupted, Msg);
                }

            }

            LoadXmlValueModificationRate(TheSymbolBaseNode, TheSymbolBase.ValueModificationRate,this);

            LoadXmlItemExtension(TheSymbolBaseNode, TheSymbolBase,this);

        }

        /// <summary>
        /// Applies a SubSymbol element to a sub-symbol that already exists on TheSymbolBase; it
        /// never creates one. The match is first by ID, then by name. The ID attribute is required.
        /// </summary>
        private void LoadASubSymbol(XmlNode TheSubSymbolNode, SymbolBase TheSymbolBase)
        {
            string TheID = TheSubSymbolNode.Attributes["ID"].Value;

            // It could be that a subsymbol exists with different ID in Export file
            // i.e.
            // A structure without ASubSymbol defined in Sources for its members because its types has been shared before
            // Structure.Member1 [iSubSymbol ID = 45]
            // And then a structure was shared again with a subsymbol for this member, IDs are incremented client side and a new one will be attributed to the subsymbol in export 
            // Structure.Member1 [iSubSymbol ID = 33]
            //
            // With current mechanism the could be problem for reconciliation of subsymbols
            SubSymbol TheSubSymbol = TheSymbolBase.SubSymbols.GetByID(TheID);
            if (TheSubSymbol == null)
            {
                XmlAttribute IDAttr = TheSubSymbolNode.Attributes["Name"];
                if(IDAttr != null)
                {
                    string NameValue = IDAttr.Value;
                    // Matching by name renumbers the existing sub-symbol to the ID in the file, so
                    // later lookups by that ID succeed. For example, a member found by name with
                    // ID 45 becomes ID 33.
                    TheSubSymbol = TheSymbolBase.SubSymbols.GetByName(NameValue);
                    if (TheSubSymbol != null)
                    {
                        TheSubSymbol.ID = TheID;
                    }
                }
            }
            
            if (TheSubSymbol != null)
            {
                // The shared pass runs first. Ranges, unit and address are then applied, since the
                // shared pass skips ranges and units for sub-symbols.
                LoadASymbolBase(TheSubSymbolNode, TheSubSymbol, true);

                if (TheSubSymbol.RangeDefinition != null) 
                {
                    LoadXmlRangeDefinition(TheSubSymbolNode, TheSubSymbol.RangeDefinition, this);
                }

                if (TheSubSymbol.Unit != null)
                {
                    // Only an existing unit is updated. LoadXmlUnit's return value is ignored
                    // here, so a sub-symbol's unit is neither removed nor created by this call.
                    LoadXmlUnit(TheSubSymbolNode["Unit"], TheSubSymbol.Unit, this);
                }

                LoadXmlAddress(TheSubSymbolNode, TheSubSymbol.Address);
            }
            else
            {
                // A sub-symbol that matches neither ID nor name is reported and skipped; loading
                // goes on with the next one.
                String Msg = "Failed to found SubSymbol : " + TheID + " for Symbol " + TheSymbolBase.FullName;
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFilesCorrupted, Msg);
            }

        }

        /// <summary>
        /// Reads an optional Address child into TheAddress. Without one the address is left
        /// untouched. Indirect mode defaults to None when the Address element lacks it, and
        /// unlocated details are read only for Both or UnlocatedOnly addresses.
        /// </summary>
        public static void LoadXmlAddress(XmlNode TheNode, SymbolAddress TheAddress)
        {
            XmlNode Node = TheNode["Address"];
            if (Node != null)
            {
                XmlAttribute Attr = Node.Attributes["LocatedType"];
                if (Attr != null)
                {
                    // Only "Both" changes LocatedType. Any other value leaves the type TheAddress
                    // already had.
                    switch (Attr.Value)
                    {
                        case "Both":
                            TheAddress.LocatedType = LocatingType.BothAddresses;
                            break;
                    }
                }

                Attr = Node.Attributes["NetworkAddress"];
                if (Attr != null)
                {
                    TheAddress.NetworkAddress = Attr.Value;
                }

                Attr = Node.Attributes["IndirectAccessMode"];
                if (Attr != null)
                {
                    // Enum.Parse throws on a value that is not an IndirectAccessMode name.
                    TheAddress.Indirect = (IndirectAccessMode)Enum.Parse(typeof(IndirectAccessMode), Attr.Value);
                }
                else
                {
                    TheAddress.Indirect = IndirectAccessMode.None;
                }

                XmlNode UAddress = Node["UnlocatedAddress"];
                if (UAddress != null)
                {
                    // UnlocatedOnly can only come from TheAddress's prior state, since this method
                    // sets no value other than BothAddresses.
                    if ((TheAddress.LocatedType == LocatingType.BothAddresses) || (TheAddress.LocatedType == LocatingType.UnlocatedOnly))
                    {
                        Attr = UAddress.Attributes["Name"];
                        if (Attr != null)
                        {
                            // A Name selects named addressing and Base/Offset are then not read.
                            // Without a Name, Base switches to internal addressing and Offset is
                            // read on its own.
                            TheAddress.UnlocatedAddress.InternalAddressing = false;
                            TheAddress.UnlocatedAddress.Name = Attr.Value;
                        }
                        else
                        {
                            Attr = UAddress.Attributes["Base"];
                            if (Attr != null)
                            {
                                TheAddress.UnlocatedAddress.InternalAddressing = true;
                                // UInt32.Parse throws on negative or non-numeric text.
                                TheAddress.UnlocatedAddress.Base = UInt32.Parse(Attr.Value);
                            }

                            Attr = UAddress.Attributes["Offset"];
                            if (Attr != null)
                            {
                                TheAddress.UnlocatedAddress.Offset = UInt32.Parse(Attr.Value);
                            }
                        }
                        // IndirectOffset is read in both the named and the Base/Offset case.
                        Attr = UAddress.Attributes["IndirectOffset"];
                        if (Attr != null)
                        {
                            TheAddress.UnlocatedAddress.IndirectOffset = UInt32.Parse(Attr.Value);
                        }
                    }
                }
            }
        }

        // Static Helpers
        public static void LoadMultiLanguageStringComment(XmlNode TheNode, MultiLanguageString TheComment)
        {
            // When a Comment element exists, each Text child is added through AddString; existing
            // entries are not cleared first. Each Text needs a Language attribute, or the lookup
            // throws.
            if (TheNode != null)
            {
                foreach (XmlNode Text in TheNode.SelectNodes("Text"))
                {
                    TheComment.AddString(Text.InnerText, Text.Attributes["Language"].Value);
                }
            }
            else
            {
                // No Comment element means the stored comment is emptied, so a comment removed
                // from the XML disappears from the model.
                if (TheComment.Count>0)
                {
                    TheComment.DeleteAll();
                }
            }
        }

        /// <summary>
        /// Returns whether the caller must change the unit object rather than fill it. It is true
        /// when no node exists but TheUnit does (remove it), when the node has no Value (remove
        /// it), or when it has a Value but TheUnit is null (create it). It is false when both are
        /// absent or TheUnit was just filled.
        /// </summary>
        public static bool LoadXmlUnit(XmlNode TheNode, Unit TheUnit, IModuleExecutionContext InstanceInUse)
        {
            if (TheNode == null)
            {
                return(TheUnit != null);// True if TheUnit should be removed
            }
            else
            {
                int iScale;

                XmlAttribute Attr = TheNode.Attributes["Value"];
                if (Attr != null)
                {
                    if (TheUnit != null)
                    {
                        TheUnit.Value = Attr.Value;
                        Attr = TheNode.Attributes["Scaling"];
                        if (Attr != null)
                        {
                            // On a failed parse, TryParse sets iScale to 0. The warning is logged
                            // when a context is given, and UnitScaling still becomes 0.
                            if(int.TryParse(Attr.Value,out iScale)==false)
                            {
                                if (InstanceInUse != null)
                                {
                                    String Msg = "UnitScaling value error at " + Utility.XmlUtiliies.GetXPathOfNode(TheNode);
                                    InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFileParseWarning, Msg);
                                }
                            }
                            TheUnit.UnitScaling = iScale;
                        }
                        return false;
                    }
                    else
                        return true;
                }
                else
                    return true; // True if TheUnit should be removed
                
            }
        }

        public static int LoadXmlStringInfo(XmlNode TheNode, int Default, IModuleExecutionContext InstanceInUse)
        {
            int TheLength = Default;

            if (TheNode != null)
            {
                XmlNode TheInfo = TheNode["StringInfo"];
                if (TheInfo != null)
                {
                    // Load Length
                    XmlAttribute Attr = TheInfo.Attributes["Length"];
                    if (Attr != null)
                    {
                        int Length;
                        // When parsing fails, TryParse sets Length to 0, so 0 is returned instead
                        // of Default. For example, Length="abc" yields 0.
                        if(int.TryParse(Attr.Value, out Length)==false)
                        {
                            if (InstanceInUse != null)
                            {
                                String Msg = "Length of String value error at " + Utility.XmlUtiliies.GetXPathOfNode(TheInfo);
                                InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFileParseWarning, Msg);
                            }
                        }
                        TheLength = Length;
                    }
                }
            }

            return(TheLength);
        }

        /// <summary>
        /// Reads StartBitNumber and BitLength from an optional BitsManagement child. Nothing
        /// happens when the child or the target is missing.
        /// </summary>
        public static void LoadXmlBitsManagement(XmlNode TheNode, BitsManagement BitsDefinition, IModuleExecutionContext InstanceInUse)
        {
            XmlNode BitsManagementNode = TheNode["BitsManagement"];
            if (BitsManagementNode == null || BitsDefinition == null)
                return;

            UInt16 Value;
            String ValueStr = "";
            XmlAttribute Attr = BitsManagementNode.Attributes["StartBitNumber"];
            if (Attr != null) ValueStr = Attr.Value;
            // A missing attribute leaves ValueStr empty, so the parse fails. The error is logged
            // and the field is set to 0, which is TryParse's failure value; values above 65535
            // fail the same way.
            if (UInt16.TryParse(ValueStr, out Value) == false)
            {
                if (InstanceInUse != null)
                {
                    String Msg = "StartBitNumber error in " + Utility.XmlUtiliies.GetXPathOfNode(BitsManagementNode);
                    InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFileParseError, Msg);
                }
            }
            BitsDefinition.StartBit = Value;

            ValueStr = "";
            Attr = BitsManagementNode.Attributes["BitLength"];
            if (Attr != null) ValueStr = Attr.Value;
            if (UInt16.TryParse(ValueStr, out Value) == false)
            {
                if (InstanceInUse != null)
                {
                    String Msg = "BitLength error in " + Utility.XmlUtiliies.GetXPathOfNode(BitsManagementNode);
                    InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFileParseError, Msg);
                }                
            }
            BitsDefinition.Length = Value;

        }

        /// <summary>
        /// Reads an optional ValueModificationRate child: the rate kind, then an unsigned TimeBase.
        /// </summary>
        public static void LoadXmlValueModificationRate(XmlNode TheNode, ValueModificationRate Rate,IModuleExecutionContext InstanceInUse)
        {
            XmlNode RateNode = TheNode["ValueModificationRate"];
            if (RateNode == null || Rate == null)
                return;

            ValueModificationRateType RateValue;
            String ValueStr = "";
            XmlAttribute Attr = RateNode.Attributes["RateType"];
            if (Attr != null) ValueStr = Attr.Value;
            // A missing or unknown RateType is logged, and RateType is still assigned TryParse's
            // failure value, the enum's zero value.
            if (Enum.TryParse<ValueModificationRateType>(ValueStr, out RateValue) == false)
            {
                if (InstanceInUse != null)
                {
                    String Msg = "RateType not supported " + Utility.XmlUtiliies.GetXPathOfNode(RateNode);
                    InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFileParseError, Msg);
                }
            }
            Rate.RateType = RateValue;

            ValueStr = "";
            uint TimeValue = 0;
            Attr = RateNode.Attributes["TimeBase"];
            if (Attr != null)
            {
                ValueStr = Attr.Value;
                if (uint.TryParse(ValueStr, out TimeValue) == false)
                {
                    if (InstanceInUse != null)
                    {
                        String Msg = "TimeValue error in " + Utility.XmlUtiliies.GetXPathOfNode(RateNode);
                        InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.ConfigurationFileParseError, Msg);
                    }
                }
                // A bad TimeBase is logged and stored as 0.
                Rate.TimeBase = TimeValue;
            }else
                Rate.RateType = ValueModificationRateType.NotDefined;


        }

        /// <summary>
        /// Creates an item extension from an Extension child that has children and a usable Type.
        /// The provider creates the object, it reads itself from the node, and only then is it
        /// attached to the item.
        /// </summary>
        public static void LoadXmlItemExtension(XmlNode TheNode, IItemCommonProperties TheItem, IModuleExecutionContext InstanceInUse)
        {
            XmlNode ExtNode = TheNode.SelectSingleNode("Extension");
            if (ExtNode != null)
            {
                if (ExtNode.ChildNodes.Count > 0)
                {
                    JaldeMex.SymbolSharing.DataExtension.IItemExtensionType ExtType = JaldeMex.SymbolSharing.DataExtension.IItemExtensionType.IItemExtensionType_UNAVAILABLE;
                    // Type must be present when the element has children, or the lookup throws
                    // before the try block.
                    Enum.TryParse<JaldeMex.SymbolSharing.DataExtension.IItemExtensionType>(ExtNode.Attributes["Type"].Value, out ExtType);
                    if (ExtType == JaldeMex.SymbolSharing.DataExtension.IItemExtensionType.IItemExtensionType_UNAVAILABLE)
                        return;
                    // Construction or deserialization failures are logged and raised as a module
                    // error. Because the assignment comes last, the item keeps its previous
                    // extension in that case.
                    try
                    {
                        JaldeMex.SymbolSharing.DataExtension.IItemExtension ITE = JaldeMex.SymbolSharing.DataExtension.ItemExtensionProvider.CreatesIItemExtension(ExtType, TheItem);
                        ITE.FromSerializer(ExtNode, ExtType);
                        TheItem.ItemExtension = ITE;
                    }
                    catch (Exception ex)
                    {
                        JaldeMex.SymbolSharing.Logging.LogHelper.Error("Sus Module, LoadXmlItemExtension, Impossible to Load Extension", ex);
                        InstanceInUse.RaiseModuleError(ErrorCodes.SourceParsingFailed, "Some Extension were not loaded correctly");
                    }
                }
                
            }

        }

        /// <summary>
        /// Returns the item's Origin, parsed case-insensitively, or UserDefined when the attribute
        /// is absent.
        /// </summary>
        public static OriginType LoadXmlOrigin(XmlNode TheItem, Module InstanceInUse)
        {
            OriginType Origin = OriginType.UserDefined;

            XmlAttribute Attr = TheItem.Attributes["Origin"];
            try
            {
                if (Attr != null)
                {
                    // If the value does not parse, TryParse overwrites Origin with the enum's
                    // default value; the problem is reported only when a module instance is given.
                    if (Enum.TryParse<OriginType>(Attr.Value.ToString(), true, out Origin) == false)
                    {
                        if (InstanceInUse != null)
                        {
                            String Msg = "In " + Utility.XmlUtiliies.GetXPathOfNode(TheItem) + " ,Origin is not recognized as a possible value";
                            InstanceInUse._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.XmlParsingError, Msg);
                        }
                    }
                }
            }
            catch
            {
            }

            return (Origin);
        }

        /// <summary>
        /// Replaces all limits of TheRange with the RangeDefinition content: SimpleRange entries
        /// first, then SimpleValue entries. Nothing changes when the element or the target is
        /// missing.
        /// </summary>
        public static void LoadXmlRangeDefinition(XmlNode TheNode, RangeDefinition TheRange, Module InstanceInUse)
        {
            XmlNode RangeNode = TheNode["RangeDefinition"];
            if (RangeNode == null || TheRange == null)
                return;

            // The value type is captured before Clear so every bound and value is converted with
            // the range's own type.
            DataTypeKind ValueType = TheRange.RangeValueDataType;
            TheRange.Clear();

            foreach (XmlNode RangeElement in RangeNode.SelectNodes("SimpleRange"))
            {
                SimpleRange NewRange = new SimpleRange(TheRange);

                // LimitsType, and the LowerValue, UpperValue and Step children with their Value
                // attributes, are all required; a missing one throws.
                NewRange.RangeType = (RangeSetType)Enum.Parse(typeof(RangeSetType), RangeElement.Attributes["LimitsType"].Value);

                NewRange.LowerValue = Utilities.MakeValueForType(RangeElement["LowerValue"].Attributes["Value"].Value, ValueType);
                LoadMultiLanguageStringComment(RangeElement["LowerValue"]["Comment"], NewRange.LowerValueDescription);

                NewRange.UpperValue = Utilities.MakeValueForType(RangeElement["UpperValue"].Attributes["Value"].Value, ValueType);
                LoadMultiLanguageStringComment(RangeElement["UpperValue"]["Comment"], NewRange.UpperValueDescription);


                NewRange.Step = Utilities.MakeValueForType(RangeElement["Step"].Attributes["Value"].Value, ValueType);
                LoadMultiLanguageStringComment(RangeElement["Step"]["Comment"], NewRange.StepDescription);

                TheRange.Add(NewRange);
            }

            foreach (XmlNode RangeElement in RangeNode.SelectNodes("SimpleValue"))
            {
                SimpleValue NewValue = new SimpleValue(TheRange);

                NewValue.Value = Utilities.MakeValueForType(RangeElement.Attributes["Value"].Value, ValueType);

                LoadMultiLanguageStringComment(RangeElement["Comment"], NewValue.ValueDescription);

                TheRange.Add(NewValue);
            }
        }

        /// <summary>
        /// Resolves a type ID for fields. A type not yet processed is loaded on the spot and then
        /// taken from its entry, so references to types defined later in the file still work.
        /// Unknown IDs are reported to the link and through RaiseError, and null is returned.
        /// </summary>
        DataTypeBase GetDataTypeReference(string TypeSourceID)
        {
            DataTypeBase TheType = null;
            SourceDataTypeElement DataTypeEntry;

            if (_DataTypesToProcess.TryGetValue(TypeSourceID, out DataTypeEntry))
            {
                // The Done flag keeps an already loaded type from being loaded a second time.
                if (DataTypeEntry.Done == false)
                {
                    this.LoadADataType(DataTypeEntry.SourceLocation, DataTypeEntry);
                }
                TheType = DataTypeEntry.CreatedType;
            }
            else
            {
                String Msg = "The DataType " + TypeSourceID + " is referenced but no definition has been found";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.XmlParsingError, Msg);
                RaiseError(ErrorCodes.SourceParsingFailed, Msg);
            }

            return (TheType);
        }

        /// <summary>
        /// Writes one link as an optional set of container properties followed by a SymbolContainer
        /// element that holds ID, Name, DataTypes and Symbols. Data types are written before
        /// symbols, the same order in which the loaders resolve type references.
        /// </summary>
        public void SaveContainer(XmlNode Owner, IInternalSymbolsLink TheLink)
        {
            // Settings are read first because _PublishContainerProperties, tested next, depends on
            // them.
            GetModuleSettings();
            
            if( _PublishContainerProperties )
            {
                EngineContentDump.SaveLinkInfoAsContainerProperties(Owner, TheLink, String.Empty);
            }
            
            XmlNode TheContainer = Owner.OwnerDocument.CreateElement("SymbolContainer");
            Owner.AppendChild(TheContainer);

            SymbolsContainerIdentifier TheContainerInformation;
            string TheName;

            // The "Default" fallback name is only used when the link has no source container;
            // otherwise the source container's name is written.
            if (string.IsNullOrEmpty(TheLink.Name))
            {
                TheName = "Default";
            }
            else
            {
                TheName = TheLink.Name;
            }
            
            if (TheLink.SourceSymbolContainer != null)
            {
                TheContainerInformation = TheLink.SourceSymbolContainer;
            }
            else
            {
                TheContainerInformation = new InternalSymbolsContainerIdentifier(TheName);
            }

            AddAttribute(TheContainer, "ID", TheLink.ID);
            AddAttribute(TheContainer, "Name", TheContainerInformation.Name);

            XmlNode TheDataTypeListNode = Owner.OwnerDocument.CreateElement("DataTypes");
            TheContainer.AppendChild(TheDataTypeListNode);

            this.SaveDataTypeList(TheDataTypeListNode, TheLink.DataTypes);


            XmlNode TheSymbolListNode = Owner.OwnerDocument.CreateElement("Symbols");
            TheContainer.AppendChild(TheSymbolListNode);

            this.SaveSymbolList(TheSymbolListNode, TheLink.Symbols);
        }

        // Some common methods for Save/Load of commononproperties
        public static void AddAttribute(XmlNode Node, string Name, string Value)
        {
            // The attribute is created from Node's owning document, so it can be appended to Node.
            XmlAttribute Attr = Node.OwnerDocument.CreateAttribute(Name);
            Attr.Value = Value;
            Node.Attributes.Append(Attr);
        }

        /// <summary>
        /// Writes a Comment element with one Text per language, matching what
        /// LoadMultiLanguageStringComment reads. An empty comment writes nothing, which reloads as
        /// a cleared comment.
        /// </summary>
        public static void PublishMultiLanguageStringComment(XmlNode Owner, MultiLanguageString TheComment)
        {
            if (TheComment.Count == 0)
            {
                return;
            }

            XmlNode TheCommentNode = Owner.OwnerDocument.CreateElement("Comment");

            foreach (string Lng in TheComment.Languages)
            {
                XmlNode TheTextNode = Owner.OwnerDocument.CreateElement("Text");
                AddAttribute(TheTextNode, "Language", Lng);

                // ToString(Lng, false) gives the text stored for that language.
                TheTextNode.InnerText = TheComment.ToString(Lng, false);
                TheCommentNode.AppendChild(TheTextNode);
            }

            Owner.AppendChild(TheCommentNode);
        }
    }
}
