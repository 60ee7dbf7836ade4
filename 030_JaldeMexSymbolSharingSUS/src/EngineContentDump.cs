/*
 * Serializes the links and link groups held by the symbol-sharing engine into an XML dump and
 * rebuilds them from one, writing either to a stream or into an XML element. Save builds a
 * JaldeMexUnifiedSymbolDump tree with one element per group and one Link element per link. It then
 * lets an SUS.Module append each link's symbol container content and hands the finished document
 * to the module's encryption routine. Restore checks the root and versions, decrypting when the
 * root is the encrypted form, and recreates groups through QueryLinksGroupCreation while mapping
 * dumped group IDs to the new groups. It queues the matching Link elements and then restores each
 * one through QueryLinkCreation and the module. Apart from a failed stream load, errors reach
 * callers through the OnDumpError event rather than as exceptions.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing.SUS
{
    /**************************************************************************************************************************************/
    // Perspective
    // - For reading or writing from file's content or directly from an XML node.

    public class EngineContentDump : IEngineContentDump, IDisposable
    {
        /// <summary>
        /// Static fields written during link restoration to record the cause, the stage reached and
        /// the ID of the link being processed; being static, they are shared by every instance and
        /// keep whatever the last restoration wrote.
        /// </summary>
        internal static string _ExceptionCause;
        internal static string _ExceptionLocation;
        internal static string _ExceptionLinkID;

        /// <summary>
        /// Written as the dump's ContentVersion and also passed as the XML declaration version;
        /// XmlDocument.CreateXmlDeclaration accepts only "1.0" as that version, so changing this
        /// constant makes both Save methods throw ArgumentException.
        /// </summary>
        private const string _DumpCompatibilityVersion = "1.0";

        private SymbolsLinkList _ListOfDumpLinks;
        /// <summary>
        /// Save enumerates both lists; Restore clears the link list, and the group list when no
        /// target group is given, then adds each restored link to the link list.
        /// </summary>
        public SymbolsLinkList ListOfLinkInTheEngine { get; set; }
        public SymbolsLinkGroupList ListOfLinkGroupInTheEngine { get; set; }
        /// <summary>
        /// Module doing the container-level save and load; a new one is created in each Save and
        /// each Restore and reused for every link within that call.
        /// </summary>
        private SUS.Module _Dumpper;

        // to be used to access the actual dump process
        private static EngineContentDump _InstanceInUse = null;
        /// <summary>
        /// Returns the static field, so every instance reports the most recently constructed one;
        /// RestoreLinkConnection also raises QueryConnectionParameterModification on that instance.
        /// </summary>
        public IEngineContentDump InstanceInUse { get { return _InstanceInUse; } }

        // Mapping between group ID in dump and ID in Symboling Engine
        private Dictionary<string, SymbolsLinkGroup> _SymbolsLinkGroupsMapping;

        // List of symbols links to be restored
        private List<XmlNode> _SymbolsLinksToBeRestored;

        public EngineContentDump()
        {
            // Only Dispose empties these two collections, so entries from one Restore are still
            // present when the same instance restores again.
            _SymbolsLinkGroupsMapping = new Dictionary<string, SymbolsLinkGroup>();
            _SymbolsLinksToBeRestored = new List<XmlNode>();

            // Registers this object as the static instance in use, replacing any earlier one.
            _InstanceInUse = this;
        }
        /// <summary>
        /// Empties and drops the restore bookkeeping; afterwards the mapping and pending list are
        /// null, so Restore can no longer run on this instance, while Save, which uses neither,
        /// still can. The static instance reference and the module field are left as they are.
        /// </summary>
        public void Dispose()
        {
            _SymbolsLinkGroupsMapping.Clear();
            _SymbolsLinkGroupsMapping = null;

            _SymbolsLinksToBeRestored.Clear();
            _SymbolsLinksToBeRestored = null;

            _ListOfDumpLinks = null;
        }
        /**************************************************************************************************************************************/
        // Save

        public void Save(SymbolsLinkGroup TheGroup, Stream ToStream, string ReferenceLocation)
        {
            // Builds the plain dump in memory and writes it to ToStream only through
            // EncryptSUSFileContent at the end; this list collects the links whose headers were
            // written, so that exactly the same set gets its container content saved.
            ArrayList _ArrayListOfSymbolLinks = new ArrayList();

            XmlDocument dumpdoc = new XmlDocument();
            XmlDeclaration xmldecl = dumpdoc.CreateXmlDeclaration(_DumpCompatibilityVersion, "UTF-8", null);
            dumpdoc.AppendChild(xmldecl);

            // Resulting tree: the root holds EngineContent, which holds a SymbolsLinkGroups
            // element and one Link element per saved link; container content from the module is
            // appended directly under the root.
            XmlNode dumproot = dumpdoc.CreateElement("JaldeMexUnifiedSymbolDump");
            SUS.Module.AddAttribute(dumproot, "ContentVersion", _DumpCompatibilityVersion);
            dumpdoc.AppendChild(dumproot);

            XmlNode engineContent = dumpdoc.CreateElement("EngineContent");
            SUS.Module.AddAttribute(engineContent, "EngineVersion", SymbolsSharingManager.EngineVersion);
            dumproot.AppendChild(engineContent);

            XmlNode symbolsLinksGroupsNode = dumpdoc.CreateElement("SymbolsLinkGroups");
            engineContent.AppendChild(symbolsLinksGroupsNode);

            // A null group dumps every group and every link; otherwise only that group and the
            // links whose BelongToGroup is that same group, compared with ==. A group with no
            // links still gets its group element.
            if (TheGroup == null)
            {
                foreach (SymbolsLinkGroup slg in ListOfLinkGroupInTheEngine)
                    SaveSymbolLinkGroup(symbolsLinksGroupsNode, slg);
                foreach (IInternalSymbolsLink link in ListOfLinkInTheEngine)
                {
                    SaveLink(engineContent, link, ReferenceLocation);
                    _ArrayListOfSymbolLinks.Add(link);
                }
            }
            else
            {
                SaveSymbolLinkGroup(symbolsLinksGroupsNode, TheGroup);
                foreach (IInternalSymbolsLink link in ListOfLinkInTheEngine)
                {
                    if (link.BelongToGroup == TheGroup)
                    {
                        SaveLink(engineContent, link, ReferenceLocation);
                        _ArrayListOfSymbolLinks.Add(link);
                    }
                }
            }

            // Handlers are attached only around the container-saving loop: the module's
            // link-creation queries are forwarded to QueryLinkCreation and its errors to
            // OnDumpError.
            _Dumpper = new SUS.Module();

            _Dumpper.QueryLinkCreation += new QueryLinkCreationEventHander(_Dumpper_QueryLinkCreation);
            _Dumpper.OnError += new ModuleErrorHandler(_Dumpper_OnError);

            // These two settings hold for the whole loop, while the per-link properties below are
            // reset before each SaveContainer call because one module serves all links.
            _Dumpper.UseNativeSignature = false;
            _Dumpper.ModuleSettingForDump = true;
            foreach (IInternalSymbolsLink link2Read in _ArrayListOfSymbolLinks)
            {
                // Content is marked non-native unless the format ID is one of the two listed; a
                // link without a format is saved as native.
                if (link2Read.Format != null)
                    _Dumpper.SaveAsNonNativeContent = ((link2Read.Format.ID != "EM003") && (link2Read.Format.ID != "EX003"));
                else
                    _Dumpper.SaveAsNonNativeContent = false;
                _Dumpper.AssociatedLink = link2Read;
                _Dumpper.ListOfDataTypes = link2Read.DataTypes;
                _Dumpper.ListOfSymbols = link2Read.Symbols;
                _Dumpper.PublishContainerProperties = false;
                _Dumpper.SaveContainer(dumproot, link2Read);
            }

            // Encryption and writing happen after every container is appended, so nothing reaches
            // the stream if an earlier step throws.
            SUS.Module.EncryptSUSFileContent(dumpdoc, ToStream, null);

            // Removing a freshly built delegate detaches the one added above because delegates
            // compare equal by target and method.
            _Dumpper.QueryLinkCreation -= new QueryLinkCreationEventHander(_Dumpper_QueryLinkCreation);
            _Dumpper.OnError -= new ModuleErrorHandler(_Dumpper_OnError);

            _Dumpper.Dispose();
        }

        /// <summary>
        /// Same steps as the stream overload; only the final step differs, encrypting the document
        /// into ToElement through EncryptSUSElementContent. The element overload of Restore looks
        /// for a JaldeMexUnifiedSymbolDump_E child of the node it receives.
        /// </summary>
        public void Save(SymbolsLinkGroup TheGroup, XmlNode ToElement, string ReferenceLocation)
        {
            ArrayList _ArrayListOfSymbolLinks = new ArrayList();

            XmlDocument dumpdoc = new XmlDocument();
            XmlDeclaration xmldecl = dumpdoc.CreateXmlDeclaration(_DumpCompatibilityVersion, "UTF-8", null);
            dumpdoc.AppendChild(xmldecl);

            XmlNode dumproot = dumpdoc.CreateElement("JaldeMexUnifiedSymbolDump");
            SUS.Module.AddAttribute(dumproot, "ContentVersion", _DumpCompatibilityVersion);
            dumpdoc.AppendChild(dumproot);

            XmlNode engineContent = dumpdoc.CreateElement("EngineContent");
            SUS.Module.AddAttribute(engineContent, "EngineVersion", SymbolsSharingManager.EngineVersion);
            dumproot.AppendChild(engineContent);

            XmlNode symbolsLinksGroupsNode = dumpdoc.CreateElement("SymbolsLinkGroups");
            engineContent.AppendChild(symbolsLinksGroupsNode);

            if (TheGroup == null)
            {
                foreach (SymbolsLinkGroup slg in ListOfLinkGroupInTheEngine)
                    SaveSymbolLinkGroup(symbolsLinksGroupsNode, slg);
                foreach (IInternalSymbolsLink link in ListOfLinkInTheEngine)
                {
                    SaveLink(engineContent, link, ReferenceLocation);
                    _ArrayListOfSymbolLinks.Add(link);
                }
            }
            else
            {
                SaveSymbolLinkGroup(symbolsLinksGroupsNode, TheGroup);
                foreach (IInternalSymbolsLink link in ListOfLinkInTheEngine)
                {
                    if (link.BelongToGroup == TheGroup)
                    {
                        SaveLink(engineContent, link, ReferenceLocation);
                        _ArrayListOfSymbolLinks.Add(link);
                    }
                }
            }

            _Dumpper = new SUS.Module();

            _Dumpper.QueryLinkCreation += new QueryLinkCreationEventHander(_Dumpper_QueryLinkCreation);
            _Dumpper.OnError += new ModuleErrorHandler(_Dumpper_OnError);

            _Dumpper.UseNativeSignature = false;
            _Dumpper.ModuleSettingForDump = true;
            foreach (IInternalSymbolsLink link2Read in _ArrayListOfSymbolLinks)
            {
                if (link2Read.Format != null)
                    _Dumpper.SaveAsNonNativeContent = ((link2Read.Format.ID != "EM003") && (link2Read.Format.ID != "EX003"));
                else
                    _Dumpper.SaveAsNonNativeContent = false;
                _Dumpper.AssociatedLink = link2Read;
                _Dumpper.ListOfDataTypes = link2Read.DataTypes;
                _Dumpper.ListOfSymbols = link2Read.Symbols;
                _Dumpper.PublishContainerProperties = false;
                _Dumpper.SaveContainer(dumproot, link2Read);
            }

            SUS.Module.EncryptSUSElementContent(dumpdoc, ToElement, null);

            _Dumpper.QueryLinkCreation -= new QueryLinkCreationEventHander(_Dumpper_QueryLinkCreation);
            _Dumpper.OnError -= new ModuleErrorHandler(_Dumpper_OnError);

            _Dumpper.Dispose();
        }

        /// <summary>
        /// The group's ID written here is what Link elements reference through BelongsToGroup and
        /// what restore uses as its mapping key.
        /// </summary>
        private static XmlNode SaveSymbolLinkGroup(XmlNode Owner, SymbolsLinkGroup TheGroup)
        {
            XmlNode SymbolsLinkGroupNode = Owner.OwnerDocument.CreateElement("SymbolsLinkGroup");
            SUS.Module.AddAttribute(SymbolsLinkGroupNode, "ID", TheGroup.ID);
            SUS.Module.AddAttribute(SymbolsLinkGroupNode, "Name", TheGroup.Name);
            Owner.AppendChild(SymbolsLinkGroupNode);
            return SymbolsLinkGroupNode;
        }

        /// <summary>
        /// Writes a link header under EngineContent; the link's symbol content is saved separately
        /// by the module. Each attribute matches a read in RestoreSymbolsLink, so names and value
        /// formats here have to stay in step with it.
        /// </summary>
        private static XmlNode SaveLink(XmlNode Owner, IInternalSymbolsLink TheLink, string ReferenceLocation)
        {
            XmlNode LinkNode = Owner.OwnerDocument.CreateElement("Link");
            SUS.Module.AddAttribute(LinkNode, "IDRef", TheLink.ID);
            SUS.Module.AddAttribute(LinkNode, "Name", TheLink.Name);
            if (TheLink.Format != null)
                SUS.Module.AddAttribute(LinkNode, "FormatID", TheLink.Format.ID);
            // Restore maps Subscriber to subscribe-only access and any other value to publish-only
            // access.
            if (TheLink.ReadOnly)
                SUS.Module.AddAttribute(LinkNode, "Access", "Subscriber");
            else
                SUS.Module.AddAttribute(LinkNode, "Access", "Publisher");
            // Enum name text, read back with Enum.Parse; a name it does not know makes the restore
            // of this link fail.
            SUS.Module.AddAttribute(LinkNode, "UpdateMode", TheLink.UpdateMode.ToString());
            // Both dates are written as UTC XML date-time text and parsed in the same mode on
            // restore, where a parse failure leaves the link's date unchanged.
            SUS.Module.AddAttribute(LinkNode, "SourceDate", XmlConvert.ToString(TheLink.SourceFileDate, XmlDateTimeSerializationMode.Utc));
            SUS.Module.AddAttribute(LinkNode, "LastUpdate", XmlConvert.ToString(TheLink.LastUpdateDate, XmlDateTimeSerializationMode.Utc));
            if (TheLink.BelongToGroup != null)
                SUS.Module.AddAttribute(LinkNode, "BelongsToGroup", TheLink.BelongToGroup.ID);
            // Lower-cased because restore compares against the exact text "true"; any other text
            // restores as false.
            SUS.Module.AddAttribute(LinkNode, "SymbolNameUnique", TheLink.EnsureUniqueSymbolNames.ToString().ToLower());
            SUS.Module.AddAttribute(LinkNode, "DataTypeNameUnique", TheLink.EnsureUniqueDataTypeNames.ToString().ToLower());
            if (TheLink.SourceSymbolContainer != null)
                SUS.Module.AddAttribute(LinkNode, "SourceSymbolContainer", TheLink.SourceSymbolContainer.Name);
            SUS.Module.AddAttribute(LinkNode, "SourceManufacturer", TheLink.Manufacturer);
            SUS.Module.AddAttribute(LinkNode, "EngineeringTool", TheLink.EngineeringTool);
            SUS.Module.AddAttribute(LinkNode, "ApplicativeID", TheLink.ApplicativeID);
            SUS.Module.AddAttribute(LinkNode, "ApplicativeStatus", TheLink.SymbolsLinkSourceApplicativeStatus.ToString());
            SUS.Module.AddAttribute(LinkNode, "ApplicativeVersion", TheLink.ApplicativeVersion);
            SUS.Module.PublishMultiLanguageStringComment(LinkNode, TheLink.Comment);
            // Connection and specific properties become child elements; a null connection or null
            // properties object writes nothing.
            SaveConnection(LinkNode, TheLink.Connection, ReferenceLocation);
            SaveSpecificProperties(LinkNode, TheLink.SpecificLinkProperties);
            Owner.AppendChild(LinkNode);
            return LinkNode;
        }

        /// <summary>
        /// Writes a Properties element with a subset of the link header: no ID, format, access,
        /// update mode, source date or connection. It first stamps LastUpdateDate with the current
        /// local time, so calling it changes the link; the Utc mode then writes that time as UTC
        /// text.
        /// </summary>
        internal static XmlNode SaveLinkInfoAsContainerProperties(XmlNode Owner, IInternalSymbolsLink TheLink, string ReferenceLocation)
        {
            XmlNode PropertiesNode = Owner.OwnerDocument.CreateElement("Properties");
            SUS.Module.AddAttribute(PropertiesNode, "Name", TheLink.Name);
            TheLink.LastUpdateDate = DateTime.Now;
            SUS.Module.AddAttribute(PropertiesNode, "LastUpdate", XmlConvert.ToString(TheLink.LastUpdateDate, XmlDateTimeSerializationMode.Utc));
            if (TheLink.SourceSymbolContainer != null)
                SUS.Module.AddAttribute(PropertiesNode, "SourceSymbolContainer", TheLink.SourceSymbolContainer.Name);
            SUS.Module.AddAttribute(PropertiesNode, "SourceManufacturer", TheLink.Manufacturer);
            SUS.Module.AddAttribute(PropertiesNode, "EngineeringTool", TheLink.EngineeringTool);
            SUS.Module.AddAttribute(PropertiesNode, "ApplicativeID", TheLink.ApplicativeID);
            SUS.Module.AddAttribute(PropertiesNode, "ApplicativeStatus", TheLink.SymbolsLinkSourceApplicativeStatus.ToString());
            SUS.Module.AddAttribute(PropertiesNode, "ApplicativeVersion", TheLink.ApplicativeVersion);
            SUS.Module.PublishMultiLanguageStringComment(PropertiesNode, TheLink.Comment);
            SaveSpecificProperties(PropertiesNode, TheLink.SpecificLinkProperties);
            Owner.AppendChild(PropertiesNode);
            return PropertiesNode;
        }

        private static XmlNode SaveConnection(XmlNode Owner, IConnectionTo TheConnection, string ReferenceLocation)
        {
            if (TheConnection == null) return null;

            // Serialize the relativity of the needed location
            XmlNode ConnectionNode = Owner.OwnerDocument.CreateElement("Connection");
            // Type records whether the connection is file-only.
            if (TheConnection.IsOnlyFile)
                SUS.Module.AddAttribute(ConnectionNode, "Type", "FileBased");
            else
                SUS.Module.AddAttribute(ConnectionNode, "Type", "Dynamic");
            string idString = TheConnection.IdentifierName;
            // Relative connections store the identifier relative to ReferenceLocation, and the
            // live connection gets ReferenceLocation as its RelativeReferencePath, so saving
            // changes the connection. Restore resolves the path against the ReferenceLocation
            // passed to it.
            if (TheConnection.IsRelativeConnection)
            {
                idString = Helper.MakeRelativePath(idString, ReferenceLocation);
                (TheConnection as ConnectionBase).RelativeReferencePath = ReferenceLocation;
            }
            SUS.Module.AddAttribute(ConnectionNode, "IdentifierName", idString);
            // bool.ToString gives "True" or "False"; restore compares with "True" exactly.
            SUS.Module.AddAttribute(ConnectionNode, "IsRelativeConnection", TheConnection.IsRelativeConnection.ToString());

            // Each parameter becomes a Parameter child, and restore treats every child of
            // Connection as a parameter carrying Name and Value.
            if (TheConnection.Parameters != null)
                foreach (ConnectionParameter THEParam in TheConnection.Parameters)
                {
                    XmlNode ParametersNode = Owner.OwnerDocument.CreateElement("Parameter");
                    SUS.Module.AddAttribute(ParametersNode, "Name", THEParam.Name);
                    SUS.Module.AddAttribute(ParametersNode, "Value", THEParam.Value);
                    ConnectionNode.AppendChild(ParametersNode);
                }

            Owner.AppendChild(ConnectionNode);
            return ConnectionNode;
        }

        private static void SaveSpecificProperties(XmlNode Owner, SpecificLinkProperties TheSpecificLinkProperties)
        {
            if (TheSpecificLinkProperties == null)
                return;

            XmlNode PropertiesNode = Owner.OwnerDocument.CreateElement("Properties");
            // The serial text is parsed as inner XML, so it must be well-formed fragment text or
            // the InnerXml setter throws XmlException; restore passes the same inner XML back to
            // FromSerial.
            PropertiesNode.InnerXml = TheSpecificLinkProperties.ToSerial();
            Owner.AppendChild(PropertiesNode);
        }
        /**************************************************************************************************************************************/
        // Restore

        public void Restore(Stream FromStream, SymbolsLinkGroup InTheGroup, string ForTheGroup, string ReferenceLocation)
        {
            // Loads the whole dump, validates and possibly decrypts it, rebuilds the groups and
            // queues the links, then restores each queued link with a fresh module.
            string logMessage = "";
            if (!string.IsNullOrEmpty(ForTheGroup))
                logMessage = " for group: " + ForTheGroup;
            LogHelper.Info("Restoring engine content" + logMessage);

            XmlDocument dumpdoc = new XmlDocument();
            try
            {
                dumpdoc.Load(FromStream);
            }
            catch (Exception RestoreErrorException)
            {
                // A load failure is the only error this overload both reports through OnDumpError
                // and throws, as DumpException; later failures are reported and the method returns
                // normally.
                string TheErrorMessage = "Could not load correctly the Dump Content";
                LogHelper.Error(TheErrorMessage, RestoreErrorException);
                RaiseError(TheErrorMessage);
                throw new DumpException(TheErrorMessage);
            }

            try
            {
                // EnsureDumpFormat may replace dumpdoc with its decrypted form, which is why it is
                // passed by ref.
                if (EnsureDumpFormat(ref dumpdoc))
                {
                    // Engine lists are cleared in here before any link is restored, so a later
                    // failure leaves only the links restored up to that point.
                    RestoreSymbolsLinkGroupsAndListLinks(dumpdoc.DocumentElement, InTheGroup, ForTheGroup);

                    // restoringing the relevent links
                    _Dumpper = new SUS.Module();
                    // The module is set up once and reused: RestoreSymbolsLink points it at each
                    // link's data types and symbols before loading that link's content.
                    _Dumpper.OnError += new ModuleErrorHandler(_Dumpper_OnError);
                    _Dumpper.ListOfLinkInTheEngine = _ListOfDumpLinks;
                    _Dumpper.ModuleSettingForDump = true;
                    // A DumpException from any link leaves this loop, so the links queued after it
                    // are not restored.
                    foreach (XmlNode node in _SymbolsLinksToBeRestored)
                        RestoreSymbolsLink(node, InTheGroup, ReferenceLocation);
                    _Dumpper.OnError -= new ModuleErrorHandler(_Dumpper_OnError);
                    _Dumpper.Dispose();
                    // Clearing the field after the normal cleanup keeps the finally block from
                    // unsubscribing and disposing this module a second time.
                    _Dumpper = null;
                }
                else
                {
                    // A rejected version is reported without throwing; the finally block still
                    // runs before the return.
                    RaiseError("Dump invalid version");
                    return;
                }
            }
            catch (DumpException Ex)
            {
                // Each catch logs, reports through OnDumpError and returns, so the caller sees no
                // exception.
                LogHelper.Error("Exception occured in Dump Process:", Ex);
                RaiseError("Exception occured in Dump Process :" + Ex.Message);
                return;
            }
            catch (SymbolsSharingException Ex)
            {
                LogHelper.Error("SymbolsSharingException occured in Dump Process:", Ex);
                RaiseError("Dump invalid data :" + Ex.Message);
                return;
            }
            catch (System.IO.IOException Ex)
            {
                LogHelper.Error("IO error while restoring from stream:", Ex);
                RaiseError("IO error while restoring from stream");
                return;
            }
            catch (Exception Ex)
            {
                LogHelper.Error("SUS invalid data: ", Ex);
                RaiseError("Dump invalid data");
                return;
            }
            finally
            {
                // Runs on every exit and disposes whatever module the field still holds, which is
                // the case when an exception skipped the normal cleanup.
                if (_Dumpper != null)
                {
                    _Dumpper.OnError -= new ModuleErrorHandler(_Dumpper_OnError);
                    _Dumpper.Dispose();
                }
            }

            dumpdoc = null;
        }
        /// <summary>
        /// Expects the dump as an encrypted JaldeMexUnifiedSymbolDump_E child of FromXmlNode; after
        /// validation FromXmlNode refers to the decrypted root element, so the later steps read
        /// decrypted content.
        /// </summary>
        public void Restore(XmlNode FromXmlNode, SymbolsLinkGroup InTheGroup, string ForTheGroup, string ReferenceLocation)
        {
            string logMessage = "";
            if (!string.IsNullOrEmpty(ForTheGroup))
                logMessage = " for group: " + ForTheGroup;
            LogHelper.Info("Restoring engine content" + logMessage);

            try
            {
                if (EnsureDumpFormat(ref FromXmlNode))
                {
                    RestoreSymbolsLinkGroupsAndListLinks(FromXmlNode, InTheGroup, ForTheGroup);

                    // restoringing the relevent links
                    _Dumpper = new SUS.Module();
                    _Dumpper.OnError += new ModuleErrorHandler(_Dumpper_OnError);
                    _Dumpper.ListOfLinkInTheEngine = _ListOfDumpLinks;
                    _Dumpper.ModuleSettingForDump = true;
                    foreach (XmlNode node in _SymbolsLinksToBeRestored)
                        RestoreSymbolsLink(node, InTheGroup, ReferenceLocation);
                    _Dumpper.OnError -= new ModuleErrorHandler(_Dumpper_OnError);
                    _Dumpper.Dispose();
                    _Dumpper = null;
                    return;
                }
                else RaiseError("Dump invalid version");
            }
            catch (DumpException Ex)
            {
                LogHelper.Error("Exception occured in Dump Process:", Ex);
                RaiseError("Exception occured in Dump Process :" + Ex.Message);
            }
            catch (System.IO.IOException Ex)
            {
                LogHelper.Error("IO error while restoring from stream:", Ex);
                RaiseError("IO error while restoring from stream");
            }
            catch (Exception Ex)
            {
                // This overload has no separate SymbolsSharingException branch, so such exceptions
                // land here and are reported as invalid data.
                LogHelper.Error("SUS invalid data: ", Ex);
                RaiseError("Dump invalid data");
            }
            finally
            {
                if (_Dumpper != null)
                {
                    _Dumpper.OnError -= new ModuleErrorHandler(_Dumpper_OnError);
                    _Dumpper.Dispose();
                }
            }
        }

        /// <summary>
        /// Accepts the document when its root is the plain or encrypted dump root and the dumped
        /// versions are no newer than this code's; an empty document or unknown root gives false. A
        /// root without ContentVersion is accepted with no engine-version check.
        /// </summary>
        private bool EnsureDumpFormat(ref XmlDocument TheDoc)
        {
            bool DoAcceptThisVersion = true;
            XmlAttribute attr;
            XmlNode root = TheDoc.DocumentElement;

            if (root != null)
            {
                // decrypt content if needed
                if (root.Name == "JaldeMexUnifiedSymbolDump_E")
                {
                    // The decrypted document replaces the caller's, and its root must then carry
                    // the plain root name.
                    TheDoc = SUS.Module.DecriptSUSFileContent(TheDoc);
                    root = TheDoc.DocumentElement;
                }

                if (root.Name != "JaldeMexUnifiedSymbolDump")
                {
                    RaiseError("Bad file format or content, first element not recognized");
					return false;
                }

                attr = root.Attributes["ContentVersion"];
                if (attr != null)
                {
                    string DumpVersion = attr.Value;
                    string CompatibilityVersion = _DumpCompatibilityVersion;
                    // The part before the first dot of the shorter version gets one leading zero,
                    // then the strings are compared. Example: own "1.0" against dump "10.2" puts
                    // the dots at 1 and 2, so own becomes "01.0", which sorts before "10.2" and
                    // the dump is rejected. Dump "0.9" needs no padding, and "1.0" >= "0.9"
                    // accepts it.
                    int IndexDot1 = _DumpCompatibilityVersion.IndexOf('.');
                    int IndexDot2 = DumpVersion.IndexOf('.');
                    if (IndexDot1 > IndexDot2) DumpVersion = DumpVersion.Insert(0, "0");
                    else if (IndexDot1 < IndexDot2) CompatibilityVersion = CompatibilityVersion.Insert(0, "0");
                    DoAcceptThisVersion = (CompatibilityVersion.CompareTo(DumpVersion) >= 0);

                    // When SymbolsSharingManager.AllowDownwardCompatibility is false, the
                    // EngineVersion written by Save must also be no newer than the current engine
                    // version, compared the same way; a missing EngineContent element or attribute
                    // rejects the dump.
                    if (DoAcceptThisVersion && !SymbolsSharingManager.AllowDownwardCompatibility)
                    {
                        // The XmlNodeList indexer returns null when there is no such child, so the
                        // null check covers a missing EngineContent.
                        XmlNode engineContent = root.SelectNodes("EngineContent")[0];
                        if (engineContent != null)
                        {
                            attr = engineContent.Attributes["EngineVersion"];
                            if (attr != null)
                            {
                                DumpVersion = attr.Value;
                                CompatibilityVersion = SymbolsSharingManager.EngineVersion;
                                IndexDot1 = CompatibilityVersion.IndexOf('.');
                                IndexDot2 = DumpVersion.IndexOf('.');
                                if (IndexDot1 > IndexDot2) DumpVersion = DumpVersion.Insert(0, "0");
                                else if (IndexDot1 < IndexDot2) CompatibilityVersion = CompatibilityVersion.Insert(0, "0");
                                DoAcceptThisVersion = (CompatibilityVersion.CompareTo(DumpVersion) >= 0);
                            }
                            else DoAcceptThisVersion = false;
                        }
                        else DoAcceptThisVersion = false;
                    }
                }
            }
            else
                DoAcceptThisVersion = false;
            return DoAcceptThisVersion;
        }

        private bool EnsureDumpFormat(ref XmlNode FromNode)
        {
            bool DoAcceptThisVersion = true;
            XmlAttribute attr;
            // Only an encrypted child element is accepted here; if the node has no such child,
            // root stays null, nothing is checked and the method returns false with FromNode set to
            // null.
            XmlNode root = FromNode.SelectSingleNode("JaldeMexUnifiedSymbolDump_E");

            if (root != null)
            {
                // decrypt content if needed
                root = SUS.Module.DecriptSUSXmlNodeContent(root).DocumentElement;
                // Here the decrypted root's name is not checked, unlike in the document overload;
                // only ContentVersion and EngineVersion are.
                attr = root.Attributes["ContentVersion"];
                if (attr != null)
                {
                    string DumpVersion = attr.Value;
                    string CompatibilityVersion = _DumpCompatibilityVersion;
                    int IndexDot1 = _DumpCompatibilityVersion.IndexOf('.');
                    int IndexDot2 = DumpVersion.IndexOf('.');
                    if (IndexDot1 > IndexDot2) DumpVersion = DumpVersion.Insert(0, "0");
                    else if (IndexDot1 < IndexDot2) CompatibilityVersion = CompatibilityVersion.Insert(0, "0");
                    DoAcceptThisVersion = (CompatibilityVersion.CompareTo(DumpVersion) >= 0);

                    if (DoAcceptThisVersion && !SymbolsSharingManager.AllowDownwardCompatibility)
                    {
                        XmlNode engineContent = root.SelectNodes("EngineContent")[0];
                        if (engineContent != null)
                        {
                            attr = engineContent.Attributes["EngineVersion"];
                            if (attr != null)
                            {
                                DumpVersion = attr.Value;
                                CompatibilityVersion = SymbolsSharingManager.EngineVersion;
                                IndexDot1 = CompatibilityVersion.IndexOf('.');
                                IndexDot2 = DumpVersion.IndexOf('.');
                                if (IndexDot1 > IndexDot2) DumpVersion = DumpVersion.Insert(0, "0");
                                else if (IndexDot1 < IndexDot2) CompatibilityVersion = CompatibilityVersion.Insert(0, "0");
                                DoAcceptThisVersion = (CompatibilityVersion.CompareTo(DumpVersion) >= 0);
                            }
                            else DoAcceptThisVersion = false;
                        }
                        else DoAcceptThisVersion = false;
                    }
                }
            }
            else
                DoAcceptThisVersion = false;

            // The caller's node is replaced by the decrypted root even when the version is
            // rejected, or by null when no encrypted child was found.
            FromNode = root;

            return DoAcceptThisVersion;
        }

        /// <summary>
        /// Links are only queued here and restored afterwards, once every group mapping exists.
        /// With no name and no target group, all groups are restored and all links queued. With a
        /// target group and no name, all links are queued and RestoreSymbolsLink puts them in that
        /// group. With a name, only the first group having that Name is restored and only its links
        /// are queued.
        /// </summary>
        private bool RestoreSymbolsLinkGroupsAndListLinks(XmlNode TheNode, SymbolsLinkGroup InGroup, string ForTheGroup)
        {
            bool TheResult = true;

            // clear links, and the groups when no group is given
            ListOfLinkInTheEngine.Clear(InGroup);
            if (InGroup == null)
                ListOfLinkGroupInTheEngine.Clear();
            if (String.IsNullOrEmpty(ForTheGroup))
            {
                if (InGroup == null)
                {
                    // use selecNodes the get all symbolLinkGroups
                    XmlNodeList theGroups = TheNode.SelectNodes("EngineContent/SymbolsLinkGroups/SymbolsLinkGroup");
                    foreach (XmlNode node in theGroups)
                    {
                        TheResult &= RestoreSymbolsLinkGroup(node);
                    }
                }
                XmlNodeList theLinks = TheNode.SelectNodes("EngineContent/Link");
                foreach (XmlNode node in theLinks)
                {
                    _SymbolsLinksToBeRestored.Add(node);
                }
            }
            else
            {
                // restoring only a group
                string request = "EngineContent/SymbolsLinkGroups/SymbolsLinkGroup[@Name=" + ToXPathLiteral(ForTheGroup) + "]";
                XmlNodeList theGroups = TheNode.SelectNodes(request);
                // With no group of that name nothing is queued and false is returned, though the
                // engine lists were already cleared above.
                if (theGroups.Count > 0)
                {
                    TheResult &= RestoreSymbolsLinkGroup(theGroups[0]);

                    // get the dumped ID (low level) for this group
                    string dumpedID = theGroups[0].Attributes["ID"].InnerText;

                    // Links refer to groups by the ID written in the dump, not the restored
                    // group's ID, so the filter uses the dumped ID; a group element without an ID
                    // attribute makes the read above throw.
                    request = "EngineContent/Link[@BelongsToGroup=" + ToXPathLiteral(dumpedID) + "]";
                    theGroups = TheNode.SelectNodes(request);
                    foreach (XmlNode node in theGroups)
                    {
                        _SymbolsLinksToBeRestored.Add(node);
                    }
                }
                else
                    TheResult = false;
            }

            return TheResult;
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape character, so the value is wrapped in whichever
        /// quote it lacks; when it has both, it is split at each double quote and rebuilt with
        /// concat. Example: a"b'c becomes concat("a", '"', "b'c").
        /// </summary>
        private static string ToXPathLiteral(string Value)
        {
            if (!Value.Contains("\""))
                return "\"" + Value + "\"";
            if (!Value.Contains("'"))
                return "'" + Value + "'";
            return "concat(\"" + Value.Replace("\"", "\", '\"', \"") + "\")";
        }

        /// <summary>
        /// Recreates one group and records which restored group stands for the dumped ID. If an
        /// engine group already has that ID the new group gets a free ID, but the mapping stays
        /// keyed by the dumped ID, so Link elements still resolve.
        /// </summary>
        private bool RestoreSymbolsLinkGroup(XmlNode SymbolsLinkGroupNode)
        {
            // load ID, name
            string _ID = null;
            string _Name = null;

            XmlAttribute name = SymbolsLinkGroupNode.Attributes["ID"];
            if (name != null)
                _ID = name.Value;
            name = SymbolsLinkGroupNode.Attributes["Name"];
            if (name != null)
                _Name = name.Value;

            SymbolsLinkGroup existingLinkGroup = ListOfLinkGroupInTheEngine.GetGroupAssociatedWithID(_ID);
            string oldID = _ID;
            if (existingLinkGroup != null)
                _ID = ListOfLinkGroupInTheEngine.GetFreeID();

            // The event is invoked directly, so it needs a subscriber; with none the call throws
            // NullReferenceException, which Restore reports as invalid data.
            SymbolsLinkGroup restored = QueryLinksGroupCreation(_ID, _Name);
            // Dictionary.Add throws on a dumped ID that is already mapped and on a missing ID,
            // which is a null key; otherwise the method always returns true.
            _SymbolsLinkGroupsMapping.Add(oldID, restored);

            return true;
        }

        /// <summary>
        /// Restores one Link element: reads its attributes, resolves its group, asks
        /// QueryLinkCreation for a new link, fills it, restores its connection and properties,
        /// loads its symbol content and adds it to the engine. _ExceptionLocation is advanced at
        /// each stage so the static fields show where a failure happened.
        /// </summary>
        private void RestoreSymbolsLink(XmlNode LinkNode, SymbolsLinkGroup ForcedGroupBelonging, string ReferenceLocation)
        {
            _ExceptionLocation = "RestoreSymbolsLink.Header";
            try
            {
                XmlAttribute attr;
                string IDRefString = "IDRef";
                string FormatID = string.Empty;
                string UpdateModeString = "UpdateMode";
                string SourceDateString = "SourceDate";
                string LastUpdateString = "LastUpdate";
                string SymbolUniqueName = "SymbolNameUnique";
                string DataTypeUniqueName = "DataTypeNameUnique";
                string ManufacturerString = "SourceManufacturer";
                string engineeringToolString = "EngineeringTool";
                SymbolsLinkSourceApplicativeStatus applicativeStatus = SymbolsLinkSourceApplicativeStatus.Release;
                string applicativeIDString = "ApplicativeID";
                string applicativeVersionString = "ApplicativeVersion";
                string FormatAccessString = "Access";
                SymbolsFormatAccess FormatAccessValue = SymbolsFormatAccess.All;

                // IDRef, Name and UpdateMode are required, and a missing one throws and becomes a
                // DumpException; the other attributes fall back to empty text or the defaults set
                // above.
                string IDRef = LinkNode.Attributes[IDRefString].Value;
                string DumpedIDRef = IDRef;
                _ExceptionLinkID = IDRef;
                string Name = LinkNode.Attributes["Name"].Value;
                attr = LinkNode.Attributes["FormatID"];
                if (attr != null)
                    FormatID = attr.Value;
                string UpdateMode = LinkNode.Attributes[UpdateModeString].Value;
                string SourceDate = string.Empty;
                attr = LinkNode.Attributes[SourceDateString];
                if (attr != null)
                    SourceDate = attr.Value;
                string LastUpdate = string.Empty;
                attr = LinkNode.Attributes[LastUpdateString];
                if (attr != null)
                    LastUpdate = attr.Value;
                string UniqueSymbol = string.Empty;
                attr = LinkNode.Attributes[SymbolUniqueName];
                if (attr != null)
                    UniqueSymbol = attr.Value;
                string UniqueDataType = string.Empty;
                attr = LinkNode.Attributes[DataTypeUniqueName];
                if (attr != null)
                    UniqueDataType = attr.Value;
                string Manufacturer = string.Empty;
                attr = LinkNode.Attributes[ManufacturerString];
                if (attr != null)
                    Manufacturer = attr.Value;
                string EngineeringToolString = string.Empty;
                attr = LinkNode.Attributes[engineeringToolString];
                if (attr != null)
                    EngineeringToolString = attr.Value;
                attr = LinkNode.Attributes["ApplicativeStatus"];
                if (attr != null)
                    Enum.TryParse(attr.Value, out applicativeStatus);
                string applicativeID = string.Empty;
                attr = LinkNode.Attributes[applicativeIDString];
                if (attr != null)
                    applicativeID = attr.Value;
                string applicativeVersion = string.Empty;
                attr = LinkNode.Attributes[applicativeVersionString];
                if (attr != null)
                    applicativeVersion = attr.Value;
                // A missing Access attribute counts as Subscriber; any value other than Subscriber
                // gives publish-only access.
                string FormatAccess = "Subscriber";
                attr = LinkNode.Attributes[FormatAccessString];
                if (attr != null)
                    FormatAccess = attr.Value;
                if (FormatAccess == "Subscriber")
                    FormatAccessValue = SymbolsFormatAccess.ForSubscribingOnly;
                else
                    FormatAccessValue = SymbolsFormatAccess.ForPublishingOnly;

                string GroupIDRef = null;
                SymbolsLinkGroup LinkGroup = null;
                // An explicit target group overrides the dump's BelongsToGroup. Otherwise the
                // dumped group ID is looked up in the mapping; an unknown ID raises an error, but
                // the link is still restored with no group.
                if (ForcedGroupBelonging == null)
                {
                    if (LinkNode.Attributes["BelongsToGroup"] != null)
                    {
                        GroupIDRef = LinkNode.Attributes["BelongsToGroup"].Value;
                        if (_SymbolsLinkGroupsMapping.ContainsKey(GroupIDRef))
                        {
                            _SymbolsLinkGroupsMapping.TryGetValue(GroupIDRef, out LinkGroup);
                        }
                        else
                        {
                            RaiseError("Internal Groups Mapping Error");
                        }
                    }
                }
                else
                    LinkGroup = ForcedGroupBelonging;

                _ExceptionLocation = "RestoreSymbolsLink.FindExistingLink";
                IInternalSymbolsLink existingLink = (IInternalSymbolsLink)ListOfLinkInTheEngine.GetLinkAssociatedWithID(IDRef);
                // A link whose ID is already in the engine is restored under a free ID; the dumped
                // ID is still used below to find its symbol content in the dump.
                if (existingLink != null)
                {
                    // bad link, encountered a link with same ID ?
                    // let the dumped info be restored in another ID
                    IDRef = ListOfLinkInTheEngine.GetFreeID();
                }

                _ExceptionLocation = "RestoreSymbolsLink.QueryLinkCreation";
                // Invokes the public event directly, so it throws NullReferenceException when
                // nothing subscribes; a subscriber returning null or an object that is not an
                // IInternalSymbolsLink only skips this link after an error is raised.
                IInternalSymbolsLink RestoredLink = QueryLinkCreation(IDRef, LinkGroup, FormatID, FormatAccessValue) as IInternalSymbolsLink;

                if (RestoredLink == null)
                {
                    RaiseError("Impossible to create link " + IDRef);
                    return;
                }
                // LinkRestoreStart, LinkRestoreBeforeAddingLink and LinkRestoreCompleted bracket
                // the restore in that order, and the link is added to the engine only after all
                // its content is loaded.
                RestoredLink.LinkRestoreStart();

                DateTime restoreDateTime;
                // Missing or malformed dates, including the empty default, make ToDateTime throw;
                // the exception is ignored and the link keeps its own date.
                try
                {
                    restoreDateTime = XmlConvert.ToDateTime(SourceDate, XmlDateTimeSerializationMode.Utc);
                    RestoredLink.SourceFileDate = restoreDateTime;
                }
                catch { }
                try
                {
                    restoreDateTime = XmlConvert.ToDateTime(LastUpdate, XmlDateTimeSerializationMode.Utc);
                    RestoredLink.LastUpdateDate = restoreDateTime;
                }
                catch { }

                RestoredLink.EnsureUniqueSymbolNames = (UniqueSymbol == "true");
                RestoredLink.EnsureUniqueDataTypeNames = (UniqueDataType == "true");
                RestoredLink.Name = Name;
                // Manufacturer is overwritten only when the dump has a value, while the other text
                // properties are set even to empty text.
                if (!string.IsNullOrEmpty(Manufacturer))
                    RestoredLink.Manufacturer = Manufacturer;
                RestoredLink.EngineeringTool = EngineeringToolString;
                RestoredLink.SymbolsLinkSourceApplicativeStatus = applicativeStatus;
                RestoredLink.ApplicativeID = applicativeID;
                RestoredLink.ApplicativeVersion = applicativeVersion;
                // The indexer gives the first child element named Comment, or null when there is
                // none.
                SUS.Module.LoadMultiLanguageStringComment(LinkNode["Comment"], RestoredLink.Comment);
                // The shared module is pointed at this link's data types and symbols before its
                // content is loaded.
                _Dumpper.AssociatedLink = RestoredLink;
                _Dumpper.ListOfDataTypes = RestoredLink.DataTypes;
                _Dumpper.ListOfSymbols = RestoredLink.Symbols;
                _Dumpper.ModuleSettingForDump = true;

                _ExceptionLocation = "RestoreSymbolsLink.RestoreLinkConnection";
                // SelectSingleNode returns null when there is no Connection element;
                // RestoreLinkConnection then fails on it only if the new link has a connection.
                RestoreLinkConnection(LinkNode.SelectSingleNode("Connection"), RestoredLink, ReferenceLocation);
                _ExceptionLocation = "RestoreSymbolsLink.RestoreSpecificProperties";
                XmlNode specificNode = LinkNode.SelectSingleNode("Properties");
                if (specificNode != null)
                    RestoredLink.SpecificLinkProperties.FromSerial(specificNode.InnerXml);

                string containerName = null;
                if (LinkNode.Attributes["SourceSymbolContainer"] != null)
                    containerName = LinkNode.Attributes["SourceSymbolContainer"].Value;
                RestoredLink.RetriveSymbolsContainersAndSelectFromSerial(containerName);
                _ExceptionLocation = "RestoreSymbolsLink.LoadSymbolsContainerContent";
                // Symbol content is read from the whole dump document, looked up by the ID the
                // content was saved under.
                _Dumpper.LoadSymbolsContainerContent(LinkNode.OwnerDocument.DocumentElement, DumpedIDRef);
                // UpdateMode is applied after the content is loaded, and the modified flags are
                // reset last, after every value above has been set.
                RestoredLink.UpdateMode = (SymbolsLinkUpdateMode)Enum.Parse(typeof(SymbolsLinkUpdateMode), UpdateMode);
                RestoredLink.ResetAllModifiedFlag();

                RestoredLink.LinkRestoreBeforeAddingLink();
                ListOfLinkInTheEngine.Add(RestoredLink);
                RestoredLink.LinkRestoreCompleted();
            }

            catch (SymbolsSharingException ssEx)
            {
                // Both catches rethrow as DumpException carrying only the message, so the original
                // exception type and stack are not passed on; in Restore this ends the loop at
                // this link.
                _ExceptionCause = "Miss usage of Dump conditions";
                throw new DumpException(ssEx.Message);
            }
            catch (Exception ex)
            {
                _ExceptionCause = "Error In header";
                throw new DumpException(ex.Message);
            }
        }

        /// <summary>
        /// Applies a saved Connection element to the link's existing connection and connects it;
        /// nothing happens when the link has no connection. Any failure, such as a missing required
        /// attribute, becomes a DumpException carrying the message.
        /// </summary>
        private static void RestoreLinkConnection(XmlNode ConnectionNode, IInternalSymbolsLink TheLink, string ReferenceLocation)
        {
            string idString = null;
            _ExceptionLocation = "RestoreLinkConnection";
            _ExceptionLinkID = TheLink.ID;
            try
            {
                if (TheLink.Connection != null)
                {
                    string cnctType = ConnectionNode.Attributes["Type"].Value;
                    XmlAttribute xmlAttr = ConnectionNode.Attributes["IsRelativeConnection"];
                    if (xmlAttr != null)
                    {
                        TheLink.Connection.IsRelativeConnection = (xmlAttr.Value == "True");
                    }
                    idString = ConnectionNode.Attributes["IdentifierName"].Value;
                    // Only SimpleFileConnection identifiers are turned back into absolute paths,
                    // resolved against the ReferenceLocation given to Restore; the relative flag
                    // from the dump is applied first, so it decides this branch.
                    if (TheLink.Connection.IsRelativeConnection && TheLink.Connection is SimpleFileConnection)
                    {
                        idString = Helper.MakeAbsolutePath(idString, ReferenceLocation);
                        (TheLink.Connection as ConnectionBase).RelativeReferencePath = ReferenceLocation;
                    }
                    TheLink.Connection.IdentifierName = idString;

                    // Each child is read as a Parameter; the change is requested through the
                    // static instance in use and is skipped when that instance has no subscriber.
                    foreach (XmlNode ParameterNode in ConnectionNode.ChildNodes)
                    {
                        string paramName = ParameterNode.Attributes["Name"].Value;
                        if (_InstanceInUse.QueryConnectionParameterModification != null)
                            _InstanceInUse.QueryConnectionParameterModification(TheLink.Connection.Parameters, ParameterNode.Attributes["Name"].Value, ParameterNode.Attributes["Value"].Value);
                    }
                    // Connect is attempted for every restored connection, and its exceptions are
                    // rewrapped like the others.
                    TheLink.Connection.Connect();
                }
            }
            catch (Exception e)
            {
                throw new DumpException(e.Message);
            }
        }

        /**************************************************************************************************************************************/
        // Events, for link and group recreation

        public event QueryLinkCreationEventHander QueryLinkCreation;
        public event QueryLinksGroupCreationEventHander QueryLinksGroupCreation;

        /// <summary>
        /// Forwards the module's link-creation queries made during Save to QueryLinkCreation,
        /// returning null when nothing subscribes.
        /// </summary>
        private ISymbolsLink _Dumpper_QueryLinkCreation(string WithID, SymbolsLinkGroup WithSymbolsLinkGroup, string WithFormatID, SymbolsFormatAccess WithAccess)
        {
            if (QueryLinkCreation != null)
                return QueryLinkCreation(WithID, WithSymbolsLinkGroup, WithFormatID, WithAccess);
            else
                return null;
        }

        /// <summary>
        /// Raised on the static instance in use from RestoreLinkConnection, with the connection's
        /// parameter list, a parameter name and its dumped value.
        /// </summary>
        public event QueryLinkConnectionParameterSetEventHander QueryConnectionParameterModification;

        /**************************************************************************************************************************************/
        // Errors

        public event ModuleErrorHandler OnDumpError;
        /// <summary>
        /// Reports a dump error with the ErrorForDump code and no module; does nothing when
        /// OnDumpError has no subscriber.
        /// </summary>
        internal void RaiseError(string TheMessage)
        {
            if (OnDumpError != null)
                OnDumpError(null, ErrorCodes.ErrorForDump, TheMessage);
        }
        /// <summary>
        /// Forwards module errors with their own code, also without the module reference.
        /// </summary>
        private void _Dumpper_OnError(IModuleExtension TheModule, ErrorCodes TheError, string Info)
        {
            if (OnDumpError != null)
                OnDumpError(null, TheError, Info);
        }
    }
}
