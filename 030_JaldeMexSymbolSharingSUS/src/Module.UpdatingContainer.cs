/*
 * Merges an XML symbol container into the module's in-memory data types and groups, and also
 * writes range definitions to XML and runs an XSLT post-process over a document.
 * UpdateContainerContent drives the merge: it finds the container, indexes the existing items,
 * collects the groups and types the XML declares into pending dictionaries, builds the group tree,
 * updates each data type, then handles symbols and the leftover entries. The pending and existing
 * dictionaries are fields shared by these methods, and the Done flag on each pending entry lets
 * later passes skip items already handled by recursion. Most data problems are recorded with
 * _AssociatedLink.AddDataErrorInfo and OnError instead of being thrown to the caller.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.SUS
{
    public partial class Module : IModuleExtension, IDisposable, IModuleExecutionContext
    {
        #region Publish extended data
        /// <summary>
        /// Appends nothing when TheRange is null. When the range is empty it appends only an empty
        /// RangeDefinition element. Otherwise each entry becomes a child of that element, in the
        /// range's enumeration order.
        /// </summary>
        public static void PublishRangeDefinition(XmlNode Owner, RangeDefinition TheRange)
        {
            if (TheRange == null)
                return;

            // The element is attached before the empty check, so an empty range still leaves a
            // RangeDefinition marker in the output.
            XmlNode node = Owner.OwnerDocument.CreateElement("RangeDefinition");
            Owner.AppendChild(node);

            if (TheRange.Count == 0)
                return;

            foreach (var item in TheRange)
            {
                // Every item that is not a SimpleValue goes to the else branch and is cast to
                // SimpleRange.
                if (item is SimpleValue)
                {
                    XmlNode ValueNode = Owner.OwnerDocument.CreateElement("SimpleValue");
                    SimpleValue ValueItem = item as SimpleValue;
                    AddAttribute(ValueNode, "Value", ValueItem.Value.ToString());
                    // The description child is written only when it has at least one entry, so
                    // values without text carry only the Value attribute.
                    if (ValueItem.ValueDescription.Count > 0)
                    {
                        PublishMultiLanguageStringComment(ValueNode, ValueItem.ValueDescription);
                    }
                    node.AppendChild(ValueNode);
                }
                else
                {
                    XmlNode SimpleRangeNode = node.OwnerDocument.CreateElement("SimpleRange");
                    SimpleRange SimpleItem = item as SimpleRange;
                    // The limits kind is written through PrimaryName() rather than the enum's own
                    // ToString().
                    AddAttribute(SimpleRangeNode, "LimitsType", SimpleItem.RangeType.PrimaryName());
                    XmlNode StepNode = node.OwnerDocument.CreateElement("Step");
                    AddAttribute(StepNode, "Value", SimpleItem.Step.ToString());
                    if (SimpleItem.StepDescription.Count > 0)
                    {
                        PublishMultiLanguageStringComment(StepNode, SimpleItem.StepDescription);
                    }
                    // Children go in a fixed order: Step, then UpperValue, then LowerValue.
                    SimpleRangeNode.AppendChild(StepNode);
                    XmlNode UpperNode = node.OwnerDocument.CreateElement("UpperValue");
                    AddAttribute(UpperNode, "Value", SimpleItem.UpperValue.ToString());
                    if (SimpleItem.UpperValueDescription.Count > 0)
                    {
                        PublishMultiLanguageStringComment(UpperNode, SimpleItem.UpperValueDescription);
                    }
                    SimpleRangeNode.AppendChild(UpperNode);
                    XmlNode LowerNode = node.OwnerDocument.CreateElement("LowerValue");
                    AddAttribute(LowerNode, "Value", SimpleItem.LowerValue.ToString());
                    if (SimpleItem.LowerValueDescription.Count > 0)
                    {
                        PublishMultiLanguageStringComment(LowerNode, SimpleItem.LowerValueDescription);
                    }
                    SimpleRangeNode.AppendChild(LowerNode);
                    node.AppendChild(SimpleRangeNode);
                }
            }
        }
        #endregion

        #region Apply Post Process
        /// <summary>
        /// Looks up XsltFileName relative to the module folder and transforms TheDoc through it. On
        /// success it returns the transformed document. When the stylesheet is missing, it raises
        /// ModuleCantFindFile and returns null. Any exception during load, transform or reload
        /// raises ModuleCustumError and returns null.
        /// </summary>
        public XmlDocument ApplyPostProcess(XmlDocument TheDoc, string XsltFileName)
        {
            XmlDocument Result = null;
            String XsltFilePath = Path.Combine(SymbolsSharingManager.ModuleFolder, XsltFileName);
            // GetTempFileName creates an empty file on disk right away, which is why the delete at
            // the end runs even on the missing-stylesheet path.
            String ResultFilePath = Path.GetTempFileName();
            if (File.Exists(XsltFilePath))
            {
                XslCompiledTransform TransformProcessor = new XslCompiledTransform();
                // The navigator starts at the document element, so the stylesheet sees the root
                // element as its context node.
                XPathNavigator Nav = TheDoc.DocumentElement.CreateNavigator();
                try
                {
                    TransformProcessor.Load(XsltFilePath);
                    XmlWriterSettings MySetting = new XmlWriterSettings();
                    MySetting.Indent = true;
                    MySetting.IndentChars = "\t";
                    // Writes to the temp file with tab indentation. The writer is closed before
                    // Result.Load so that all output has been flushed to disk when it is read
                    // back.
                    System.Xml.XmlWriter xmlwriter = XmlWriter.Create(ResultFilePath, MySetting);
                    TransformProcessor.Transform(Nav, xmlwriter);
                    xmlwriter.Close();
                    Result = new XmlDocument();
                    Result.Load(ResultFilePath);
                }
                catch (Exception ex)
                {
                    String ErrorString = "PostProcess Error : " + ex.Message;
                    // The log line carries the associated format ID so failures can be traced to
                    // the link format that asked for the post-process.
                    LogHelper.Error("Format : " + _AssociatedLinkFormat.ID + ", " + ErrorString);
                    RaiseModuleError(ErrorCodes.ModuleCustumError, ErrorString);
                    return null;
                }
            }
            else
            {
                String ErrorString = "PostProcess File " + XsltFileName + " not found";
                LogHelper.Error("Format : " + _AssociatedLinkFormat.ID + ", Configuration Error : " + ErrorString);
                RaiseModuleError(ErrorCodes.ModuleCantFindFile, ErrorString);
            }
            // The intermediate file is used only to move the transform output into an XmlDocument
            // and is removed once Result holds the content.
            if (File.Exists(ResultFilePath))
                File.Delete(ResultFilePath);
            return Result;
        }

        #endregion

        #region Update File in the context of a Link handling

        /// <summary>
        /// Returns false without reading any of its arguments.
        /// </summary>
        public bool UpdateFileAsPartOfLink(string FileName, ISymbolsLink InLink, DataTypesGroup InDataTypeGroup, SymbolsGroup InSymbolsGroup)
        {
            return false;
        }
        #endregion

        #region Update Container Content

        /// <summary>
        /// Replaces the module's data types (and then symbols) with the content of the
        /// SymbolContainer child whose ID matches ContainerID. It returns false when no such
        /// container exists or when it lacks a DataTypes or Symbols child, and true once all passes
        /// have run.
        /// </summary>
        internal bool UpdateContainerContent(XmlNode Owner, string ContainerID)
        {
            // The ID is placed inside double quotes in the XPath, so it matches only direct
            // SymbolContainer children of Owner whose ID attribute equals the string exactly.
            string XPath = @"SymbolContainer[@ID=""" + ContainerID + @"""]";
            XmlNodeList NodeList = Owner.SelectNodes(XPath);
            if (NodeList.Count <= 0)
            {
                return false;
            }
            // Fresh pending dictionaries are created on every call so that entries from an earlier
            // container never leak into this merge.
            if (_DataTypesToProcess != null)
                _DataTypesToProcess.Clear();
            _FuturDataTypesGroups = new Dictionary<string, FuturDataTypesGroup>();
            _FuturDataTypeToProcess = new Dictionary<string, FuturDataType>();
            // If several containers share the ID, only the first in document order is used.
            XmlNode TheContainer = NodeList[0];
            // The XmlNode string indexer returns the first child element with that name, or null.
            // The two checks below therefore catch a container that lacks either section.
            XmlNode DataTypeListNode = TheContainer["DataTypes"];
            XmlNode SymbolListNode = TheContainer["Symbols"];
            if (DataTypeListNode == null)
            {
                String TheErrorMessage = "Missing DataTypes Node";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDataFormat, TheErrorMessage);
                OnError(this, ErrorCodes.InvalidDataFormat,
                    TheErrorMessage);
                return false;
            }
            if (SymbolListNode == null)
            {
                String TheErrorMessage = "Missing Symbols Node";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDataFormat, TheErrorMessage);
                OnError(this, ErrorCodes.InvalidDataFormat,
                    TheErrorMessage);
                return false;
            }
            // The steps must run in this order. Existing types are indexed first so the update
            // passes can flag the ones the XML still contains. Groups are built before types so a
            // type's parent group can be looked up by ID. The two Clean calls come last, after
            // every update pass has set its flags.
            _ExistingDataTypes = new Dictionary<string, ExistingDataType>();
            CollectExistingDataTypes(_ListOfDataTypes, null);
            CollectDataTypeListAndGroupsToUpdate(DataTypeListNode, null);
            UpdateDataTypeGroupTree(null);
            UpdateDataTypes(null);
            // Symbols are indexed only after the data type passes have finished.
            _ExistingSymbols = new Dictionary<string, ExistingSymbolListItem>();
            CollectExistingSymbols(_ListOfSymbols, null);
            UpdateSymbolsFromRoot(SymbolListNode, null);
            CleanRemainingDataTypes();
            CleanRemainingSymbols();
            // The working dictionaries are released only on this successful path. The early false
            // returns above leave them allocated until the next call replaces them.
            _ExistingSymbols.Clear();
            _ExistingSymbols = null;
            _ExistingDataTypes.Clear();
            _ExistingDataTypes = null;
            _FuturDataTypeToProcess.Clear();
            _FuturDataTypeToProcess = null;
            _FuturDataTypesGroups.Clear();
            _FuturDataTypesGroups = null;
            return true;
        }

        /// <summary>
        /// Walks the DataTypes tree recursively. It records every DataTypeGroup in
        /// _FuturDataTypesGroups and every DataType in _FuturDataTypeToProcess, each with the ID of
        /// its enclosing group, or null at the top level. For example, a group G1 containing type
        /// T1 yields G1 with parent null and T1 with parent G1.
        /// </summary>
        private void CollectDataTypeListAndGroupsToUpdate(XmlNode Owner, String TheParentID)
        {
            String NodeID = "";
            try
            {
                // Groups at this level are collected, and recursed into, before the data types at
                // this level.
                foreach (XmlNode item in Owner.SelectNodes("DataTypeGroup"))
                {
                    try
                    {
                        FuturDataTypesGroup SourceDataTypeGroupItem = new FuturDataTypesGroup();
                        // A missing ID or Name attribute, a name failing the IEC check, or a
                        // duplicate ID in Dictionary.Add all throw. The inner catch handles these
                        // per group, so the other sibling groups still load.
                        String DataTypeGroupID = item.Attributes["ID"].Value;
                        if (!Utilities.IsItemNameIECCompatible(item.Attributes["Name"].Value))
                            throw new InvalidOperationException("Invalid DataTypesGroup IEC Name");
                        SourceDataTypeGroupItem.ID = DataTypeGroupID;
                        SourceDataTypeGroupItem.SourceLocation = item;
                        SourceDataTypeGroupItem.ParentID = TheParentID;
                        _FuturDataTypesGroups.Add(DataTypeGroupID, SourceDataTypeGroupItem);
                        // The recursion has its own outer catch, so a failure deep inside a
                        // subgroup is reported there and does not abort this loop.
                        CollectDataTypeListAndGroupsToUpdate(item, DataTypeGroupID);
                    }
                    catch
                    {
                        // The error text combines the node's XPath with its ID when one is
                        // present. A group without an ID attribute is reported with an empty name.
                        NodeID = XmlUtiliies.GetXPathOfNode(item);
                        XmlAttribute attr = item.Attributes["ID"];
                        string NameNode = "";
                        if (attr != null)
                        {
                            NameNode = attr.Value.ToString();
                        }
                        String TheErrorMessage = "Can't Load DataTypes Group " + NameNode + " in " + NodeID;
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.UnauthorizedReference, TheErrorMessage);
                        OnError(this, ErrorCodes.InvalidDataFormat,
                            TheErrorMessage);
                    }
                }
                // Unlike the groups, the data types have no per-item catch. The first bad DataType
                // (missing ID or Name, non-IEC name, duplicate ID) jumps to the outer catch, and
                // the types after it at this level are not collected.
                foreach (XmlNode item in Owner.SelectNodes("DataType"))
                {
                    FuturDataType SourceDataTypeItem = new FuturDataType();
                    String DataTypeID = item.Attributes["ID"].Value;
                    if (!Utilities.IsItemNameIECCompatible(item.Attributes["Name"].Value))
                        throw new InvalidOperationException("Invalid DataType IEC Name");
                    SourceDataTypeItem.ID = DataTypeID;
                    SourceDataTypeItem.SourceLocation = item;
                    SourceDataTypeItem.ParentID = TheParentID;
                    _FuturDataTypeToProcess.Add(DataTypeID, SourceDataTypeItem);
                }
            }
            catch
            {
                // The message points at the owner node rather than at the data type that failed.
                NodeID = XmlUtiliies.GetXPathOfNode(Owner);
                String TheErrorMessage = "Invalid DataType ID in " + NodeID;
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidItemID, TheErrorMessage);
                OnError(this, ErrorCodes.InvalidDataFormat,
                    TheErrorMessage);
            }
        }

        /// <summary>
        /// Builds or updates the in-memory group for every pending group. A group that failed,
        /// including one whose parent could not be resolved, is reported here and the loop
        /// continues with the next one.
        /// </summary>
        private void UpdateDataTypeGroupTree(DataTypesGroup OwnerGroup)
        {
            foreach (var item in _FuturDataTypesGroups.Values)
            {
                try
                {
                    // Done is already set on groups that were built earlier as the parent of
                    // another group.
                    if (item.Done)
                        continue;
                    UdateADataTypesGroup(item);
                }
                catch
                {
                    // Every exception from the group update lands here and is recorded with this
                    // message, whatever its cause.
                    String TheErrorMessage = "Invalid DataType Name for " + item.ID + " that do not comply with IEC61131"; ;
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidItemID, TheErrorMessage);
                    OnError(this, ErrorCodes.InvalidDataFormat,
                        TheErrorMessage);
                }
            }
        }

        /// <summary>
        /// Creates or updates the model group for one pending entry. Done is set first, so the loop
        /// in UpdateDataTypeGroupTree skips this group after a recursive call has handled it.
        /// </summary>
        private void UdateADataTypesGroup(FuturDataTypesGroup TheGroupItem)
        {
            TheGroupItem.Done = true;

            String FileGroupID = TheGroupItem.SourceLocation.Attributes["ID"].Value.ToString();
            String FileGroupName = TheGroupItem.SourceLocation.Attributes["Name"].Value.ToString();

            // A group found here already exists in the model and is updated in place. Otherwise a
            // new one is constructed below.
            DataTypesGroup TheTargetGroup = _ListOfDataTypes.GetDataTypesGroupByID(FileGroupID);
            DataTypesGroup TheParentGroup = null;
            // A null or empty ParentID means a top-level group.
            if (!String.IsNullOrEmpty(TheGroupItem.ParentID))
            {
                TheParentGroup = _ListOfDataTypes.GetDataTypesGroupByID(TheGroupItem.ParentID);
                if (TheParentGroup == null)
                {
                    FuturDataTypesGroup TheTmpGroupItem;
                    // The parent is not in the model yet. If the XML declares it, it is built
                    // first through recursion; otherwise the structure is invalid.
                    if (!_FuturDataTypesGroups.TryGetValue(TheGroupItem.ParentID, out TheTmpGroupItem))
                    {
                        String TheErrorMessage = "Failed to load DataType Group " + TheGroupItem.ParentID + "At " +
                            XmlUtiliies.GetXPathOfNode(TheGroupItem.SourceLocation) + ", error in Groups Structure";
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidItemID, TheErrorMessage);
                        OnError(this, ErrorCodes.DataLoadError,
                            TheErrorMessage);
                        // The empty exception only unwinds to UpdateDataTypeGroupTree, because the
                        // error has already been reported with a full message.
                        throw new Exception("");
                    }
                    UdateADataTypesGroup(TheTmpGroupItem);
                }
            }

            if (TheTargetGroup == null)
            {
                TheTargetGroup = new DataTypesGroup(_AssociatedLink, TheParentGroup, FileGroupID, FileGroupName);
            }
            else
            {
                // Flags the existing group as still present, so the later cleanup keeps it. This
                // depends on CollectExistingDataTypes having registered the group under the same
                // ID; if it has not, the indexer throws and the caller reports the failure.
                _ExistingDataTypes[FileGroupID].HasBeenUpdated = true;
                // Update Basics
                TheTargetGroup.Name = FileGroupName;
            }
            // Origin and comment are reloaded from the XML for both new and existing groups.
            TheTargetGroup.Origin = LoadXmlOrigin(TheGroupItem.SourceLocation, this);
            UpdateComment(TheGroupItem.SourceLocation, TheTargetGroup.Comment, true);
        }

        /// <summary>
        /// Runs UpdateADataType once for every pending type that has not been marked Done.
        /// </summary>
        private void UpdateDataTypes(DataTypesGroup OwnerGroup)
        {
            foreach (var item in _FuturDataTypeToProcess.Values)
            {
                if (!item.Done)
                    UpdateADataType(item);
            }
        }

        /// <summary>
        /// Creates, rebuilds or leaves alone one model data type, based on what the XML says and
        /// what already exists.
        /// </summary>
        private void UpdateADataType(FuturDataType TheDataTypeInfo)
        {
            TheDataTypeInfo.Done = true;

            bool HasToBeCreated = true;
            String FileDataTypeID = TheDataTypeInfo.SourceLocation.Attributes["ID"].Value.ToString();
            String FileDataTypeName = TheDataTypeInfo.SourceLocation.Attributes["Name"].Value.ToString();

            // A non-null result means the ID already exists in the model. Its entry in
            // _ExistingDataTypes is then flagged below.
            DataTypeBase TheTargetDataType = _ListOfDataTypes.GetByID(FileDataTypeID);
            DataTypesGroup TheParentGroup = null;
            if (!String.IsNullOrEmpty(TheDataTypeInfo.ParentID))
            {
                TheParentGroup = _ListOfDataTypes.GetDataTypesGroupByID(TheDataTypeInfo.ParentID);
                // A missing parent group is reported but does not stop the update. The type then
                // continues with a null parent.
                if (TheParentGroup == null)
                {
                    String TheErrorMessage = "Failed to load DataType " + TheDataTypeInfo.ID + " At " +
                       XmlUtiliies.GetXPathOfNode(TheDataTypeInfo.SourceLocation) + ", error in Parent Groups Structure";
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidItemID, TheErrorMessage);
                    OnError(this, ErrorCodes.DataLoadError,
                         TheErrorMessage);
                }
                // The resolved parent is stored on the pending entry, and UpdateDataTypeBase later
                // copies it into GroupOwner.
                TheDataTypeInfo.ParentGroup = TheParentGroup;
            }
            if (TheTargetDataType != null)
            {
                _ExistingDataTypes[FileDataTypeID].HasBeenUpdated = true;
                XmlAttribute SignatureAttribute = TheDataTypeInfo.SourceLocation.Attributes["Signature"];
                if (SignatureAttribute != null)
                {
                    // An existing type is rebuilt only when both signatures exist and differ. For
                    // example, stored "A" and XML "A" gives false, so the type is kept unchanged;
                    // XML "B" gives true; a null stored signature gives false. Without a Signature
                    // attribute, HasToBeCreated stays true and the type is always rebuilt.
                    HasToBeCreated = (TheTargetDataType.Signature != null) &&
                                    (TheTargetDataType.Signature.ToString() != SignatureAttribute.Value);
                }
                TheDataTypeInfo.TheDataType = TheTargetDataType;
            }

            if (HasToBeCreated)
            {
                DataTypeKind DataTypeKindValue;
                // The DataTypeKind attribute must be present, because its Value is read directly.
                // Enum.TryParse is case-sensitive and also accepts numeric strings.
                bool CanContinue = Enum.TryParse(TheDataTypeInfo.SourceLocation.Attributes["DataTypeKind"].Value, out DataTypeKindValue);
                if (!CanContinue)
                {
                    String TheErrorMessage = "In " + XmlUtiliies.GetXPathOfNode(TheDataTypeInfo.SourceLocation) + " -> is not recognized as a possible Data Type";
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidItemID, TheErrorMessage);
                    OnError(this, ErrorCodes.DataLoadError, "DataType read error " + TheErrorMessage);
                    // An unknown kind leaves the type untouched apart from the Done and
                    // HasBeenUpdated flags already set above.
                    return;
                }
                // Every case follows the same pattern. A new ID gets a new object of that kind. An
                // existing one is renamed and, if its Kind differs, replaced through
                // ReplaceThisTypeByNewKind. The kind-specific update method then fills in the
                // details from the XML.
                switch (DataTypeKindValue)
                {
                    case DataTypeKind.NamedBasicDataType:
                        // Create the Type
                        if (TheTargetDataType == null)
                        {
                            // New types are constructed already attached to the link and to the
                            // parent group resolved above.
                            TheTargetDataType = new NamedBasicDataType(_AssociatedLink, TheParentGroup, FileDataTypeID, FileDataTypeName);
                        }
                        else
                        {
                            // Update Basics
                            TheTargetDataType.Name = FileDataTypeName;
                            // The XML kind is a DataTypeKind, but the stored kind is compared as a
                            // ComplexDataTypeKind with the same member name.
                            if (TheTargetDataType.Kind != ComplexDataTypeKind.NamedBasicDataType)
                            {
                                // The replacement is a different object, so the variable is
                                // reassigned before it is cast for the kind-specific update.
                                TheTargetDataType = TheTargetDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.NamedBasicDataType);
                                HasToBeCreated = true;
                            }
                        }
                        if (HasToBeCreated)
                        {
                            UpdateNamedBasicDataType(TheTargetDataType as NamedBasicDataType, TheDataTypeInfo);
                        }
                        break;
                    case DataTypeKind.EnumerationDataType:
                        // Create the Type
                        if (TheTargetDataType == null)
                        {
                            TheTargetDataType = new EnumerationDataType(_AssociatedLink, TheParentGroup, FileDataTypeID, FileDataTypeName);
                        }
                        else
                        {
                            // Update Basics
                            TheTargetDataType.Name = FileDataTypeName;
                            if (TheTargetDataType.Kind != ComplexDataTypeKind.EnumerationDataType)
                            {
                                TheTargetDataType = TheTargetDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.EnumerationDataType);
                                HasToBeCreated = true;
                            }
                        }
                        if (HasToBeCreated)
                        {
                            UpdateEnumerationDataType(TheTargetDataType as EnumerationDataType, TheDataTypeInfo);
                        }
                        break;
                    case DataTypeKind.ArrayDataType:
                        // Create the Type
                        if (TheTargetDataType == null)
                        {
                            TheTargetDataType = new ArrayDataType(_AssociatedLink, TheParentGroup, FileDataTypeID, FileDataTypeName);
                        }
                        else
                        {
                            // Update Basics
                            TheTargetDataType.Name = FileDataTypeName;
                            if (TheTargetDataType.Kind != ComplexDataTypeKind.ArrayDataType)
                            {
                                TheTargetDataType = TheTargetDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.ArrayDataType);
                                HasToBeCreated = true;
                            }
                        }
                        if (HasToBeCreated)
                        {
                            UpdateArrayDataType(TheTargetDataType as ArrayDataType, TheDataTypeInfo);
                        }
                        break;
                    case DataTypeKind.StructureDataType:
                        // Create the Type
                        if (TheTargetDataType == null)
                        {
                            TheTargetDataType = new StructureDataType(_AssociatedLink, TheParentGroup, FileDataTypeID, FileDataTypeName);
                        }
                        else
                        {
                            // Update Basics
                            TheTargetDataType.Name = FileDataTypeName;
                            if (TheTargetDataType.Kind != ComplexDataTypeKind.StructureDataType)
                            {
                                TheTargetDataType = TheTargetDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.StructureDataType);
                                HasToBeCreated = true;
                            }
                        }
                        if (HasToBeCreated)
                        {
                            UpdateStructureDataType(TheTargetDataType as StructureDataType, TheDataTypeInfo);
                        }
                        break;
                    case DataTypeKind.FunctionBlockDataType:
                        // Create the Type
                        if (TheTargetDataType == null)
                        {
                            TheTargetDataType = new FunctionBlockDataType(_AssociatedLink, TheParentGroup, FileDataTypeID, FileDataTypeName);
                        }
                        else
                        {
                            // Update Basics
                            TheTargetDataType.Name = FileDataTypeName;
                            if (TheTargetDataType.Kind != ComplexDataTypeKind.FunctionBlockDataType)
                            {
                                TheTargetDataType = TheTargetDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.FunctionBlockDataType);
                                HasToBeCreated = true;
                            }
                        }
                        if (HasToBeCreated)
                        {
                            UpdateFunctionBlockDataType(TheTargetDataType as FunctionBlockDataType, TheDataTypeInfo);
                        }
                        break;
                    // A kind that parses but has no case here gets no object built or updated.
                    default:
                        break;
                }

                // ExternDataSize is applied only when the type was created or rebuilt.
                // Convert.ToInt32 throws on non-numeric text or on values outside the Int32 range.
                XmlAttribute ExternDataSizeAttribute = TheDataTypeInfo.SourceLocation.Attributes["ExternDataSize"];
                if (ExternDataSizeAttribute != null)
                {
                    TheTargetDataType.ExternDataSize = Convert.ToInt32(ExternDataSizeAttribute.Value);
                }
            }
        }
        /// <summary>
        /// Copies the attributes common to all kinds from the XML onto TheDataType: owner group,
        /// name, access, origin, signature and comment. It also links the pending entry to the
        /// model object. DontSetName skips the name handling.
        /// </summary>
        private void UpdateDataTypeBase(DataTypeBase TheDataType,
            FuturDataType FromDataTypeInfo, bool DontSetName = false)
        {
            FromDataTypeInfo.TheDataType = TheDataType;
            // The group owner always comes from ParentGroup, which UpdateADataType resolved and
            // which is null at the top level.
            TheDataType.GroupOwner = FromDataTypeInfo.ParentGroup;
            if (!DontSetName)
            {
                XmlAttribute NameAttribute = FromDataTypeInfo.SourceLocation.Attributes["Name"];
                if (NameAttribute != null)
                {
                    String Value = NameAttribute.Value;
                    if (!String.IsNullOrEmpty(Value))
                    {
                        TheDataType.Name = Value;
                    }
                    else
                    {
                        // An empty name is replaced with a generated one so the type remains
                        // usable. For example, ID T7 becomes Renamed_T7. The problem is recorded
                        // on the link only, without OnError.
                        TheDataType.Name = "Renamed_" + TheDataType.ID;
                        String TheErrorMessage = "Failed to load DataType " + TheDataType.ID + " At " +
                            XmlUtiliies.GetXPathOfNode(FromDataTypeInfo.SourceLocation) + ", DataType Name is empty";
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidItemID, TheErrorMessage);
                    }
                }
                else
                {
                    // A missing Name attribute leaves the current name unchanged and records an
                    // error.
                    String TheErrorMessage = "Failed to load DataType " + TheDataType.ID + " At " +
                        XmlUtiliies.GetXPathOfNode(FromDataTypeInfo.SourceLocation) + ", DataType Name is missing";
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidItemID, TheErrorMessage);
                }
            }
            XmlAttribute AccessAttribute = FromDataTypeInfo.SourceLocation.Attributes["Access"];
            AccessMode TheAccessMode;
            // An Access value that does not parse as AccessMode is ignored, and the type keeps its
            // current access mode.
            if (AccessAttribute != null && Enum.TryParse(AccessAttribute.Value, out TheAccessMode))
            {
                TheDataType.Access = TheAccessMode;
            }
            TheDataType.Origin = LoadXmlOrigin(FromDataTypeInfo.SourceLocation, this);
            // The same variable is reused for the Signature attribute. Storing the signature here
            // lets the comparison in UpdateADataType skip this type on a later merge when the XML
            // signature is unchanged.
            AccessAttribute = FromDataTypeInfo.SourceLocation.Attributes["Signature"];
            if (AccessAttribute != null)
            {
                TheDataType.Signature = AccessAttribute.Value;
            }
            // The comment is refreshed from the source node in the same way as for groups.
            UpdateComment(FromDataTypeInfo.SourceLocation, TheDataType.Comment, true);
        }
        #endregion
    }
}
