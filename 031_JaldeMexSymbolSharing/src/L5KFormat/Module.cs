/*
 * Reads a text controller export into the symbol-sharing model and writes a reduced export back
 * out. OnOpenDocument turns the stream into an L5KFile. The base class then fills in link details,
 * gathers data-type sources into _DataTypesToProcess, loads or updates them, builds module I/O
 * symbols from XML catalog files, and loads or updates program and controller tags, resolving
 * aliases last. OnGetSpecificModulesettings must fill _IncludesDefinitionFiles before any
 * collection step. The module dictionaries exist only from CollectModulesFromL5K to the end of
 * LoadSourceSymbols. Publishing writes a header, then data types before the tags that depend on
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.Logging;
using System.Xml;
using System.Linq;

namespace JaldeMex.SymbolSharing.L5KFormat
{
    /// <summary>
    /// Overrides the protected hooks of ModuleCommonBase and works on maps it inherits from there:
    /// _DataTypesToProcess for types gathered from the source, _ExistingDataTypes and
    /// _ExistingSymbols for what a previous read left on the link, and _FutureSymbols for symbols
    /// expected after an update.
    /// </summary>
    public class Module : JaldeMex.SymbolSharing.ModuleCommonBase
    {
        /// <summary>
        /// Keyed by each ForVersion attribute and holding file names relative to
        /// SymbolsSharingManager.ModuleFolder. A software version number as text selects the
        /// predefined types, while the keys "ModuleDatatype" and "ModuleInfo" select module types
        /// and the module catalog. It stays null until OnGetSpecificModulesettings runs, and the
        /// collectors call TryGetValue on it without a null check.
        /// </summary>
        private Dictionary<string, string> _IncludesDefinitionFiles = null;

        /// <summary>
        /// Starts at ModuleCommonBase.MaximumSupportedVersion and is replaced by the header's
        /// software version in OnFillLinkInformationInfoFromSource. It selects the predefined-type
        /// file in CollectPreDefinedDataTypes. The value 16 makes add-on instructions gain EnableIn
        /// and EnableOut fields, both on load and on update.
        /// </summary>
        private int _RsLogixVersion;

        /// <summary>
        /// ID and name of the top symbols group, which GetSymbolsGroup reuses from the link or
        /// creates; module symbol groups hang under it.
        /// </summary>
        public const string EditorRootModulesName = "Modules";

        /// <summary>
        /// Groups for predefined and module-defined types. LoadSourceDataTypes creates them only
        /// when _CreatesGroups is set; otherwise they stay null and the types are created with no
        /// group.
        /// </summary>
        private DataTypesGroup preDefinedDataTypesGroup;
        private DataTypesGroup moduleDefinedDataTypeGroup;

        /// <summary>
        /// Symbol groups for module symbols, keyed by module name. The root module's name maps to
        /// the top Modules group, so modules whose parent is the root land directly in it.
        /// </summary>
        private Dictionary<string, SymbolsGroup> _ModuleSymbolsGroupList;
        /// <summary>
        /// Modules met while building module symbols, keyed by module name. AddToModuleSymbolsList
        /// creates the entries and sets HasSubModules on parents, and GetSymbolsGroup reads that
        /// flag to decide whether a module gets its own group.
        /// </summary>
        private Dictionary<string, L5KModule> _ModuleList;
        /// <summary>
        /// Module I/O symbols waiting to be loaded, keyed by their raw colon-joined name such as
        /// parent:slot:suffix; the first definition of a name wins.
        /// </summary>
        private Dictionary<string, FutureSymbol> _ModuleSymbolsList;
        /// <summary>
        /// Names of encoded-data sections that parsed. When a type reference to one of these names
        /// fails to resolve, it is logged but neither recorded on the link nor raised.
        /// </summary>
        private List<string> _EncodedDataNames;

        /// <summary>
        /// Major version written into the published CONTROLLER line, independent of the version
        /// that was read.
        /// </summary>
        private const string _PublishRSLogicVersionLevel = "32";

        /// <summary>
        /// True when the software version stored on the link differs from the one in the header
        /// just read.
        /// </summary>
        private bool _NeedToUpdatePredefinedDataType;

        /// <summary>
        /// Until a header is read, _RsLogixVersion assumes the newest supported version.
        /// </summary>
        public Module()
        {
            _NeedAllIntermediateVersions = true;
            _RsLogixVersion = ModuleCommonBase.MaximumSupportedVersion;
        }

        /// <summary>
        /// Reads the stream line by line, trims each line and passes only non-blank ones to
        /// L5KFile.AddLine, so indentation and empty lines never reach the parser.
        /// TheSourceDocument is assigned before reading, so the caller receives the L5KFile even
        /// when the result is SyntaxError. The file object is given the current UI culture name.
        /// </summary>
        protected override SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument)
        {
            TheSourceDocument = null;

            StreamReader reader = null;
            reader = new StreamReader(FromStream);

            L5KFile l5kFile;
            // Disposing the reader at the end of the using block also closes FromStream, as
            // StreamReader does by default.
            using (reader)
            {
                l5kFile = new L5KFile(this, System.Globalization.CultureInfo.CurrentUICulture.Name);
                TheSourceDocument = l5kFile;

                string l5kLine;
                while ((l5kLine = reader.ReadLine()) != null)
                {
                    l5kLine = l5kLine.Trim();
                    if (!string.IsNullOrWhiteSpace(l5kLine))
                    {
                        l5kFile.AddLine(l5kLine);
                    }
                }
            }

            reader.Close();
            reader.Dispose();

            // The outcome depends only on L5KFile.SoundsWellFormated once all lines are added; an
            // empty stream yields whatever that flag reports for a file with no lines.
            return ((TheSourceDocument != null) && l5kFile.SoundsWellFormated) ? SubscribeResult.Success : SubscribeResult.SyntaxError;
        }

        protected override void OnDispose()
        {
        }

        protected override void OnClose()
        {
        }

        /// <summary>
        /// Fills _IncludesDefinitionFiles once from every IncludesDefinition child of the settings
        /// root; later calls return at the first check even when different settings are passed.
        /// Each element needs both a ForVersion and a File attribute, or reading .Value throws
        /// NullReferenceException. A repeated ForVersion makes Dictionary.Add throw, which leaves a
        /// partly filled dictionary that blocks any retry.
        /// </summary>
        protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
            if (_IncludesDefinitionFiles != null)
            {
                return;
            }
            _IncludesDefinitionFiles = new Dictionary<string, string>();
            XmlNodeList incDef = TheSettings.DocumentElement.SelectNodes("IncludesDefinition");
            foreach (XmlNode def in incDef)
            {
                string forVersion = def.Attributes["ForVersion"].Value;
                string incFileName = def.Attributes["File"].Value;

                _IncludesDefinitionFiles.Add(forVersion, incFileName);
            }
        }

        /// <summary>
        /// Turns a type name from the file into a base DataTypeKind, folding BIT into BOOL.
        /// Matching is exact and case-sensitive. Any other name, including arrays such as "DINT[4]"
        /// and user types, gives DataTypeKind.Low. ResolveDataType and CollectModulesFromL5K read
        /// Low as "not a base type, search further".
        /// </summary>
        private DataTypeKind UserTypeToSymbolTypeKind(string SymbolTypeName)
        {
            DataTypeKind _DataTypeKind = DataTypeKind.Low;
            switch (SymbolTypeName)
            {
                case "BOOL":
                case "BIT":
                    _DataTypeKind = DataTypeKind.BOOL;
                    break;
                case "SINT":
                    _DataTypeKind = DataTypeKind.SINT;
                    break;
                case "INT":
                    _DataTypeKind = DataTypeKind.INT;
                    break;
                case "DINT":
                    _DataTypeKind = DataTypeKind.DINT;
                    break;
                case "LINT":
                    _DataTypeKind = DataTypeKind.LINT;
                    break;
                case "REAL":
                    _DataTypeKind = DataTypeKind.REAL;
                    break;
                case "LREAL":
                    _DataTypeKind = DataTypeKind.LREAL;
                    break;
                case "STRING":
                    _DataTypeKind = DataTypeKind.STRING;
                    break;
                case "STRING_16":
                    _DataTypeKind = DataTypeKind.STRING_16;
                    break;
                case "STRING_32":
                    _DataTypeKind = DataTypeKind.STRING_32;
                    break;
            }
            return _DataTypeKind;
        }

        /// <summary>
        /// Reverse of UserTypeToSymbolTypeKind, used for publishing, and it covers eight kinds.
        /// Every other kind, STRING_16 and STRING_32 included, yields an empty string, which
        /// PublishStructureType takes as a sign to use the field's attached type instead.
        /// </summary>
        private string SymbolTypeKindToUserType(DataTypeKind SymbolTypeKind)
        {
            string _SymbolTypeName = "";
            switch (SymbolTypeKind)
            {
                case DataTypeKind.BOOL:
                    _SymbolTypeName = "BOOL";
                    break;
                case DataTypeKind.SINT:
                    _SymbolTypeName = "SINT";
                    break;
                case DataTypeKind.INT:
                    _SymbolTypeName = "INT";
                    break;
                case DataTypeKind.DINT:
                    _SymbolTypeName = "DINT";
                    break;
                case DataTypeKind.LINT:
                    _SymbolTypeName = "LINT";
                    break;
                case DataTypeKind.REAL:
                    _SymbolTypeName = "REAL";
                    break;
                case DataTypeKind.LREAL:
                    _SymbolTypeName = "LREAL";
                    break;
                case DataTypeKind.STRING:
                    _SymbolTypeName = "STRING";
                    break;
            }
            return _SymbolTypeName;
        }

        /// <summary>
        /// Converts an ExternalAccess attribute text into an AccessMode. "None" maps to WriteOnly,
        /// "Read Only" and "Read/Write" map to their own modes, and any other text, null included,
        /// gives NoAccess.
        /// </summary>
        static internal AccessMode UserAccessToAccessMode(string FenlevioAccess)
        {
            AccessMode _Mode = AccessMode.NoAccess;
            switch (FenlevioAccess)
            {
                case "None":
                    _Mode = AccessMode.WriteOnly;
                    break;
                case "Read Only":
                    _Mode = AccessMode.ReadOnly;
                    break;
                case "Read/Write":
                    _Mode = AccessMode.ReadWrite;
                    break;
            }
            return _Mode;
        }

        /// <summary>
        /// Converts an AccessMode back into ExternalAccess text for publishing. WriteOnly gives
        /// "None", so "None" survives a round trip. Both NoAccess and ReadWrite give "Read/Write",
        /// so a NoAccess value read back becomes ReadWrite. Any other mode gives an empty string.
        /// </summary>
        static internal string AccessModeToUserAccess(AccessMode AccessMode)
        {
            string _UserAccess = "";
            switch (AccessMode)
            {
                case AccessMode.WriteOnly:
                    _UserAccess = "None";
                    break;
                case AccessMode.ReadOnly:
                    _UserAccess = "Read Only";
                    break;
                case AccessMode.NoAccess:
                case AccessMode.ReadWrite:
                    _UserAccess = "Read/Write";
                    break;
            }
            return _UserAccess;
        }

        /// <summary>
        /// Copies header facts from the parsed file onto the associated link: the software version
        /// as an identification property, the manufacturer, the applicative ID, the name and the
        /// description. It also parses the working section so that its description can be copied.
        /// UpdateLinkInformation reuses it during an update.
        /// </summary>
        protected override bool OnFillLinkInformationInfoFromSource(object SourceContent)
        {
            L5KFile L5k = (L5KFile)SourceContent;

            string swVersionKey = "Software Version";

            string oldSwVer = ((ISymbolsLinkInformation)_AssociatedLink).SpecificLinkProperties.GetIdentificationProperties(swVersionKey);
            // The stored property is read under the same key that the XML below writes, before the
            // new value replaces it.
            _NeedToUpdatePredefinedDataType = (oldSwVer != L5k.Header.RSLogixVersion);

            string stringxml = "<Property Name=\"Software Version\" Value=\"" + L5k.Header.RSLogixVersion + "\" />";
            ((ISymbolsLinkInformation)_AssociatedLink).SpecificLinkProperties.SetIdentificationProperties(stringxml);
            // Convert.ToInt16 throws FormatException for non-numeric text and OverflowException
            // above 32767. A header of "32" gives 32, which CollectPreDefinedDataTypes turns back
            // into the key "32".
            _RsLogixVersion = Convert.ToInt16(L5k.Header.RSLogixVersion);

            // An empty or missing owner in the header falls back to the manufacturer of the link
            // format.
            if (string.IsNullOrEmpty(L5k.Header.Owner))
            {
                _AssociatedLink.Manufacturer = _AssociatedLinkFormat.Manufacturer;
            }
            else
            {
                _AssociatedLink.Manufacturer = L5k.Header.Owner;
            }
            ((ISymbolsLinkInformation)_AssociatedLink).ApplicativeID = L5k.Header.ExportVersion;

            // The link is named after the working section when it has a resolving name, otherwise
            // after the file connection's link name.
            if ((L5k.WorkingSection != null) && (!string.IsNullOrEmpty(L5k.WorkingSection.ResolvingName)))
            {
                ((ISymbolsLinkInformation)_AssociatedLink).Name = L5k.WorkingSection.ResolvingName;
            }
            else
            {
                 ((ISymbolsLinkInformation)_AssociatedLink).Name = (_ConnectionInfo as L5KFormatFileConnection).ConnectionLinkName;
            }

            // The working section is parsed before UpdateDescriptionTo so its description has been
            // read from its lines. Without a working section the link comment is left untouched.
            if (L5k.WorkingSection != null)
            {
                L5k.ParseSection(L5k.WorkingSection);

                L5k.WorkingSection.UpdateDescriptionTo(((ISymbolsLinkInformation)_AssociatedLink).Comment);
            }

            return true;
        }

        /// <summary>
        /// Gathers every data-type source into _DataTypesToProcess in a fixed order: predefined,
        /// user, module-defined, then add-on instructions. All four use Dictionary.Add, so a name
        /// defined by two sources throws ArgumentException. The collectors report an unsupported
        /// version or a missing file themselves; their return values are dropped and this method
        /// returns true.
        /// </summary>
        protected override bool CollectSourceDataTypes(object SourceContent)
        {
            CollectPreDefinedDataTypes();
            CollectUserDataTypes(SourceContent);
            CollectModuleDefinedDataTypes(SourceContent);
            CollectAddOnInstructionDataTypes(SourceContent);
            return true;
        }

        /// <summary>
        /// Loads the predefined-type XML chosen by the current software version text; for example,
        /// version 32 looks up the key "32". Each ArrayDataTypes/DataType and
        /// StructureDataTypes/DataType node becomes a SourceDataTypeElement keyed by its Name,
        /// keeping the node and its Signature for later loading or comparison. A version with no
        /// entry is logged, recorded on the link and raised as UnsupportedVersion. A missing file
        /// interrupts the read. Both cases return false with nothing added.
        /// </summary>
        protected bool CollectPreDefinedDataTypes()
        {
            string prefined;

            if (_IncludesDefinitionFiles.TryGetValue(_RsLogixVersion.ToString(), out prefined))
            {
                // The configured file name is relative to the module folder.
                prefined = Path.Combine(SymbolsSharingManager.ModuleFolder, prefined);
                if (!File.Exists(prefined))
                {
                    ManageReadInteruptedOnReadError("Missing Module file " + prefined, ErrorCodes.MissingASourceFile, DataExchangeErrorCode.SourceError);
                    return false;
                }

                XmlDocument dataTypeSettings = new XmlDocument();
                dataTypeSettings.Load(prefined);

                XmlNodeList predefinedArrayList = dataTypeSettings.DocumentElement.SelectNodes("ArrayDataTypes/DataType");
                foreach (XmlNode node in predefinedArrayList)
                {
                    string sourceID = node.Attributes["Name"].Value;
                    string signature = node.Attributes["Signature"].Value;
                    SourceDataTypeElement arrayDataType = new SourceDataTypeElement();
                    arrayDataType.ResolvingKey = sourceID;
                    arrayDataType.DataTypeOrigin = OriginOfDataType.PreDefinedArray;
                    arrayDataType.SourceLocation = node;
                    arrayDataType.Signature = signature;
                    // During an update the element is tied to the link's type with the same ID,
                    // which is null when the link has no such type.
                    if (_IsInUpdate)
                    {
                        arrayDataType.CorrespondingLoadedType = _AssociatedLink.GetDataTypeByID(arrayDataType.ResolvingKey);
                    }
                    _DataTypesToProcess.Add(arrayDataType.ResolvingKey, arrayDataType);
                }

                XmlNodeList predefinedStructureList = dataTypeSettings.DocumentElement.SelectNodes("StructureDataTypes/DataType");
                foreach (XmlNode node in predefinedStructureList)
                {
                    string sourceID = node.Attributes["Name"].Value;
                    string signature = node.Attributes["Signature"].Value;
                    SourceDataTypeElement structureDataType = new SourceDataTypeElement();
                    structureDataType.ResolvingKey = sourceID;
                    structureDataType.DataTypeOrigin = OriginOfDataType.PreDefinedStructure;
                    structureDataType.SourceLocation = node;
                    structureDataType.Signature = signature;
                    if (_IsInUpdate)
                    {
                        structureDataType.CorrespondingLoadedType = _AssociatedLink.GetDataTypeByID(structureDataType.ResolvingKey);
                    }
                    _DataTypesToProcess.Add(structureDataType.ResolvingKey, structureDataType);
                }

                dataTypeSettings = null;
                return true;

            }
            else
            {
                string messageString ="RSLogix Version Not Supported";
                LogHelper.Error(messageString + " for " + _ConnectionInfo.IdentifierName + ": version found =" + _RsLogixVersion.ToString());
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.UnsupportedVersionError, messageString);                

                RaiseError(ErrorCodes.UnsupportedVersion, messageString + " for " + _ConnectionInfo.IdentifierName);
                return false;
            }
        }

        /// <summary>
        /// Registers each user-defined data type section under its resolving name. The file is kept
        /// so the section is parsed only when the type is loaded or updated. A null list from
        /// SelectUserDataTypes returns false with nothing added.
        /// </summary>
        protected bool CollectUserDataTypes(object SourceContent)
        {
            L5KFile l5kFile = (L5KFile)SourceContent;

            List<Section> allUserDefinedDataType = l5kFile.SelectUserDataTypes();
            if (allUserDefinedDataType == null)
            {
                return false;
            }

            foreach (Section userType in allUserDefinedDataType)
            {
                SourceDataTypeElement userTypeElement = new SourceDataTypeElement();
                userTypeElement.ResolvingKey = userType.ResolvingName;
                userTypeElement.SourceLocation = userType;
                userTypeElement.FromFile = l5kFile;
                userTypeElement.DataTypeOrigin = OriginOfDataType.UserDefined;
                _DataTypesToProcess.Add(userTypeElement.ResolvingKey, userTypeElement);
            }

            return true;
        }

        string moduleSymbolsRootGroupName;
        /// <summary>
        /// Setting the root module name also sets the static L5KModule.RooteModuleName and adds a
        /// root L5KModule that is its own parent. _ModuleList must already exist, and setting a
        /// name already present in it makes Dictionary.Add throw. CollectModulesFromL5K sets this
        /// property for a module whose Parent equals its own name.
        /// </summary>
        public string _ModuleSymbolsRootGroupName
        {
            get
            {
                return moduleSymbolsRootGroupName;
            }
            set
            {
                moduleSymbolsRootGroupName = value;
                L5KModule.RooteModuleName = value;

                _ModuleList.Add(value, new L5KModule() { ModuleName = value, ModuleParentName = value });
            }
        }

        /// <summary>
        /// Registers module-defined structure types from the "ModuleDatatype" definition file as
        /// ModuleDefined elements, keeping each node and its Signature. Unlike the predefined
        /// collector it does not look up existing link types. LoadSourceDataTypes skips
        /// ModuleDefined elements, so these load only when ResolveDataType meets a reference to
        /// them. A missing key returns false silently; a missing file interrupts the read.
        /// </summary>
        private bool CollectModuleDefinedDataTypes(object SourceContent)
        {
            string prefined;

            if (!_IncludesDefinitionFiles.TryGetValue("ModuleDatatype", out prefined))
            {
                return false;
            }

            prefined = Path.Combine(SymbolsSharingManager.ModuleFolder, prefined);
            if (!File.Exists(prefined))
            {
                ManageReadInteruptedOnReadError("Missing Module file " + prefined, ErrorCodes.MissingASourceFile, DataExchangeErrorCode.SourceError);
                return false;
            }

            XmlDocument dataTypeSettings = new XmlDocument();
            dataTypeSettings.Load(prefined);

            // The XPath starts at the document root, so only DataType children of the expected
            // root element match.
            XmlNodeList predefinedStructureList = dataTypeSettings.DocumentElement.SelectNodes("/RSLogixModuleDataTypes/DataType");
            foreach (XmlNode node in predefinedStructureList)
            {
                string sourceID = node.Attributes["Name"].Value;
                string signature = node.Attributes["Signature"].Value;
                SourceDataTypeElement structureDataType = new SourceDataTypeElement();
                structureDataType.ResolvingKey = sourceID;
                structureDataType.DataTypeOrigin = OriginOfDataType.ModuleDefined;
                structureDataType.SourceLocation = node;
                structureDataType.Signature = signature;
                _DataTypesToProcess.Add(structureDataType.ResolvingKey, structureDataType);
            }

            return true;
        }

        /// <summary>
        /// Registers each add-on instruction section under its resolving name, together with the
        /// file that parses it. The list from SelectUserAddOnInstructions is used without a null
        /// check.
        /// </summary>
        private bool CollectAddOnInstructionDataTypes(object SourceContent)
        {
            L5KFile l5kFile = (L5KFile)SourceContent;

            List<Section> allUserAOI = l5kFile.SelectUserAddOnInstructions();
            foreach (Section AOI in allUserAOI)
            {

                SourceDataTypeElement userTypeElement = new SourceDataTypeElement();
                userTypeElement.ResolvingKey = AOI.ResolvingName;
                userTypeElement.SourceLocation = AOI;
                userTypeElement.FromFile = l5kFile;
                userTypeElement.DataTypeOrigin = OriginOfDataType.AddOnInstructionDefined;
                _DataTypesToProcess.Add(userTypeElement.ResolvingKey, userTypeElement);
            }

            return true;
        }

        /// <summary>
        /// Creates the preloaded groups when groups are wanted, then loads every pending element
        /// except ModuleDefined and PreDefinedArray ones, which load only when ResolveDataType
        /// reaches them through a reference. The values are copied to a list first because loading
        /// can add entries to _DataTypesToProcess, and changing a Dictionary while enumerating it
        /// throws. Elements already Done, for example loaded earlier as a dependency, are skipped.
        /// The result is false if any load returned false.
        /// </summary>
        protected override bool LoadSourceDataTypes(object SourceContent)
        {
            bool result = true;

            if (_CreatesGroups)
            {
                preDefinedDataTypesGroup = new DataTypesGroup(_AssociatedLink, null, "L5KPredefTypes", "Predefined");
                preDefinedDataTypesGroup.Origin = OriginType.Preloaded;
                moduleDefinedDataTypeGroup = new DataTypesGroup(_AssociatedLink, null, "L5KModuleTypes", "ModuleDefined");
                moduleDefinedDataTypeGroup.Origin = OriginType.Preloaded;
            }

            List<SourceDataTypeElement> toLoad = new List<SourceDataTypeElement>(_DataTypesToProcess.Values);
            foreach (SourceDataTypeElement DataTypeToLoad in toLoad)
            {

                if ((DataTypeToLoad.Done == false) && (DataTypeToLoad.DataTypeOrigin != OriginOfDataType.Undefined) &&
                    (DataTypeToLoad.DataTypeOrigin != OriginOfDataType.ModuleDefined) && (DataTypeToLoad.DataTypeOrigin != OriginOfDataType.PreDefinedArray))
                {
                    result &= LoadASourceDataType(DataTypeToLoad);
                }
            }

            toLoad.Clear();
            toLoad = null;
            return result;
        }

        private bool LoadASourceDataType(SourceDataTypeElement TheFutureDataType)
        {
            // Done is set before the load so that a type reached again while it is loading, for
            // example through a field that refers back to it, is not loaded a second time by
            // ResolveDataType.
            TheFutureDataType.Done = true;
            try
            {
                // PreDefinedArray and ModuleDefined elements can still arrive here through
                // ResolveDataType even though LoadSourceDataTypes skips them. Undefined falls
                // through and returns true.
                switch (TheFutureDataType.DataTypeOrigin)
                {
                    case OriginOfDataType.PreDefinedStructure:
                        return LoadAStructureDataType(TheFutureDataType, preDefinedDataTypesGroup);
                    case OriginOfDataType.PreDefinedArray:
                        return LoadASourcePreDefinedArrayDataType(TheFutureDataType);
                    case OriginOfDataType.UserDefined:
                        return LoadASourceUserDataType(TheFutureDataType);
                    case OriginOfDataType.ModuleDefined:
                        return LoadAStructureDataType(TheFutureDataType, moduleDefinedDataTypeGroup);
                    case OriginOfDataType.AddOnInstructionDefined:
                        return LoadAddOnInstructionDataType(TheFutureDataType);
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Internal and engine exceptions become a data loading error for this type, and
                // the method returns true. Any other exception is rethrown unchanged. In both
                // cases Done stays set, so the type is not retried.
                if (IsInternalException(ex) || IsEngineException(ex))
                {
                    string messageString = _ModuleName + " DataType " + TheFutureDataType.ResolvingKey + ": invalid data";
                    LogHelper.Error(messageString, ex);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SourceLoadingError, messageString);
                    RaiseError(ErrorCodes.DataLoadingError, messageString); 
                }
                else
                {
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a StructureDataType from an XML DataType node. Its ID is the resolving key and
        /// its name the IEC-compatible form, and it keeps the node's Signature. The element points
        /// at the new type before members are read, so nested references resolve to it. Each
        /// Members/Member becomes a field in document order, and members whose type does not
        /// resolve are left out. The type's origin is Predefined.
        /// </summary>
        private bool LoadAStructureDataType(SourceDataTypeElement TheFutureDataType, DataTypesGroup TheDataTypesGroup)
        {
            XmlNode dataType = TheFutureDataType.SourceLocation as XmlNode;
            string name = Utilities.MakeItemNameIECCompatibleName(TheFutureDataType.ResolvingKey);

            // Create a new structure DataType

            StructureDataType structureDataType = new StructureDataType(_AssociatedLink, TheDataTypesGroup, TheFutureDataType.ResolvingKey, name);
            structureDataType.Signature = TheFutureDataType.Signature;
            TheFutureDataType.CorrespondingLoadedType = structureDataType;
            structureDataType.Origin = OriginType.Predefined;

            XmlNodeList member = dataType.SelectNodes("Members/Member");
            foreach (XmlNode field in member)
            {
                string fieldName = field.Attributes["Name"].Value;
                string typeName = field.Attributes["Type"].Value;

                DataTypeKind baseType;
                DataTypeBase attachedType;

                if (ResolveDataType(typeName, TheDataTypesGroup, out baseType, out attachedType))
                {
                    Field structureField = new Field(structureDataType.Fields, null, fieldName);
                    // Base kinds are stored directly with the written name. STRING_16 and
                    // STRING_32 are folded into STRING with their fixed lengths, so a member typed
                    // STRING_16 shows as STRING with L5KFile.String16Length.
                    if (baseType <= DataTypeKind.HighLimitOfPredefinedTypes)
                    {
                        structureField.DataTypeKind = baseType;
                        structureField.UserVisibleTypeName = typeName;
                        switch (baseType)
                        {
                            case DataTypeKind.STRING:
                                structureField.StringLength = L5KFile.DefaultStringLength;
                                break;
                            case DataTypeKind.STRING_16:
                                structureField.DataTypeKind = DataTypeKind.STRING;
                                structureField.StringLength = L5KFile.String16Length;
                                structureField.UserVisibleTypeName = "STRING";
                                break;
                            case DataTypeKind.STRING_32:
                                structureField.DataTypeKind = DataTypeKind.STRING;
                                structureField.StringLength = L5KFile.String32Length;
                                structureField.UserVisibleTypeName = "STRING";
                                break;
                        }
                    }
                    else
                    {
                        // Complex members point at the resolved type. An on-the-fly array keeps
                        // the written name, such as "DINT[4]", as its visible name.
                        structureField.AttachedType = attachedType;
                        if ((structureField.DataTypeKind == DataTypeKind.Array) && (attachedType.Origin == OriginType.Preloaded))
                        {
                            structureField.UserVisibleTypeName = typeName;
                        }
                    }

                    // A field address holds only "." plus the field name, for example ".Count".
                    // UpdateSubSymbolAddress later prefixes the owning symbol's address.
                    structureField.Access = AccessMode.Default;
                    structureField.Address.UnlocatedAddress.Name = "." + structureField.Name;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a predefined ArrayDataType from its XML node. The Type attribute gives the
        /// element type, which is resolved within the predefined group, and each Dimension child
        /// adds one dimension. A Dimension whose Value is missing or not an integer still adds a
        /// dimension, which keeps the size ArrayDimension starts with.
        /// </summary>
        private bool LoadASourcePreDefinedArrayDataType(SourceDataTypeElement TheFutureDataType)
        {
            XmlNode dataType = TheFutureDataType.SourceLocation as XmlNode;

            // Create a new array DataType
            ArrayDataType arrayDataType = new ArrayDataType(_AssociatedLink, preDefinedDataTypesGroup, TheFutureDataType.ResolvingKey, null);

            arrayDataType.Signature = TheFutureDataType.Signature;
            TheFutureDataType.CorrespondingLoadedType = arrayDataType;
            arrayDataType.Origin = OriginType.Predefined;

            string theArrayBasedTypeName = dataType.Attributes["Type"].Value;
            DataTypeKind baseType;
            DataTypeBase attachedType;
            if (ResolveDataType(theArrayBasedTypeName, preDefinedDataTypesGroup, out baseType, out attachedType))
            {
                // Base element kinds are stored with the array, and STRING_16 and STRING_32
                // elements become STRING with their fixed lengths. For a complex element type the
                // type itself is attached instead.
                if (baseType <= DataTypeKind.HighLimitOfPredefinedTypes)
                {
                    arrayDataType.DataTypeKind = baseType;
                    arrayDataType.UserVisibleTypeName = theArrayBasedTypeName;
                    switch (baseType)
                    {
                        case DataTypeKind.STRING:
                            arrayDataType.StringLength = L5KFile.DefaultStringLength;
                            break;
                        case DataTypeKind.STRING_16:
                            arrayDataType.DataTypeKind = DataTypeKind.STRING;
                            arrayDataType.StringLength = L5KFile.String16Length;
                            arrayDataType.UserVisibleTypeName = "STRING";
                            break;
                        case DataTypeKind.STRING_32:
                            arrayDataType.DataTypeKind = DataTypeKind.STRING;
                            arrayDataType.StringLength = L5KFile.String32Length;
                            arrayDataType.UserVisibleTypeName = "STRING";
                            break;
                    }
                }
                else
                {
                    arrayDataType.AttachedType = attachedType;
                }

                if (arrayDataType.Origin == OriginType.Preloaded)
                {
                    arrayDataType.UserVisibleTypeName = theArrayBasedTypeName;
                }
            }

            // create the dimension

            XmlNodeList dimensions = dataType.SelectNodes("Dimension");
            // Dimensions are added in document order, so the first Dimension node describes the
            // first index.
            foreach (XmlNode dimension in dimensions)
            {
                ArrayDimension dim = new ArrayDimension(arrayDataType);
                int dimSize;
                XmlAttribute value = dimension.Attributes["Value"];
                if ((value != null) && int.TryParse(value.Value, out dimSize))
                {
                    dim.Size = dimSize;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads a user-defined type from its section, parsing it first. A section flagged as a
        /// custom string becomes a NamedBasicDataType that overrides STRING, with the size from
        /// GetCustomStringSize. Any other section becomes a structure whose visible members turn
        /// into fields with their own description and access mode. If parsing fails nothing is
        /// created and CorrespondingLoadedType stays null, so ResolveDataType reports the type as
        /// not found. The method returns true either way.
        /// </summary>
        private bool LoadASourceUserDataType(SourceDataTypeElement TheFutureDataType)
        {
            Section dataTypeSection = TheFutureDataType.SourceLocation as Section;

            if (TheFutureDataType.FromFile.ParseSection(dataTypeSection))
            {
                string name = Utilities.MakeItemNameIECCompatibleName(TheFutureDataType.ResolvingKey);

                if (dataTypeSection.IsCustomStringType)
                {
                    NamedBasicDataType stringType = new NamedBasicDataType(_AssociatedLink, null, TheFutureDataType.ResolvingKey, name);

                    stringType.OverridenType = DataTypeKind.STRING;
                    // Local origin makes PublishDataTypes write this type on export.
                    stringType.Origin = OriginType.Local;
                    dataTypeSection.SetDescriptionTo(stringType.Comment);

                    stringType.StringLength = TheFutureDataType.FromFile.GetCustomStringSize(dataTypeSection);
                    TheFutureDataType.CorrespondingLoadedType = stringType;
                }
                else
                {
                    StructureDataType structureDataType = new StructureDataType(_AssociatedLink, null, TheFutureDataType.ResolvingKey, name);
                    TheFutureDataType.CorrespondingLoadedType = structureDataType;

                    dataTypeSection.SetDescriptionTo(structureDataType.Comment);

                    foreach (SectionMember member in dataTypeSection.Members)
                    {
                        DataTypeKind baseType;
                        DataTypeBase attachedType;

                        // Hidden members are skipped, and so are members whose type cannot be
                        // resolved.
                        if (!member.IsHidden && ResolveDataType(member.TypeName, null, out baseType, out attachedType))
                        {
                            Field structureField = new Field(structureDataType.Fields, null, member.Name);
                            if (baseType <= DataTypeKind.HighLimitOfPredefinedTypes)
                            {
                                structureField.DataTypeKind = baseType;
                                structureField.UserVisibleTypeName = member.TypeName;
                                switch (baseType)
                                {
                                    case DataTypeKind.STRING:
                                        structureField.StringLength = L5KFile.DefaultStringLength;
                                        break;
                                    case DataTypeKind.STRING_16:
                                        structureField.DataTypeKind = DataTypeKind.STRING;
                                        structureField.StringLength = L5KFile.String16Length;
                                        structureField.UserVisibleTypeName = "STRING";
                                        break;
                                    case DataTypeKind.STRING_32:
                                        structureField.DataTypeKind = DataTypeKind.STRING;
                                        structureField.StringLength = L5KFile.String32Length;
                                        structureField.UserVisibleTypeName = "STRING";
                                        break;
                                }
                            }
                            else
                            {
                                structureField.AttachedType = attachedType;
                                if ((structureField.DataTypeKind == DataTypeKind.Array) && (attachedType.Origin == OriginType.Preloaded))
                                {
                                    structureField.UserVisibleTypeName = member.TypeName;
                                }
                            }
                            member.SetDescriptionTo(structureField.Comment);
                            structureField.Access = member.AccessMode;
                            structureField.Address.UnlocatedAddress.Name = "." + structureField.Name;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Loads an add-on instruction as a FunctionBlockDataType. The object is created before the
        /// section is parsed, but it becomes the element's loaded type only when parsing succeeds.
        /// Parameters with Usage "Input" become input fields. All other parameters, including those
        /// with no attributes, become output fields. Local tags become entries of Parameters with
        /// WriteOnly access.
        /// </summary>
        private bool LoadAddOnInstructionDataType(SourceDataTypeElement TheFutureDataType)
        {
            Section dataTypeSection = TheFutureDataType.SourceLocation as Section;

            string name = Utilities.MakeItemNameIECCompatibleName(TheFutureDataType.ResolvingKey);

            FunctionBlockDataType functionBlockDataType = new FunctionBlockDataType(_AssociatedLink, null, TheFutureDataType.ResolvingKey, name);

            if (TheFutureDataType.FromFile.ParseSection(dataTypeSection))
            {
                dataTypeSection.SetDescriptionTo(functionBlockDataType.Comment);
                TheFutureDataType.CorrespondingLoadedType = functionBlockDataType;

                // For version 16 files, EnableIn and EnableOut BOOL fields are added ahead of the
                // declared parameters. UpdateAddOnInstructionDataType adds the same pair, so loads
                // and updates agree.
                if (_RsLogixVersion == 16)
                {
                    // Add "EnableIn/EnableOut" BOOL in input/output field fo FB
                    Field structureField = new Field(functionBlockDataType.InputFields, null, "EnableIn");
                    structureField.DataTypeKind = DataTypeKind.BOOL;
                    structureField.UserVisibleTypeName = "BOOL";

                    Field enableOut = new Field(functionBlockDataType.OutputFields, null, "EnableOut");
                    enableOut.DataTypeKind = DataTypeKind.BOOL;
                    enableOut.UserVisibleTypeName = "BOOL";
                }

                // Unlike LOCAL_TAGS below, the PARAMETERS child is read without a presence check.
                Section parameterSection = dataTypeSection.Children[SectionType.PARAMETERS.ToString()];
                if (parameterSection.HasMembers)
                {
                    foreach (SectionMember member in parameterSection.Members)
                    {
                        DataTypeKind baseType;
                        DataTypeBase attachedType;

                        if (ResolveDataType(member.TypeName, null, out baseType, out attachedType))
                        {
                            Field structureField;
                            string memberUsage = string.Empty;
                            // A member without a Usage entry leaves memberUsage null, which also
                            // lands in the output branch.
                            if (member.Attributes != null)
                            {
                                member.Attributes.TryGetValue("Usage", out memberUsage);
                            }

                            if (memberUsage == "Input")
                            {
                                structureField = new Field(functionBlockDataType.InputFields, null, member.Name);
                            }
                            else
                            {
                                structureField = new Field(functionBlockDataType.OutputFields, null, member.Name);
                            }

                            if (baseType <= DataTypeKind.HighLimitOfPredefinedTypes)
                            {
                                structureField.DataTypeKind = baseType;
                                structureField.UserVisibleTypeName = member.TypeName;
                            }
                            else
                            {
                                structureField.AttachedType = attachedType;
                                if ((structureField.DataTypeKind == DataTypeKind.Array) && (attachedType.Origin == OriginType.Preloaded))
                                {
                                    structureField.UserVisibleTypeName = member.TypeName;
                                }
                            }
                            structureField.Access = member.AccessMode;
                            member.SetDescriptionTo(structureField.Comment);
                            // String folding runs after the type and access are set, so STRING_16
                            // and STRING_32 parameters end up as STRING with their fixed length
                            // and the visible name "STRING".
                            switch (baseType)
                            {
                                case DataTypeKind.STRING:
                                    structureField.StringLength = L5KFile.DefaultStringLength;
                                    break;
                                case DataTypeKind.STRING_16:
                                    structureField.DataTypeKind = DataTypeKind.STRING;
                                    structureField.StringLength = L5KFile.String16Length;
                                    structureField.UserVisibleTypeName = "STRING";
                                    break;
                                case DataTypeKind.STRING_32:
                                    structureField.DataTypeKind = DataTypeKind.STRING;
                                    structureField.StringLength = L5KFile.String32Length;
                                    structureField.UserVisibleTypeName = "STRING";
                                    break;
                            }
                        }
                    }
                }

                // Local tags are optional, so their child section is checked for before it is
                // read.
                if (dataTypeSection.Children.ContainsKey(SectionType.LOCAL_TAGS.ToString()))
                {
                    Section localInstanceTagsSection = dataTypeSection.Children[SectionType.LOCAL_TAGS.ToString()];
                    if (localInstanceTagsSection.HasMembers)
                    {
                        foreach (SectionMember member in localInstanceTagsSection.Members)
                        {
                            DataTypeKind baseType;
                            DataTypeBase attachedType;

                            if (ResolveDataType(member.TypeName, null, out baseType, out attachedType))
                            {
                                Field structureField = new Field(functionBlockDataType.Parameters, null, member.Name);
                                if (baseType <= DataTypeKind.HighLimitOfPredefinedTypes)
                                {
                                    structureField.DataTypeKind = baseType;
                                    structureField.UserVisibleTypeName = member.TypeName;
                                }
                                else
                                {
                                    structureField.AttachedType = attachedType;
                                    if ((structureField.DataTypeKind == DataTypeKind.Array) && (attachedType.Origin == OriginType.Preloaded))
                                    {
                                        structureField.UserVisibleTypeName = member.TypeName;
                                    }
                                }
                                // Local tags get WriteOnly access whatever the file says;
                                // AccessModeToUserAccess would publish that as "None".
                                structureField.Access = AccessMode.WriteOnly;
                                member.SetDescriptionTo(structureField.Comment);
                                switch (baseType)
                                {
                                    case DataTypeKind.STRING:
                                        structureField.StringLength = L5KFile.DefaultStringLength;
                                        break;
                                    case DataTypeKind.STRING_16:
                                        structureField.DataTypeKind = DataTypeKind.STRING;
                                        structureField.StringLength = L5KFile.String16Length;
                                        structureField.UserVisibleTypeName = "STRING";
                                        break;
                                    case DataTypeKind.STRING_32:
                                        structureField.DataTypeKind = DataTypeKind.STRING;
                                        structureField.StringLength = L5KFile.String32Length;
                                        structureField.UserVisibleTypeName = "STRING";
                                        break;
                                }

                            }
                        }
                    }
                }

            }

            return true;
        }


        /// <summary>
        /// Resolves a type name to a base kind and, for complex types, an attached DataTypeBase,
        /// loading or updating what it needs along the way. It tries, in order: a base type name; a
        /// type kept from a previous load, by raw or IEC-compatible name; a collected source
        /// element, loaded on demand; and a "Name[dims]" form, for which an array type is
        /// generated. Only the first case returns true with a null attached type. A name that none
        /// of these match is logged and returns false.
        /// </summary>
        private bool ResolveDataType(string TheDataTypeName, DataTypesGroup TheDataTypeGroup, out DataTypeKind WithBaseOfType, out DataTypeBase WithAttachedDataType)
        {
            WithAttachedDataType = null;
            WithBaseOfType = UserTypeToSymbolTypeKind(TheDataTypeName);
            // Low means the name is not a base type. Base names return at once without touching
            // existing or collected types.
            if (WithBaseOfType != DataTypeKind.Low)
            {
                return true;
            }

            // first search if the datatype is in one of the existing file

            if (_ExistingDataTypes != null)
            {
                // _ExistingDataTypes is filled only during an update. The name is tried as written
                // and then in its IEC-compatible form.
                string validatedName = Utilities.MakeItemNameIECCompatibleName(TheDataTypeName);
                ExistingDataType gExistingDataType;

                if ((_ExistingDataTypes.TryGetValue(TheDataTypeName, out gExistingDataType))||
                    (_ExistingDataTypes.TryGetValue(validatedName, out gExistingDataType)))
                {
                    WithAttachedDataType = gExistingDataType.TheDataType;
                    WithBaseOfType = DataTypeBase.ConvertAsDataTypeKind(WithAttachedDataType.Kind);

                    // A generated array reused from the previous load is marked as updated, and
                    // its element type is brought up to date through CheckUpdateOfGeneratedArray.
                    if ((WithAttachedDataType.Kind == ComplexDataTypeKind.Array) && (WithAttachedDataType.Origin == OriginType.Preloaded))
                    {
                        gExistingDataType.HasBeenUpdated = true;
                        CheckUpdateOfGeneratedArray(gExistingDataType);
                    }
                    else
                    {
                        // A reused predefined structure may depend on a source element not yet
                        // processed. If no existing type has that element's resolving key, the
                        // element is loaded; otherwise the existing type is updated once, guarded
                        // by HasBeenUpdated. Either way, the attached type returned is the one
                        // found at the start.
                        if ((WithAttachedDataType.Kind == ComplexDataTypeKind.Structure) && (WithAttachedDataType.Origin == OriginType.Predefined))
                        {
                            // if the existing type was modified by the update, the dependent types need to be updated
                            // In order to have the updated type for the reuse od the datatype updated this type
                            SourceDataTypeElement sourceExistingDataType;
                            if (_DataTypesToProcess.TryGetValue(WithAttachedDataType.ID, out sourceExistingDataType))
                            {
                                if (!_ExistingDataTypes.TryGetValue(sourceExistingDataType.ResolvingKey, out gExistingDataType))
                                {
                                    // the data type is not loaded
                                    if (!sourceExistingDataType.Done)
                                    {
                                        LoadASourceDataType(sourceExistingDataType);
                                    }
                                }
                                else
                                {
                                    // the data type already exists and should be updated
                                    if (!gExistingDataType.HasBeenUpdated)
                                    {
                                        UpdateADataType(sourceExistingDataType, gExistingDataType);
                                        gExistingDataType.HasBeenUpdated = true;
                                        sourceExistingDataType.Done = true;
                                    }
                                }
                            }
                        }
                    } 
                    return true;
                }
           }

            // search if the datatype is in the one defined in the file

            SourceDataTypeElement _FutureDataType;
            // Collected elements are looked up by exact and by IEC-compatible name and loaded now
            // if not yet Done. A load that left no type, such as a user section that failed to
            // parse, is reported as not found and returns false.
            if ((_DataTypesToProcess.TryGetValue(TheDataTypeName, out _FutureDataType))||
                (_DataTypesToProcess.TryGetValue(Utilities.MakeItemNameIECCompatibleName(TheDataTypeName), out _FutureDataType)))
            {
                if (!_FutureDataType.Done)
                {
                    LoadASourceDataType(_FutureDataType);
                }

                if (_FutureDataType.CorrespondingLoadedType != null)
                {
                    WithBaseOfType = DataTypeBase.ConvertAsDataTypeKind(_FutureDataType.CorrespondingLoadedType.Kind);
                    WithAttachedDataType = _FutureDataType.CorrespondingLoadedType;
                }
                else
                {
                    string _ErrorString = "DataType (" + TheDataTypeName + ") NotFound in " + _ConnectionInfo.IdentifierName;
                    LogHelper.Error(_ErrorString);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SourceError, _ErrorString);
                    RaiseError(ErrorCodes.DataLoadingError, _ErrorString);                    
                    return false;
                }
                return true;
            }

            // search is it something like user[xx,yy]

            string dataTypeName = string.Empty;
            string sizingBracket;
            // The bracket form needs a '[' after at least one character and a later ']', as in
            // "DINT[10]". "[3]" and names without brackets go to the not-found branch.
            int index = TheDataTypeName.IndexOf('[');
            if ((index > 0) && (TheDataTypeName.IndexOf(']') > index))
            {
                // this is an array name
                sizingBracket = TheDataTypeName.Substring(index).Trim(new char[] { '[', ']' });
                // Everything from the first '[', with the outer brackets trimmed, is the size
                // list. For example, "DINT[2,3]" gives "2,3" and the base name "DINT".
                dataTypeName = TheDataTypeName.Substring(0, index);
                WithBaseOfType = UserTypeToSymbolTypeKind(dataTypeName);
                // A base element kind builds the array directly, in the caller's group.
                if (WithBaseOfType != DataTypeKind.Low)
                {
                    // It is a base type array so we will build an array on the fly to use
                    GenerateOnTheFlyArray(TheDataTypeName, sizingBracket, WithBaseOfType, null, TheDataTypeGroup, out _FutureDataType);
                }
                else
                {
                    // Otherwise the element type must be a collected element, found either by its
                    // base name or by the IEC-compatible form of the whole bracketed name.
                    if (_DataTypesToProcess.TryGetValue(dataTypeName, out _FutureDataType) ||
                    (_DataTypesToProcess.TryGetValue(Utilities.MakeItemNameIECCompatibleName(TheDataTypeName), out _FutureDataType)))
                    {
                        // It is a Built or user array so we will build an array on the fly to use

                        if (!_FutureDataType.Done)
                        {
                            // An element type not yet processed is taken from the link by ID when
                            // present, so a type created by a previous read is not rebuilt.
                            // Otherwise it is loaded from source.
                            DataTypeBase dataType = _AssociatedLink.GetDataTypeByID(_FutureDataType.ResolvingKey);
                            if (dataType != null)
                            {
                                _FutureDataType.CorrespondingLoadedType = dataType;
                                _FutureDataType.Done = true;
                            }
                            else
                            {
                                LoadASourceDataType(_FutureDataType);
                            }
                        }
                       
                        GenerateOnTheFlyArray(TheDataTypeName, sizingBracket, WithBaseOfType, _FutureDataType.CorrespondingLoadedType, TheDataTypeGroup, out _FutureDataType);
                    }
                    else
                    {
                        // It is neither a base type array nor a Built or user array ==> error

                        WithBaseOfType = DataTypeKind.Undefined;
                    }
                }

                // Both array paths end here. An element type found nowhere leaves the kind
                // Undefined with no attached type, and the method still returns true at the end.
                if ((_FutureDataType != null) && (_FutureDataType.CorrespondingLoadedType != null))
                {
                    WithBaseOfType = DataTypeBase.ConvertAsDataTypeKind(_FutureDataType.CorrespondingLoadedType.Kind);
                    WithAttachedDataType = _FutureDataType.CorrespondingLoadedType;
                    return true;
                }
            }
            else
            {
                // Names matching none of the searches are always logged. The link error and the
                // raised error are skipped for names in _EncodedDataNames, which is null until
                // CollectModulesFromL5K runs.
                string errorString = "DataType (" + TheDataTypeName + ") NotFound in " + _ConnectionInfo.IdentifierName;
                LogHelper.Error(errorString);
                if ((_EncodedDataNames == null) || !_EncodedDataNames.Contains(TheDataTypeName))
                {
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SourceError, errorString);
                    RaiseError(ErrorCodes.DataLoadingError, errorString);                    
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// During an update, refreshes the element type of a reused generated array whose element
        /// is a complex type. The element's existing entry is found by the attached type's Name.
        /// Its source element is updated when it is not Done and comes from neither a user type nor
        /// an add-on instruction. The existing entry is marked updated even when no source element
        /// matched, so it is not processed again.
        /// </summary>
        private void CheckUpdateOfGeneratedArray(ExistingDataType WithExistingDataType)
        {
            ArrayDataType existingArray = WithExistingDataType.TheDataType as ArrayDataType;
            ExistingDataType existing;

            if ((existingArray != null) && (existingArray.DataTypeKind > DataTypeKind.HighLimitOfPredefinedTypes))
            {
                if (_ExistingDataTypes.TryGetValue(existingArray.AttachedType.Name, out existing))
                {
                    if (!existing.HasBeenUpdated)
                    {
                        SourceDataTypeElement sourceExistingDataType;
                        if (_DataTypesToProcess.TryGetValue(existingArray.AttachedType.Name, out sourceExistingDataType))
                        {
                            bool isLocalDataType = (sourceExistingDataType.DataTypeOrigin != OriginOfDataType.UserDefined) && (sourceExistingDataType.DataTypeOrigin != OriginOfDataType.AddOnInstructionDefined);

                            // the data type is not loaded
                            if ((!sourceExistingDataType.Done) && isLocalDataType)
                            {
                                // the data type already exists and should be updated
                                UpdateADataType(sourceExistingDataType, existing);
                            }
                        }
                        existing.HasBeenUpdated = true;
                    }
                }                
            }
        }

        /// <summary>
        /// Creates an ArrayDataType for a bracketed type name and registers it as an already
        /// processed element. With an attached element type the array wraps that type. Otherwise it
        /// stores the base kind, a fixed length for the string kinds and the element's visible name
        /// without brackets, so "STRING[4]" shows its elements as "STRING".
        /// </summary>
        private void GenerateOnTheFlyArray(string TheDataTypeName, string ArraySizeString, DataTypeKind TheBaseOfType, DataTypeBase TheAttachedDataType, DataTypesGroup TheDataTypeGroup, out SourceDataTypeElement TheNewSourceElement)
        {
            TheNewSourceElement = new SourceDataTypeElement();

            ArrayDataType dataType = new ArrayDataType(_AssociatedLink,
                                                        TheDataTypeGroup,
                                                        TheDataTypeName,
                                                        null);

            TheNewSourceElement.CorrespondingLoadedType = dataType;
            // The element records PreDefinedArray when no group was given and PreDefinedStructure
            // when one was, while the array itself is marked Preloaded.
            TheNewSourceElement.DataTypeOrigin = ((object)TheDataTypeGroup == null) ? OriginOfDataType.PreDefinedArray : OriginOfDataType.PreDefinedStructure;
            dataType.Origin = OriginType.Preloaded;
            if (TheAttachedDataType != null)
            {
                dataType.AttachedType = TheAttachedDataType;
            }
            else
            {
                dataType.DataTypeKind = TheBaseOfType;
                switch (TheBaseOfType)
                {
                    case DataTypeKind.STRING:
                        dataType.StringLength = L5KFile.DefaultStringLength;
                        break;
                    case DataTypeKind.STRING_16:
                        dataType.StringLength = L5KFile.String16Length;
                        break;
                    case DataTypeKind.STRING_32:
                        dataType.StringLength = L5KFile.String32Length;
                        break;
                }

                int sizingIndex = TheDataTypeName.IndexOf("[");
                if (sizingIndex > 0)
                {
                    TheDataTypeName = TheDataTypeName.Substring(0, sizingIndex);
                }
                dataType.ElementUserVisibleTypeName = TheDataTypeName;
            }

            // Done and IsNew keep the load loops from loading the array again. It is keyed by the
            // array's ID.
            TheNewSourceElement.Done = true;
            TheNewSourceElement.IsNew = true;
            TheNewSourceElement.ResolvingKey = dataType.ID;
            _DataTypesToProcess.Add(TheNewSourceElement.ResolvingKey, TheNewSourceElement);

            // Add the new dimension to the array
           string[] arraySizes = ArraySizeString.Split(new char[] { ',' });
            // Each comma-separated size adds one dimension in order; "2,3" gives sizes 2 then 3.
            // int.TryParse accepts surrounding spaces, so "2, 3" gives the same result. A part
            // that is not an integer still adds a dimension at its initial size.
            foreach (string arraySize in arraySizes)
            {
                ArrayDimension dim = new ArrayDimension(dataType);
                int dimensionSize;
                if (int.TryParse(arraySize, out dimensionSize))
                {
                    dim.Size = dimensionSize;
                }
            }
        }

        /// <summary>
        /// Fills the catalog of known module types first, because CollectModulesFromL5K looks up
        /// every module's catalog number in it. Both results are ignored and the method returns
        /// true.
        /// </summary>
        protected override bool CollectSourceSymbolsToBeLoaded(object SourceContent)
        {
            L5KFile L5kFile = (L5KFile)SourceContent;

            CollectAvailableModules(L5kFile);
            CollectModulesFromL5K(L5kFile);

            return true;
        }

        /// <summary>
        /// Reads the "ModuleInfo" catalog file and maps each Catalog entry name under a
        /// ModuleInfo's CatalogInfo to that ModuleInfo node, so several catalog numbers can share
        /// one description. A missing key returns false silently; a missing file interrupts the
        /// read.
        /// </summary>
        private bool CollectAvailableModules(L5KFile TheL5kFile)
        {
            string catalogInfos;

            if (!_IncludesDefinitionFiles.TryGetValue("ModuleInfo", out catalogInfos))
            {
                return false;
            }

            catalogInfos = Path.Combine(SymbolsSharingManager.ModuleFolder, catalogInfos);
            if (!File.Exists(catalogInfos))
            {
                ManageReadInteruptedOnReadError("Missing Module file " + catalogInfos, ErrorCodes.MissingASourceFile, DataExchangeErrorCode.SourceError);
                return false;
            }

            XmlDocument catalogInfoSettings = new XmlDocument();
            catalogInfoSettings.Load(catalogInfos);

            XmlNodeList catalogInfoList = catalogInfoSettings.DocumentElement.SelectNodes("/RSLogixModuleInfo/ModuleInfo");
            foreach (XmlNode catalogInfoNode in catalogInfoList)
            {
                XmlNodeList catalogNodes = catalogInfoNode.SelectSingleNode("CatalogInfo").ChildNodes;
                foreach (XmlNode catalogNode in catalogNodes)
                {
                    TheL5kFile.AvailableModuleList.Add(catalogNode.Attributes["Name"].Value, catalogInfoNode);
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the module I/O symbol list from the file's MODULE sections and the catalog, after
        /// resetting the module dictionaries so earlier results are discarded. For each module with
        /// a catalog number it picks the catalog revision and checks that the revision's data types
        /// were collected. It then adds symbols from the parent's rack prefixes when the parent is
        /// a registered rack. It also either registers the module as a rack itself, when it has a
        /// prefix and a chassis size, or adds symbols from its connection sizes.
        /// </summary>
        private bool CollectModulesFromL5K(L5KFile TheL5kFile)
        {
            _ModuleList = new Dictionary<string, L5KModule>();
            _ModuleSymbolsList = new Dictionary<string, FutureSymbol>();
            _ModuleSymbolsGroupList = new Dictionary<string, SymbolsGroup>();
            _EncodedDataNames = new List<string>();

            // Encoded-data sections are parsed first so that their names are known before
            // ResolveDataType meets them as module or tag types.
            foreach (Section EncodedData in TheL5kFile.SelectEncodedDatas())
            {
                if (TheL5kFile.ParseSection(EncodedData))
                {
                    _EncodedDataNames.Add(EncodedData.Attributes["Name"]);
                }
            }            

            // Slot numbers for modules without a Slot attribute come from a counter per parent,
            // which resets whenever the parent name changes. Two slotless modules in a row under
            // the same parent get "0" and "1", so modules of one parent must follow one another
            // for the count to continue.
            int removeChaseIndex = 0;
            string removeChaseParent = null;

            foreach (Section module in TheL5kFile.SelectModules())
            {
                TheL5kFile.ParseSection(module);
                string moduleName = module.ResolvingName;
                
                string catalogNumber = string.Empty;                
                // Modules with no catalog number are skipped and produce no symbols.
                module.Attributes.TryGetValue("CatalogNumber", out catalogNumber);
                if (string.IsNullOrEmpty(catalogNumber))
                {
                    continue;
                }

                string vendor = string.Empty;
                module.Attributes.TryGetValue("Vendor", out vendor);
                string productType = string.Empty;
                module.Attributes.TryGetValue("ProductType", out productType);
                string productCode = string.Empty;
                module.Attributes.TryGetValue("ProductCode", out productCode);
                string majorRev = string.Empty;
                module.Attributes.TryGetValue("Major", out majorRev);

                string parentName = string.Empty;
                module.Attributes.TryGetValue("Parent", out parentName);
                string slotNumber = string.Empty;
                module.Attributes.TryGetValue("Slot", out slotNumber);
                string parentModPortId = string.Empty;
                module.Attributes.TryGetValue("ParentModPortId", out parentModPortId);
                string chassisSize = string.Empty;
                module.Attributes.TryGetValue("ChassisSize", out chassisSize);

                string commMethod = string.Empty;
                module.Attributes.TryGetValue("CommMethod", out commMethod);
                string conType = string.Empty;

                if (module.HasChildSections)
                {
                    // The connection type is the resolving name of the first CONNECTION child. It
                    // feeds GetModuleSymbolInfo when no communication method matches.
                    List<Section> connection = module.Children.Values.Where(c => c.Type == SectionType.CONNECTION).ToList();
                    if ((connection != null) && (connection.Count > 0))
                    {
                        conType = connection[0].ResolvingName;
                    }
                }

                if ((parentName != null) && (removeChaseParent != parentName))
                {
                    removeChaseIndex = 0;
                    removeChaseParent = parentName;
                }

                string primInputLength = string.Empty;
                string primOutputLength = string.Empty;
                string secInputLength = string.Empty;
                module.Attributes.TryGetValue("PrimCxnInputSize", out primInputLength);
                module.Attributes.TryGetValue("PrimCxnOutputSize", out primOutputLength);
                module.Attributes.TryGetValue("SecCxnInputSize", out secInputLength);

                // A module that is its own parent is the root. Setting the property registers it
                // in _ModuleList and names the top module group.
                if (moduleName == parentName)
                {
                    _ModuleSymbolsRootGroupName = moduleName;
                }
                
                XmlNode catalogInfoNode;
                // Modules whose catalog number is not in the catalog produce no symbols.
                if (TheL5kFile.AvailableModuleList.TryGetValue(catalogNumber, out catalogInfoNode))
                {
                    // The revision that matches the module's Major attribute is used, with the
                    // catalog's version 0 entry as the fallback.
                    XmlNode revisionNode = catalogInfoNode.SelectSingleNode(string.Format("Revision[@Version='{0}']", majorRev));
                    if (revisionNode == null)
                    {
                        revisionNode = catalogInfoNode.SelectSingleNode("Revision[@Version='0']");
                    }

                    // Every data type the revision lists must already be in _DataTypesToProcess. A
                    // missing one is logged, recorded on the link and reported as an interrupted
                    // read.
                    foreach (XmlNode dataTypeNode in revisionNode.SelectSingleNode("DataTypeInfo").ChildNodes)
                    {
                        string dataTypeName = dataTypeNode.Attributes["Name"].Value;
                        if (_DataTypesToProcess.ContainsKey(dataTypeName) == false)
                        {
                            string messageText = "Error loading module " + module.GetSectionInfo();
                            LogHelper.Error(messageText);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ModuleError, messageText);
                            ManageReadInteruptedOnReadError(messageText, ErrorCodes.MissingExpectedDataType, DataExchangeErrorCode.ModuleError);
                        }
                    }

                    XmlNode catalogNode = catalogInfoNode.SelectSingleNode(string.Format("CatalogInfo/Catalog[@Name='{0}']", catalogNumber));

                    // get the parent I/C configuration
                    if (TheL5kFile.ModuleRackInfoList.ContainsKey(parentName) && !string.IsNullOrEmpty(commMethod))
                    {
                        // This route applies when an earlier module registered the parent as a
                        // rack. The suffix "C" uses the rack's ConfigPrefix and every other suffix
                        // its IOPrefix, which is empty when absent; the prefix fills {0} of
                        // TypeFormat. A symbol named parent:slot:suffix, for example "Rack1:3:I",
                        // is added only when that type is a base type or a collected one. A rack
                        // is registered only after its own symbols are built, so it must appear
                        // before its modules.
                        XmlNode rackInfoNode = TheL5kFile.ModuleRackInfoList[parentName];

                        XmlNode symbolInfo = GetModuleSymbolInfo(commMethod, conType, revisionNode);
                        if (symbolInfo != null)
                        {
                            foreach (XmlNode iNode in symbolInfo.ChildNodes)
                            {
                                string typeName;

                                string iNodeName = iNode.Attributes["NameSuffix"].Value;
                                string iNodeTypeFormat = iNode.Attributes["TypeFormat"].Value;

                                string configurationPrefix = rackInfoNode.Attributes["ConfigPrefix"].Value;
                                string outputPrefix = (rackInfoNode.Attributes["IOPrefix"] != null) ? rackInfoNode.Attributes["IOPrefix"].Value : string.Empty;

                                if (iNodeName == "C")
                                {
                                    typeName = string.Format(iNodeTypeFormat, configurationPrefix);
                                }
                                else
                                {
                                    typeName = string.Format(iNodeTypeFormat, outputPrefix);
                                }

                                // UserTypeToSymbolTypeKind is reused here only to test whether the
                                // formatted name is a base type.
                                if ((UserTypeToSymbolTypeKind(typeName) != DataTypeKind.Low) ||
                                    (_DataTypesToProcess.ContainsKey(typeName)))
                                {
                                    // Create Symbol for configuration
                                    if (string.IsNullOrEmpty(slotNumber))
                                    {
                                        slotNumber = removeChaseIndex.ToString();
                                        removeChaseIndex++;
                                    }

                                    string symbolName = string.Join(":", parentName, slotNumber, iNodeName);
                                    AddToModuleSymbolsList(symbolName, typeName, moduleName, parentName);
                                }
                            }
                        }
                    }

                    // A module whose catalog entry carries ConfigPrefix or IOPrefix and that has a
                    // ChassisSize is treated as a rack. Its symbols are named module:suffix.
                    XmlNode cNode = null;

                    XmlAttribute configurationPrefixAttr = catalogNode.Attributes["ConfigPrefix"];
                    XmlAttribute outputPrefixAttr = catalogNode.Attributes["IOPrefix"];

                    if (((configurationPrefixAttr != null) || (outputPrefixAttr != null)) && !string.IsNullOrEmpty(chassisSize))
                    {
                        cNode = GetModuleSymbolInfo(commMethod, conType, revisionNode);
                        if (cNode != null)
                        {
                            foreach (XmlNode iNode in cNode.ChildNodes)
                            {
                                string iNodeTypeFormat = iNode.Attributes["TypeFormat"].Value;
                                string iNodeName = iNode.Attributes["NameSuffix"].Value;
                                // Formats with the I/O prefix as {0} and the chassis size as {1}.
                                // When only ConfigPrefix exists, the I/O prefix is empty.
                                string ioPrefix = (outputPrefixAttr != null) ? outputPrefixAttr.Value : string.Empty;
                                string iNodeTypeName = string.Format(iNodeTypeFormat, ioPrefix, chassisSize);

                                // A type not yet collected is built from the revision's
                                // VDataTypeInfo template named by the raw TypeFormat. The result
                                // is a new DataType element with the formatted name and the
                                // template's Signature, whose member types are formatted too.
                                // Member types containing {1} take the I/O prefix and the chassis
                                // size, and those with only {0} take the chassis size; "SINT[{0}]"
                                // with chassis size 7 gives "SINT[7]". The type is added as
                                // ModuleDefined, so it loads only when referenced.
                                if (!_DataTypesToProcess.ContainsKey(iNodeTypeName))
                                {
                                    XmlNode vNode = revisionNode.SelectSingleNode("VDataTypeInfo");
                                    if (vNode != null)
                                    {
                                        XmlNode dataTypeNode = vNode.SelectSingleNode(string.Format("DataType[@Name='{0}']", iNodeTypeFormat));
                                        if (dataTypeNode != null)
                                        {
                                            XmlDocument iDoc = new XmlDocument();
                                            XmlElement dataType = iDoc.CreateElement("DataType");
                                            dataType.SetAttribute("Name", iNodeTypeName);
                                            string signature = dataTypeNode.Attributes["Signature"].Value;
                                            dataType.SetAttribute("Signature", signature);
                                            XmlElement dataTypeMembers = iDoc.CreateElement("Members");
                                            dataType.AppendChild(dataTypeMembers);

                                            foreach (XmlNode memberNode in dataTypeNode.SelectSingleNode("Members").ChildNodes)
                                            {
                                                string memberName = memberNode.Attributes["Name"].Value;
                                                string memberTypeName = memberNode.Attributes["Type"].Value;
                                                if (memberTypeName.Contains("{1}"))
                                                {
                                                    memberTypeName = string.Format(memberTypeName, ioPrefix, chassisSize);
                                                }
                                                else if (memberTypeName.Contains("{0}"))
                                                {
                                                    memberTypeName = string.Format(memberTypeName, chassisSize);
                                                }

                                                XmlElement member = iDoc.CreateElement("Member");
                                                member.SetAttribute("Name", memberName);
                                                member.SetAttribute("Type", memberTypeName);
                                                dataTypeMembers.AppendChild(member);
                                            }

                                            SourceDataTypeElement userType = new SourceDataTypeElement();
                                            userType.ResolvingKey = iNodeTypeName;
                                            userType.DataTypeOrigin = OriginOfDataType.ModuleDefined;
                                            userType.SourceLocation = dataType;
                                            _DataTypesToProcess.Add(userType.ResolvingKey, userType);
                                        }
                                    }
                                }

                                string symbolName = string.Join(":", moduleName, iNodeName);
                                AddToModuleSymbolsList(symbolName, iNodeTypeName, moduleName, parentName);
                            }
                            // Registering this module's catalog node as rack info lets later
                            // modules whose Parent is this module take the rack route above. It
                            // happens only when symbol info was found.
                            TheL5kFile.ModuleRackInfoList.Add(moduleName, catalogNode);
                        }
                    }
                    else
                    {
                        // Create Input and Output module
                        cNode = GetModuleSymbolInfo(commMethod, conType, revisionNode);
                        // Other modules take their symbols from the connection symbol info.
                        // NameCount 2 gives module:suffix. NameCount 3 formats NameFormat with the
                        // parent and, when it contains {1}, the slot, taken from the counter when
                        // missing. Any other count needs a slot and gives parent:slot:suffix;
                        // without one, the node is reported and skipped.
                        if (cNode != null)
                        {
                            foreach (XmlNode iNode in cNode.ChildNodes)
                            {
                                string iNodeLevel = iNode.Attributes["NameFormat"].Value;
                                // NameCount must be an integer, since int.Parse throws
                                // FormatException otherwise.
                                int iNodeCount = int.Parse(iNode.Attributes["NameCount"].Value);
                                string iNodeName = iNode.Attributes["NameSuffix"].Value;

                                string symbolName;
                                if (iNodeCount == 2)
                                {
                                    symbolName = moduleName + ":" + iNodeName;
                                }
                                else if (iNodeCount == 3)
                                {
                                    if (iNodeLevel.Contains("{1}"))
                                    {
                                        if (string.IsNullOrEmpty(slotNumber))
                                        {
                                            slotNumber = removeChaseIndex.ToString();
                                            removeChaseIndex++;
                                        }

                                        symbolName = string.Format(iNodeLevel, parentName, slotNumber);
                                    }
                                    else
                                    {
                                        symbolName = string.Format(iNodeLevel, parentName);
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(slotNumber))
                                    {
                                        symbolName = string.Join(":", parentName, slotNumber, iNodeName);
                                    }
                                    else
                                    {
                                        string messageText = "Error loading module: can not find solt name " + module.GetSectionInfo();
                                        LogHelper.Error(messageText);
                                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ModuleError, messageText);
                                        ManageReadInteruptedOnReadError(messageText, ErrorCodes.MissingExpectedDataType, DataExchangeErrorCode.ModuleError);
                                        continue;
                                    }
                                }

                                string iNodeTypeName = string.Empty;
                                string iNodeTypeFormat = iNode.Attributes["TypeFormat"].Value;
                                if (!iNodeTypeFormat.Contains("{0}") && !iNodeTypeFormat.Contains("{1}"))
                                {
                                    iNodeTypeName = iNodeTypeFormat;
                                }
                                else if (iNodeTypeFormat.Contains("{0}") && (!iNodeTypeFormat.Contains("{1}")))
                                {
                                    // Just get the type name
                                    string iDataSize = string.Empty;
                                    switch (iNodeName)
                                    {
                                        case "I":
                                            iDataSize = primInputLength;
                                            break;
                                        case "O":
                                            iDataSize = primOutputLength;
                                            break;
                                        case "S":
                                            iDataSize = secInputLength;
                                            break;
                                    }
                                    int iTypeSize = 0;
                                    if (int.TryParse(iDataSize, out iTypeSize))
                                    {
                                        // The size text itself fills {0}, so a PrimCxnInputSize of
                                        // "20" puts "20" into the type name.
                                        iNodeTypeName = string.Format(iNode.Attributes["TypeFormat"].Value, iDataSize);

                                        // Create new type if user data
                                        if (!_DataTypesToProcess.ContainsKey(iNodeTypeName))
                                        {
                                            XmlNode vNode = revisionNode.SelectSingleNode("VDataTypeInfo");
                                            if (vNode != null)
                                            {
                                                XmlNode dataTypeNode = vNode.SelectSingleNode(string.Format("DataType[@Name='{0}']", iNodeTypeFormat));
                                                if (dataTypeNode != null)
                                                {
                                                    XmlDocument iDoc = new XmlDocument();
                                                    XmlElement dataType = iDoc.CreateElement("DataType");
                                                    dataType.SetAttribute("Name", iNodeTypeName);

                                                    XmlElement dataTypeMembers = iDoc.CreateElement("Members");

                                                    foreach (XmlNode memberNode in dataTypeNode.SelectSingleNode("Members").ChildNodes)
                                                    {
                                                        string memberName = memberNode.Attributes["Name"].Value;
                                                        string memberTypeName = memberNode.Attributes["Type"].Value;
                                                        // Each template member sized by {0} gets the bytes
                                                        // left over after the template's fixed Size, divided
                                                        // by the element width: 4 for DINT and REAL, 2 for
                                                        // INT, 1 otherwise. With an input size of 20, Size 4
                                                        // and member "DINT[{0}]", (20 - 4) / 4 = 4 gives
                                                        // "DINT[4]". Integer division drops any remainder,
                                                        // and only a {0} after the first character is
                                                        // formatted.
                                                        int memberSize = int.Parse(dataTypeNode.Attributes["Size"].Value);
                                                        if (memberTypeName.IndexOf("{0}") > 0)
                                                        {
                                                            int dimension = iTypeSize - memberSize;
                                                            int dimIndex = memberTypeName.IndexOf('[');
                                                            if (dimIndex > 0)
                                                            {
                                                                switch (memberTypeName.Substring(0, dimIndex))
                                                                {
                                                                    case "DINT":
                                                                    case "REAL":
                                                                        dimension = dimension / 4;
                                                                        break;
                                                                    case "INT":
                                                                        dimension = dimension / 2;
                                                                        break;
                                                                }
                                                            }
                                                            memberTypeName = string.Format(memberTypeName, dimension);
                                                        }

                                                        XmlElement member = iDoc.CreateElement("Member");
                                                        member.SetAttribute("Name", memberName);
                                                        member.SetAttribute("Type", memberTypeName);
                                                        dataTypeMembers.AppendChild(member);
                                                    }

                                                    dataType.AppendChild(dataTypeMembers);

                                                    SourceDataTypeElement userType = new SourceDataTypeElement();
                                                    userType.ResolvingKey = iNodeTypeName;
                                                    // These generated types get PreDefinedStructure
                                                    // origin and no Signature, while the rack types
                                                    // above are ModuleDefined and carry one.
                                                    userType.DataTypeOrigin = OriginOfDataType.PreDefinedStructure;
                                                    userType.SourceLocation = dataType;
                                                    _DataTypesToProcess.Add(userType.ResolvingKey, userType);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }

                                // Reached only once both a symbol name and a type name are
                                // settled. AddToModuleSymbolsList keeps the first symbol with a
                                // given name.
                                AddToModuleSymbolsList(symbolName, iNodeTypeName, moduleName, parentName);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the symbol list of a revision, trying in order: a Symbols entry matching the
        /// communication method; one matching the connection type; for a connection type starting
        /// with "LO", the same with every "LO" replaced by "ListenOnly" ("LOData" becomes
        /// "ListenOnlyData"); then the Connection="ALWAYS" entry; and last the CommMethod="ALWAYS"
        /// entry. Null means the revision has none of these.
        /// </summary>
        private XmlNode GetModuleSymbolInfo(string TheComMethod, string TheConType, XmlNode TheRevisionNode)
        {
            XmlNode result = null;

            if (!string.IsNullOrEmpty(TheComMethod))
            {
                result = TheRevisionNode.SelectSingleNode(string.Format("SymbolInfo/Symbols[@CommMethod='{0}']", TheComMethod));
            }
            if (result == null)
            {
                if (!string.IsNullOrEmpty(TheConType))
                {
                    result = TheRevisionNode.SelectSingleNode(string.Format("SymbolInfo/Symbols[@Connection='{0}']", TheConType));
                    if (result == null)
                    {
                        if (TheConType.StartsWith("LO"))
                        {
                            string conType = TheConType.Replace("LO", "ListenOnly");
                            result = TheRevisionNode.SelectSingleNode(string.Format("SymbolInfo/Symbols[@Connection='{0}']", conType));
                        }
                    }
                }
            }
            if (result == null)
            {
                result = TheRevisionNode.SelectSingleNode("SymbolInfo/Symbols[@Connection='ALWAYS']");
            }
            if (result == null)
            {
                result = TheRevisionNode.SelectSingleNode("SymbolInfo/Symbols[@CommMethod='ALWAYS']");
            }
            return result;
        }

        /// <summary>
        /// Loads symbols in three passes: module I/O symbols into their module groups, program tags
        /// into one new group per program, and controller tags with no group. Alias members are set
        /// aside, keyed by name with the first one kept, and resolved after all plain symbols
        /// exist, because LoadAliasSymbol finds targets by name on the link. The module
        /// dictionaries are cleared and set to null at the end, so CollectSourceSymbolsToBeLoaded
        /// must run again before they are used.
        /// </summary>
        protected override bool LoadSourceSymbols(object SourceContent)
        {
            L5KFile L5kFile = (L5KFile)SourceContent;

            foreach (FutureSymbol idList in _ModuleSymbolsList.Values)
            {
                // The group depends on the module's parent and on whether the module has
                // sub-modules; with groups turned off it is null.
                SymbolsGroup symbolsGroup = GetSymbolsGroup(_AssociatedLink, _CreatesGroups, idList.Module);
                LoadASymbol(idList, symbolsGroup);
            }

            Dictionary<string, FutureSymbol> aliasSymbolList = new Dictionary<string, FutureSymbol>();

            foreach (Section programSection in L5kFile.SelectProgramTag())
            {
                // Only the first TAG child of a program is read. A program whose tag section does
                // not parse or has no members adds nothing.
                Section controllerTag = programSection.Children.Values.FirstOrDefault(c => c.Type == SectionType.TAG);
                if ((controllerTag != null) && (L5kFile.ParseSection(controllerTag)) && controllerTag.HasMembers)
                {
                    // Each program gets a new group named after it here, whereas
                    // CollectFutureSymbols reuses a link group with the same name.
                    SymbolsGroup symbolsGroup = new SymbolsGroup(_AssociatedLink, null);
                    symbolsGroup.Name = programSection.ResolvingName;

                    controllerTag.SetDescriptionTo(symbolsGroup.Comment);

                    foreach (SectionMember member in controllerTag.Members)
                    {
                        if (member.IsAlias)
                        {
                            if (!aliasSymbolList.ContainsKey(member.Name))
                            {
                                // LoadAliasSymbol reads the alias target from the future symbol's
                                // DataTypeName.
                                aliasSymbolList.Add(member.Name, member.GetNewFutureSymbol(_ModuleSymbolsRootGroupName, true));
                            }
                        }
                        else
                        {
                             LoadASymbol(member, symbolsGroup);
                        }
                    }
                }
            }

            Section sourceTagRoot = L5kFile.SelectTag();
            if ((sourceTagRoot != null) && (L5kFile.ParseSection(sourceTagRoot)) && sourceTagRoot.HasMembers)
            {
                foreach (SectionMember member in sourceTagRoot.Members)
                {
                    if (member.IsAlias)
                    {
                        if (!aliasSymbolList.ContainsKey(member.Name))
                        {
                            aliasSymbolList.Add(member.Name, member.GetNewFutureSymbol(_ModuleSymbolsRootGroupName, true));
                        }
                    }
                    else
                    {
                        LoadASymbol(member, null);
                    }
                }
            }

            // Aliases already marked Done by an earlier resolution are skipped.
            if ( aliasSymbolList.Count > 0)
            {
                foreach (FutureSymbol fs in aliasSymbolList.Values)
                {
                    if (!fs.Done)
                    {
                        LoadAliasSymbol(aliasSymbolList, fs, null);
                    }
                }
            }

            aliasSymbolList.Clear();
            aliasSymbolList = null;


            _ModuleSymbolsGroupList.Clear();
            _ModuleSymbolsGroupList = null;
            _ModuleSymbolsList.Clear();
            _ModuleSymbolsList = null;
            _ModuleList.Clear();
            _ModuleList = null;

            return true;
        }

        /// <summary>
        /// Reads name, type, access and description from a tag member and loads it. For string
        /// types the length comes from the value text, which starts with "[" and has the length
        /// before the first comma, so "[12,'abc']" gives 12. A length of 0, or text that does not
        /// parse, falls back to the kind's default. Any exception, such as from value text without
        /// a comma, is logged and recorded as a symbol error.
        /// </summary>
        private void LoadASymbol(SectionMember TheSectionMember, SymbolsGroup TheSymbolsGroup)
        {
            try
            {
                string name = TheSectionMember.Name;
                string typeName = TheSectionMember.TypeName;

                // Ignore value and alias for now
                string aliasFor = TheSectionMember.AliasName;
                AccessMode accessMode = TheSectionMember.AccessMode;

                int stringLength = L5KFile.DefaultStringLength;
                switch (typeName)
                {
                    case "STRING":
                        string value = TheSectionMember.Value;
                        int commaIndex = value.IndexOf(",");
                        int.TryParse(value.Substring(1, commaIndex - 1), out stringLength);
                        if (stringLength == 0)
                        {
                            stringLength = L5KFile.DefaultStringLength;
                        }
                        break;
                    case "STRING_16":
                        // The member's TypeName becomes STRING, but the local typeName keeps
                        // STRING_16, so the overload below still sees the variant and sets its
                        // fixed length.
                        TheSectionMember.TypeName = "STRING";
                        string value16 = TheSectionMember.Value;
                        int commaIndex16 = value16.IndexOf(",");
                        int.TryParse(value16.Substring(1, commaIndex16 - 1), out stringLength);
                        if (stringLength == 0)
                        {
                            stringLength = L5KFile.String16Length;
                        }
                        break;
                    case "STRING_32":
                        TheSectionMember.TypeName = "STRING";
                        string value32 = TheSectionMember.Value;
                        int commaIndex32 = value32.IndexOf(",");
                        int.TryParse(value32.Substring(1, commaIndex32 - 1), out stringLength);
                        if (stringLength == 0)
                        {
                            stringLength = L5KFile.String32Length;
                        }
                        break;
                }
                // Create the new Symbol
                LoadASymbol(name, typeName, TheSymbolsGroup, TheSectionMember.Description, stringLength, accessMode);
            }
            catch (Exception)
            {
                string messageText = "Error reading Symbol " + TheSectionMember.Name;
                LogHelper.Error(messageText);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SymbolError, messageText);
            }
        }

        /// <summary>
        /// Only the future symbol's name and type are passed on, so the access mode and description
        /// it carries are not applied. Every caller in this file omits the description argument.
        /// </summary>
        private void LoadASymbol(FutureSymbol TheFutureSymbol, SymbolsGroup TheSymbolsGroup, Dictionary<string, string> TheDescription = null)
        {
            LoadASymbol(TheFutureSymbol.SymbolName, TheFutureSymbol.DataTypeName, TheSymbolsGroup, TheDescription);
        }

        /// <summary>
        /// Creates a symbol for a name and type. The symbol name is the IEC-compatible form, while
        /// the address keeps the name as written in the file. A resolved complex type gives a
        /// symbol on that type. A base kind gives a symbol of that kind with the written type as
        /// visible name; STRING_16 and STRING_32 fold into STRING with their fixed lengths, while
        /// plain STRING takes TheStringLength. A type that does not resolve still yields a symbol
        /// of kind Undefined, with no access, comment or address set.
        /// </summary>
        private void LoadASymbol(string TheName, string TheType, SymbolsGroup TheSymbolsGroup, Dictionary<string, string> TheDescription = null, int TheStringLength = L5KFile.DefaultStringLength, AccessMode TheAccessMode = AccessMode.Default)
        {
            string symbolName = Utilities.MakeItemNameIECCompatibleName(TheName);
            Symbol symbol;
            DataTypeBase AttachedDataType;
            DataTypeKind BaseOfType;

            if (ResolveDataType(TheType, null, out BaseOfType, out AttachedDataType))
            {
                if (AttachedDataType != null)
                {
                    symbol = new Symbol(_AssociatedLink, TheSymbolsGroup, AttachedDataType, symbolName);
                }
                else
                {
                    DataTypeKind sType = DataTypeKind.Low;
                    if ((BaseOfType == DataTypeKind.STRING_16) || (BaseOfType == DataTypeKind.STRING_32))
                    {
                        TheType = "STRING";
                        sType = BaseOfType;
                        BaseOfType = DataTypeKind.STRING;
                    }                
                    
                    symbol = new Symbol(_AssociatedLink, TheSymbolsGroup, BaseOfType, symbolName);

                    if (BaseOfType == DataTypeKind.STRING)
                    {
                        switch (sType)
                        {
                            case DataTypeKind.STRING_16:
                                symbol.StringLength = L5KFile.String16Length;
                                break;
                            case DataTypeKind.STRING_32:
                                symbol.StringLength = L5KFile.String32Length;
                                break;
                            default:
                                symbol.StringLength = TheStringLength;
                                break;
                        }

                    }
                    symbol.UserVisibleTypeName = TheType;
                }

                if (TheDescription != null)
                {
                    // Description keys are language names and values are the text, in the order
                    // Comment.AddString takes them.
                    foreach (KeyValuePair<string, string> description in TheDescription)
                    {
                        symbol.Comment.AddString(description.Value, description.Key);
                    }
                }

                symbol.Access = TheAccessMode;

                UpdateSymbolAddress(symbol, TheName, false);
            }
            else
            {
                symbol = new Symbol(_AssociatedLink, TheSymbolsGroup, DataTypeKind.Undefined, symbolName);                
            }
        }

        /// <summary>
        /// Creates an alias symbol whose kind and type were already resolved from its target. With
        /// no attached type it takes the base kind, the future symbol's DataTypeName as visible
        /// name, and a string length for string kinds, STRING_16 and STRING_32 included without
        /// folding. Access and description come from the future symbol. The address is prefixed
        /// with the program path when the future symbol belongs to a program section.
        /// </summary>
        private void LoadASymbol(FutureSymbol TheFutureSymbol, SymbolsGroup TheSymbolGroup, DataTypeKind TheBaseOfType, DataTypeBase TheAttachedDataType)
        {
            string symbolName = Utilities.MakeItemNameIECCompatibleName(TheFutureSymbol.SymbolName);

            Symbol symbol;
            if (TheAttachedDataType != null)
            {
                symbol = new Symbol(_AssociatedLink, TheSymbolGroup, TheAttachedDataType, symbolName);
            }
            else
            {
                symbol = new Symbol(_AssociatedLink, TheSymbolGroup, TheBaseOfType, symbolName);
                symbol.UserVisibleTypeName = TheFutureSymbol.DataTypeName;
                switch (TheBaseOfType)
                {
                    case DataTypeKind.STRING:
                        symbol.StringLength = L5KFile.DefaultStringLength;
                        break;
                    case DataTypeKind.STRING_16:
                        symbol.StringLength = L5KFile.String16Length;
                        break;
                    case DataTypeKind.STRING_32:
                        symbol.StringLength = L5KFile.String32Length;
                        break;
                }


            }

            symbol.Access = TheFutureSymbol.AccessMode;

            if (TheFutureSymbol.Description != null)
            {
                foreach (KeyValuePair<string, string> kv in TheFutureSymbol.Description)
                {
                    symbol.Comment.AddString(kv.Value, kv.Key);
                }
            }

            UpdateSymbolAddress(symbol, TheFutureSymbol.SymbolName, TheFutureSymbol.IsSubSectionSymbol);
        }

        /// <summary>
        /// Resolves an alias against symbols already on the link. It first looks for a symbol named
        /// like the target, raw or IEC-compatible, and copies its kind and type. Next it tries a
        /// path into a symbol's members or elements. Then, after cutting the target at its first
        /// '.', it looks for another pending alias, loads that one and retries this one. Anything
        /// else is loaded as an Undefined symbol and logged, and the method returns true in every
        /// case.
        /// </summary>
        private bool LoadAliasSymbol(Dictionary<string, FutureSymbol> AliasSymbolList, FutureSymbol TheAliasSymbol, SymbolsGroup TheSymbolGroup)
        {
            // version V21 can have alias to other alias that may be already be loaded
            // this alias in not in the file, this case raave a additionnal loop to ensure it reolves in a single alias

            // detect direct name loading
            Symbol symbol = (_AssociatedLink.Symbols.GetByName(TheAliasSymbol.DataTypeName) as Symbol);

            if (symbol == null)
            {
                // this is maybe an extended alias (with dimension)
                string validatedName = Utilities.MakeItemNameIECCompatibleName(TheAliasSymbol.DataTypeName);
                symbol = (_AssociatedLink.Symbols.GetByName(validatedName) as Symbol);
            }

            if (symbol != null)
            {
                LoadASymbol(TheAliasSymbol, TheSymbolGroup, symbol.DataTypeKind, symbol.AttachedType);
                TheAliasSymbol.Done = true;
                return true;
            }

            // it could be still an extended alias name

            if (LoadExtentedAliasSymbol(TheAliasSymbol, TheSymbolGroup))
            {
                return true;
            }

            // it may be aliasForName.element
            // in this case the name before the '.' should be scanned
            if (TheAliasSymbol.DataTypeName.Contains("."))
            {
                // The cut is kept on the future symbol, so the lookup and retry below see only the
                // part before the '.'; "Other.Count" becomes "Other".
                TheAliasSymbol.DataTypeName = TheAliasSymbol.DataTypeName.Substring(0, TheAliasSymbol.DataTypeName.IndexOf("."));
            }

            // search if it is not an other alias that need to be loaded 
            FutureSymbol AliasFutureSymbol;
            // Because this method returns true whenever it is reached, this branch runs whenever
            // the target is a pending alias, and the retry can then find that alias's symbol by
            // name.
            if (AliasSymbolList.TryGetValue(TheAliasSymbol.DataTypeName, out AliasFutureSymbol) && LoadAliasSymbol(AliasSymbolList, AliasFutureSymbol, TheSymbolGroup))
            {
                return LoadAliasSymbol(AliasSymbolList, TheAliasSymbol, TheSymbolGroup);
            }

            // if this is any else, we raise a simple symbol without indication of what it's aliased to

            TheAliasSymbol.DataTypeName = string.Empty;
            LoadASymbol(TheAliasSymbol, TheSymbolGroup, DataTypeKind.Undefined, null);

            LogHelper.Error("Alias Symbol (" + TheAliasSymbol.SymbolName + " - " + TheAliasSymbol.DataTypeName + ") Loaded as Not defined " + _ConnectionInfo.IdentifierName);
            return true;
        }

        /// <summary>
        /// Follows an alias path such as "Tag.Data[2].Count" through a symbol's type. The text is
        /// split on '.', '[' and ']' with empty parts dropped, which gives "Tag", "Data", "2" and
        /// "Count"; the first part must name a symbol on the link. A path with fewer than two parts
        /// returns false.
        /// </summary>
        private bool LoadExtentedAliasSymbol(FutureSymbol TheAliasSymbol, SymbolsGroup TheSymbolGroup)
        {
            string[] subElements = TheAliasSymbol.DataTypeName.Split(new char[] { '.', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

            if (subElements.Length < 2)
            {
                return false;
            }

            Symbol symbol = (_AssociatedLink.Symbols.GetByName(Utilities.MakeItemNameIECCompatibleName(subElements[0])) as Symbol);

            if (symbol == null)
            {
                return false;
            }

            DataTypeKind dataTypeKind = symbol.DataTypeKind;
            DataTypeBase attachedType = symbol.AttachedType;

            int index = 1;

            // A structure step moves to the field with the next name, keeping the current type
            // when no field matches. An array step needs as many comma-separated indices as the
            // array has dimensions, then moves to the element type. A step on any other kind stops
            // the walk, leaving index at the unread part.
            for (index = 1; index < subElements.Length; index++)
            {
                if (dataTypeKind == DataTypeKind.Structure)
                {
                    StructureDataType structureType = attachedType as StructureDataType;
                    if (structureType != null)
                    {
                        foreach (Field attributeField in structureType.Fields)
                        {
                            if (subElements[index] == attributeField.Name)
                            {
                                dataTypeKind = attributeField.DataTypeKind;
                                attachedType = attributeField.AttachedType;
                                break;
                            }
                        }
                    }
                }
                else if (dataTypeKind == DataTypeKind.Array)
                {
                    ArrayDataType arrayType = attachedType as ArrayDataType;
                    if (arrayType != null)
                    {
                        //subElement should have array dimension and elements aliase should be scalar
                        string[] dimensions = subElements[index].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (arrayType.Dimensions.Count != dimensions.Length)
                        {
                            return false;
                        }

                        dataTypeKind = arrayType.DataTypeKind;
                        attachedType = arrayType.AttachedType;
                    }
                }
                else
                {
                    break;
                }
            }

            // The type reached must be a base kind, a structure or an array. When the walk stopped
            // with exactly one part left, that part is a bit number: it must be 0-7 for
            // SINT/USINT, 0-15 for INT/UINT, 0-31 for DINT/UDINT or 0-63 for LINT/ULINT, and other
            // kinds reject it. The alias then becomes a BOOL; "Tag.Count.3" with Count a DINT
            // gives a BOOL alias. If every part was used, the alias takes the type reached.
            if (dataTypeKind != DataTypeKind.Low)
            {
                if ((dataTypeKind < DataTypeKind.Undefined) || (dataTypeKind == DataTypeKind.Structure) || (dataTypeKind == DataTypeKind.Array))
                {
                    // If we have an index (ModA.Expected_O.SafetyStatus.Bit),
                    // check if this is a binary
                    if (index + 1 == subElements.Length)
                    {
                        short binaryIndex = -1;
                        // Retrieve index
                        short.TryParse(subElements[index], out binaryIndex);

                        if (binaryIndex < 0)
                            return false;

                        // Check if it's possible to have this index (bool as 8 digits)
                        switch (dataTypeKind)
                        {
                            case DataTypeKind.SINT:
                            case DataTypeKind.USINT:
                                {
                                    if (binaryIndex > 7)
                                        return false;
                                    break;
                                }
                            case DataTypeKind.INT:
                            case DataTypeKind.UINT:
                                {
                                    if (binaryIndex > 15)
                                        return false;
                                    break;
                                }
                            case DataTypeKind.DINT:
                            case DataTypeKind.UDINT:
                                {
                                    if (binaryIndex > 31)
                                        return false;
                                    break;
                                }
                            case DataTypeKind.LINT:
                            case DataTypeKind.ULINT:
                                {
                                    if (binaryIndex > 63)
                                        return false;
                                    break;
                                }
                            default:
                                {
                                    return false;
                                }
                        }

                        // create symbol like a bool type
                        dataTypeKind = DataTypeKind.BOOL;
                    }

                    // Load a simple symbol (local to our alias) with extended offset
                    LoadASymbol(TheAliasSymbol, TheSymbolGroup, dataTypeKind, attachedType);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets a symbol's unlocated address to its name as written in the file. When
        /// PrefixByProgram is set and the symbol has a group, the name is prefixed with "Program:",
        /// the group's full name and a dot, as in "Program:MainProgram.Count". Sub-symbol addresses
        /// of symbols that manage sub-elements are then rebuilt from it.
        /// </summary>
        private void UpdateSymbolAddress(Symbol TheSymbol, string L5KSymbolName, bool PrefixByProgram)
        {
            string address = string.Empty;
            if ((PrefixByProgram) && (TheSymbol.GroupOwner != null))
            {
                address = "Program:" + TheSymbol.GroupOwner.FullName + ".";
            }
            address += L5KSymbolName;
            TheSymbol.Address.UnlocatedAddress.Name = address;

            if (TheSymbol.ManageSubElements)
            {
                UpdateSubSymbolAddress(TheSymbol);
            }
        }

        /// <summary>
        /// Walks the sub-symbols of a symbol recursively and rebuilds their addresses from the
        /// parent's. Field sub-symbols append their field's relative address, so "Tag" and ".Count"
        /// give "Tag.Count". Nothing is set below a parent that has no attached type.
        /// </summary>
        private void UpdateSubSymbolAddress(SymbolBase TheSymbolBase)
        {
            foreach (SymbolBase subSymbol in TheSymbolBase.SubSymbols)
            {
                if (TheSymbolBase.AttachedType != null)
                {
                    if (TheSymbolBase.AttachedType.Kind == ComplexDataTypeKind.Array)
                    {
                        string address = TheSymbolBase.Address.UnlocatedAddress.Name;
                        // Array elements take the whole parent address. For example, parent
                        // "Local:1:I.Data" and element "Data[x]" give "Local:1:I.Data", and parent
                        // "Tag.Member.Data" gives "Tag.Member.Data".
                        subSymbol.Address.UnlocatedAddress.Name = address;
                    }
                    else
                    {
                         subSymbol.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name + (subSymbol as FieldSubSymbol).AttachedToField.Address.UnlocatedAddress.Name;
                    }

                    if (subSymbol.ManageSubElements)
                    {
                        UpdateSubSymbolAddress(subSymbol);
                    }
                }
             }
        }

        /// <summary>
        /// Records a module I/O symbol once per name; a repeated name is ignored along with its
        /// type. The module entry is created on first use with the parent given at that time. The
        /// parent is flagged HasSubModules only if it is already in _ModuleList, so a parent
        /// registered after its child is not flagged by that child.
        /// </summary>
        private void AddToModuleSymbolsList(string symbolName, string symbolType, string moduleName, string moduleParentName)
        {
            if (_ModuleSymbolsList.ContainsKey(symbolName) == false)
            {
                L5KModule module;
                if (!_ModuleList.TryGetValue(moduleName, out module))
                {
                    module = new L5KModule() { ModuleName = moduleName, ModuleParentName = moduleParentName };
                    _ModuleList.Add(moduleName, module);
                }

                if (_ModuleList.ContainsKey(moduleParentName))
                {
                    _ModuleList[moduleParentName].HasSubModules = true;
                }

                FutureSymbol module_symbol = new FutureSymbol() { SymbolName = symbolName, DataTypeName = symbolType, Module = module };

                _ModuleSymbolsList.Add(symbolName, module_symbol);
            }
        }

        /// <summary>
        /// Returns the group for a module's symbols, or null when groups are off. The root module
        /// name maps to the top Modules group, reused from the link by ID or created. A parent with
        /// no group gets one under that top group. A module with sub-modules gets its own group
        /// under its parent's, reused from the link by name or created. With root "Local", a module
        /// "Rack1" under "Local" that has sub-modules lands in a "Rack1" group inside Modules, and
        /// so do its children.
        /// </summary>
        private SymbolsGroup GetSymbolsGroup(IInternalSymbolsLink associatedLink, bool createsGroups, L5KModule module)
        {
            SymbolsGroup result = null;
            if (createsGroups)
            {
                if (!_ModuleSymbolsGroupList.ContainsKey(_ModuleSymbolsRootGroupName))
                {
                    SymbolsGroup sg = associatedLink.GetSymbolsGroupByID(EditorRootModulesName);
                    if (sg == null)
                    {
                        sg = new SymbolsGroup(associatedLink, null, EditorRootModulesName, EditorRootModulesName);
                    }
                    _ModuleSymbolsGroupList.Add(_ModuleSymbolsRootGroupName, sg);
                }

                _ModuleSymbolsGroupList.TryGetValue(module.ModuleParentName, out result);

                if (result == null)
                {
                    result = new SymbolsGroup(associatedLink, _ModuleSymbolsGroupList[_ModuleSymbolsRootGroupName], module.ModuleParentName, module.ModuleParentName);
                    _ModuleSymbolsGroupList.Add(module.ModuleParentName, result);
                }

                if (module.HasSubModules)
                {
                    if (!_ModuleSymbolsGroupList.ContainsKey(module.ModuleName))
                    {
                        SymbolsGroup pg = _ModuleSymbolsGroupList[module.ModuleParentName];
                        SymbolsGroup sg = associatedLink.GetSymbolsGroupByName(module.ModuleName);
                        if (sg == null)
                        {
                            sg = new SymbolsGroup(associatedLink, pg, module.ModuleName, module.ModuleName);
                        }
                        _ModuleSymbolsGroupList.Add(module.ModuleName, sg);
                    }
                    result = _ModuleSymbolsGroupList[module.ModuleName];
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the header and the controller block. Disposing the StreamWriter at the end of the
        /// using block also closes DestinationContent.
        /// </summary>
        protected override bool OnPublish(Stream DestinationContent)
        {
            using (StreamWriter L5kTextFile = new StreamWriter(DestinationContent))
            {
                PublishHeader(L5kTextFile);
                PublishController(L5kTextFile);
            }
            return true;
        }

        /// <summary>
        /// Writes the export header: a fixed version line, the link's manufacturer as owner, the
        /// last update date in the current culture's default format, and IE_VER taken from the
        /// link's applicative ID, which a read fills from the file's export version.
        /// </summary>
        private void PublishHeader(StreamWriter TheOutputStream)
        {
            TheOutputStream.WriteLine("(*********************************************");
            TheOutputStream.WriteLine("Import-Export ");
            TheOutputStream.WriteLine("Version   := RSLogix 5000 v32.00");
            TheOutputStream.WriteLine("Owner     := " + _AssociatedLink.Manufacturer);
            TheOutputStream.WriteLine("Exported  := " + _AssociatedLink.LastUpdateDate.ToString());
            TheOutputStream.WriteLine("**********************************************)");
            TheOutputStream.WriteLine("IE_VER := " + ((ISymbolsLinkInformation)_AssociatedLink).ApplicativeID + ";");
            TheOutputStream.WriteLine();
        }

        /// <summary>
        /// Writes the controller block. Data types go before tags because PublishTags writes a tag
        /// of a complex type only when that type's name was added to
        /// _PublishedUserDefinedDataTypeList while types were published. The list exists only for
        /// the duration of this call.
        /// </summary>
        private void PublishController(StreamWriter TheOutputStream)
        {
            string controllerName = ((ISymbolsLinkInformation)_AssociatedLink).Name;
            if (!string.IsNullOrEmpty(controllerName))
            {
                TheOutputStream.Write("CONTROLLER " + controllerName);
            }
            else
            {
                TheOutputStream.Write("CONTROLLER Published");
            }
            // The published major version is the constant, not the version that was read.
            TheOutputStream.Write(" ( Major := " + _PublishRSLogicVersionLevel);

            TheOutputStream.WriteLine(" )");
            TheOutputStream.WriteLine();

            _PublishedUserDefinedDataTypeList = new List<string>();
            PublishDataTypes(TheOutputStream, _ListOfDataTypes);
            TheOutputStream.WriteLine();

            PublishControllerModule(TheOutputStream);
            TheOutputStream.WriteLine();

            PublishTags(TheOutputStream);
            TheOutputStream.WriteLine();

            _PublishedUserDefinedDataTypeList.Clear();
            _PublishedUserDefinedDataTypeList = null;
            TheOutputStream.WriteLine();

            TheOutputStream.WriteLine("END_CONTROLLER");
            TheOutputStream.WriteLine();
        }

        /// <summary>
        /// Every export gets the same local module entry at slot 0.
        /// </summary>
        private void PublishControllerModule(StreamWriter TheOutputStream)
        {
            TheOutputStream.WriteLine("MODULE Local (Parent := Local,");
            TheOutputStream.WriteLine("              Slot := 0)");
            TheOutputStream.WriteLine("END_MODULE");
            TheOutputStream.WriteLine();
        }

        /// <summary>
        /// Names of the types actually written; tags whose complex type is not in this list are
        /// skipped.
        /// </summary>
        private List<string> _PublishedUserDefinedDataTypeList;

        /// <summary>
        /// Walks the type list, descending into groups, and writes only types of Local origin that
        /// are custom strings or structures. Other kinds of Local type are skipped, and so are tags
        /// of those types.
        /// </summary>
        private void PublishDataTypes(StreamWriter TheOutputStream, DataTypeList FromList)
        {
            foreach (DataTypeListItem dt in FromList)
            {
                DataTypesGroup groupType = dt as DataTypesGroup;
                if (groupType != null)
                {
                    PublishDataTypes(TheOutputStream, groupType.DataTypes);
                    continue;
                }

                DataTypeBase baseType = dt as DataTypeBase;
                if (baseType.Origin != OriginType.Local)
                    continue;

                switch (baseType.Kind)
                {
                    case ComplexDataTypeKind.CustomString:
                        PublishCustomStringType(TheOutputStream, baseType as NamedBasicDataType);
                        break;
                    case ComplexDataTypeKind.Structure:
                        PublishStructureType(TheOutputStream, baseType as StructureDataType);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes a custom string type as a DINT LEN followed by a SINT array of its length; length
        /// 20 gives "SINT DATA[20];". A type whose override is not STRING writes nothing and stays
        /// unpublished.
        /// </summary>
        private void PublishCustomStringType(StreamWriter TheOutputStream, NamedBasicDataType TheStringType)
        {
            if (TheStringType.OverridenType != DataTypeKind.STRING)
                return;
            TheOutputStream.WriteLine("     DATATYPE " + TheStringType.Name + " (FamilyType := StringFamily)");
            TheOutputStream.WriteLine("          DINT LEN;");
            TheOutputStream.WriteLine("          SINT DATA[" + TheStringType.StringLength.ToString() + "];");

            TheOutputStream.WriteLine("     END_DATATYPE");
            TheOutputStream.WriteLine();

            _PublishedUserDefinedDataTypeList.Add(TheStringType.Name);
        }

        /// <summary>
        /// Builds the structure text first and writes it only if every field could be written, so
        /// one unwritable field drops the whole type and its tags. A field can be written when
        /// SymbolTypeKindToUserType names its kind, or when its attached type is not an array or is
        /// an array with no dimensions. A structure with no fields is not written either.
        /// </summary>
        private void PublishStructureType(StreamWriter TheOutputStream, StructureDataType TheStructureType)
        {
            int publishingCount = 0;
            string dataType = "\tDATATYPE " + TheStructureType.Name + " (FamilyType := NoFamily)" + "\n\r";
            foreach (Field field in TheStructureType.Fields)
            {
                string name = field.Name;
                string userType = SymbolTypeKindToUserType(field.DataTypeKind);
                if (string.IsNullOrWhiteSpace(userType))
                {
                    if (field.AttachedType != null)
                    {
                        if ((field.AttachedType.Kind != ComplexDataTypeKind.Array) || ((field.AttachedType as ArrayDataType).NumberOfDimensions <= 0))
                        {
                            publishingCount++;
                            dataType += "\t" + field.AttachedType.Name + " " + name + ";" + "\n\r";
                        }
                    }
                }
                else
                {
                    publishingCount++;
                    dataType += "\t" + userType + " " + name + ";" + "\n\r";
                }
            }
            dataType += "\tEND_DATATYPE" + "\n\r";

            // Field lines inside the text end with "\n\r", and WriteLine then adds the writer's
            // own line ending after the whole block.
            if ((publishingCount > 0) && (publishingCount == TheStructureType.Fields.Count))
            {
                TheOutputStream.WriteLine(dataType);
                TheOutputStream.WriteLine();

                _PublishedUserDefinedDataTypeList.Add(TheStructureType.Name);
            }
        }

        /// <summary>
        /// Writes a TAG block for Symbols of Local origin with a defined kind. Base kinds are named
        /// by SymbolTypeKindToUserType, and complex ones are written only when their type was
        /// published. A tag may carry one Description per language and an ExternalAccess entry,
        /// separated by commas, with continuation lines indented to sit under the opening
        /// parenthesis.
        /// </summary>
        private void PublishTags(StreamWriter TheOutputStream)
        {
            TheOutputStream.WriteLine("TAG");
            foreach (SymbolsListItem item in _ListOfSymbols)
            {
                Symbol baseSymbol = item as Symbol;
                if ((baseSymbol != null) && (baseSymbol.DataTypeKind != DataTypeKind.Undefined) && (baseSymbol.Origin == OriginType.Local))
                {
                    string userTypeName;
                    if (baseSymbol.DataTypeKind < DataTypeKind.Undefined)
                    {
                        userTypeName = SymbolTypeKindToUserType(baseSymbol.DataTypeKind);
                    }
                    else
                    {
                        userTypeName = baseSymbol.AttachedType.Name;
                        if (!_PublishedUserDefinedDataTypeList.Contains(userTypeName))
                            continue;
                    }

                    TheOutputStream.Write("\t" + baseSymbol.Name + " : " + userTypeName);

                    // NoAccess is left out of the tag; any other mode is written through
                    // AccessModeToUserAccess.
                    bool hasUserAccess = (((Symbol)item).Access != AccessMode.NoAccess);
                    if ((item.Comment.Count > 0) || hasUserAccess)
                    {
                        TheOutputStream.Write(" (");
                        if (item.Comment.Count > 0)
                        {
                            int index = 1;
                            foreach (string language in item.Comment.Languages)
                            {
                                TheOutputStream.Write("Description:" + language + " := " + item.Comment.ToString(language, false));
                                if ((index < item.Comment.Count) || hasUserAccess)
                                {
                                    TheOutputStream.WriteLine(",");
                                    // The padding is the name length plus the type length plus 5,
                                    // matching the " : " and " (" written after the leading tab.
                                    TheOutputStream.Write("\t" + new string(' ', baseSymbol.Name.Length + userTypeName.Length + 5));
                                }
                                index++;
                            }
                        }
                        if (hasUserAccess)
                        {
                            TheOutputStream.Write("ExternalAccess := " + AccessModeToUserAccess(((Symbol)item).Access));
                        }
                        TheOutputStream.Write(")");
                    }
                    // A string tag gets an initial value with its length and that many 's'
                    // characters; length 3 writes " := [3,'sss']".
                    if (baseSymbol.DataTypeKind == DataTypeKind.STRING)
                    {
                        userTypeName += "[" + baseSymbol.StringLength + "]";
                        TheOutputStream.Write(" := [" + baseSymbol.StringLength + ",'" + new string('s', baseSymbol.StringLength) + "']");
                    }

                    TheOutputStream.WriteLine(";");
                }
            }
            TheOutputStream.WriteLine("END_TAG");
        }

        /// <summary>
        /// An update refreshes the link details in the same way a first read fills them.
        /// </summary>
        protected override bool UpdateLinkInformation(object TheSourceDocument)
        {
            return OnFillLinkInformationInfoFromSource(TheSourceDocument);           
        }

        /// <summary>
        /// Builds _FutureSymbols for an update. Module I/O symbols are keyed by their resolving key
        /// with IEC-compatible names. Program tag members are keyed by member name and tied to a
        /// module named after the program. Controller tags have no module.
        /// UpdateModuleSymbolsByGroup, UpdateProgramSymbols and UpdateTagsSymbols select their
        /// symbols by these module ties. A name already present is skipped, so a controller tag
        /// named like a program tag is dropped.
        /// </summary>
        protected override bool CollectFutureSymbols(object TheSourceDocument)
        {
            if (!CollectSourceSymbolsToBeLoaded(TheSourceDocument))
            {
                return false;
            }

            L5KFile l5kFile = TheSourceDocument as L5KFile;


            foreach (FutureSymbol item in _ModuleSymbolsList.Values)
            {
                FutureSymbol fSymbol = new FutureSymbol();
                fSymbol.SymbolName = Utilities.MakeItemNameIECCompatibleName(item.SymbolName);
                fSymbol.DataTypeName = item.DataTypeName;
                fSymbol.IsAlias = item.IsAlias;
                fSymbol.Module = item.Module;
                _FutureSymbols.Add(fSymbol.ResolvingKey, fSymbol);
            }

            foreach (Section programSection in l5kFile.SelectProgramTag())
            {
                Section controllerTag = programSection.Children.Values.FirstOrDefault(c => c.Type == SectionType.TAG);
                if ((controllerTag != null) && (l5kFile.ParseSection(controllerTag)) && controllerTag.HasMembers)
                {
                    // The program's group is reused from the link by name or created when absent,
                    // and its description is refreshed from the tag section.
                    SymbolsGroup theProgramTagSymbolGroup = _AssociatedLink.GetSymbolsGroupByName(programSection.ResolvingName);
                    if (theProgramTagSymbolGroup == null)
                    {
                        theProgramTagSymbolGroup = new SymbolsGroup(_AssociatedLink, null);
                        theProgramTagSymbolGroup.Name = programSection.ResolvingName;
                    }

                    controllerTag.UpdateDescriptionTo(theProgramTagSymbolGroup.Comment);

                    foreach (SectionMember member in controllerTag.Members)
                    {
                        if (!_FutureSymbols.ContainsKey(member.Name))
                        {
                            // The program's L5KModule has no parent name, which is how
                            // UpdateProgramSymbols picks these symbols out.
                            L5KModule module = new L5KModule() { ModuleName = theProgramTagSymbolGroup.Name };
                            _FutureSymbols.Add(member.Name, member.GetNewFutureSymbol(_ModuleSymbolsRootGroupName, member.IsAlias, module));
                        }
                    }
                }
            }

            Section sourceTagRoot = l5kFile.SelectTag();
            if ((sourceTagRoot != null) && (l5kFile.ParseSection(sourceTagRoot)) && sourceTagRoot.HasMembers)            
            {
                foreach (SectionMember member in sourceTagRoot.Members)
                {
                    if (!_FutureSymbols.ContainsKey(member.Name))
                    {
                        _FutureSymbols.Add(member.Name, member.GetNewFutureSymbol(_ModuleSymbolsRootGroupName, member.IsAlias));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Updates types kept from the previous load whose source changed. A type with a stored
        /// signature counts as changed when its text differs from the source element's. A type
        /// without one counts as changed only for user-defined and add-on instruction sources,
        /// which are collected without a signature. Done is reset first because UpdateADataType
        /// returns at once for Done elements. UpdateNewDataTypes then loads types that are new to
        /// the source.
        /// </summary>
        protected override bool UpdateDataTypes(object SourceContent)
        {
            foreach (ExistingDataType theExistingDataType in _ExistingDataTypes.Values)
            {
                SourceDataTypeElement theSourceDataTypeElement;
                if (_DataTypesToProcess.TryGetValue(theExistingDataType.TheDataType.ID, out theSourceDataTypeElement))
                {
                    bool signatureHasChanged;

                    if (theExistingDataType.TheDataType.Signature != null)
                    {
                        signatureHasChanged = theExistingDataType.TheDataType.Signature.ToString() != theSourceDataTypeElement.Signature;
                    }
                    else
                    {
                        signatureHasChanged = (theSourceDataTypeElement.DataTypeOrigin == OriginOfDataType.UserDefined) || (theSourceDataTypeElement.DataTypeOrigin == OriginOfDataType.AddOnInstructionDefined);
                    }
                    if (signatureHasChanged)
                    {
                        theSourceDataTypeElement.Done = false;
                        UpdateADataType(theSourceDataTypeElement, theExistingDataType);
                        theExistingDataType.HasBeenUpdated = true;
                    }
                }
            }

            UpdateNewDataTypes();
            return true;
        }

        /// <summary>
        /// Loads user-defined and add-on instruction elements that are not Done and have no
        /// existing type. The values are copied first because loading can add generated arrays to
        /// the dictionary.
        /// </summary>
        private void UpdateNewDataTypes()
        {
            bool result = true;

            foreach (SourceDataTypeElement newDataTypes in _DataTypesToProcess.Values.ToList())
            {
                bool isUserDataType = ((newDataTypes.DataTypeOrigin == OriginOfDataType.UserDefined) || (newDataTypes.DataTypeOrigin == OriginOfDataType.AddOnInstructionDefined));
                ExistingDataType existingDataType;
                if ((!newDataTypes.Done) && (isUserDataType) && (!_ExistingDataTypes.TryGetValue(newDataTypes.ResolvingKey, out existingDataType)))
                {
                    result &= LoadASourceDataType(newDataTypes);
                }
            }
        }

        /// <summary>
        /// Applies a source element to an existing type once: Done guards against repeated calls,
        /// and the existing type becomes the element's loaded type so that references resolve to
        /// it. ModuleDefined types are updated like predefined structures, and PreDefinedArray
        /// elements are only marked.
        /// </summary>
        private bool UpdateADataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            if (TheFutureDataType.Done)
            {
                return true;
            }

            TheFutureDataType.Done = true;
            TheExistingDataType.HasBeenUpdated = true;
            TheFutureDataType.CorrespondingLoadedType = TheExistingDataType.TheDataType;

            switch (TheFutureDataType.DataTypeOrigin)
            {
                case OriginOfDataType.PreDefinedStructure:
                    UpdatePreDefinedStructureDataType(TheFutureDataType, TheExistingDataType);                    
                    break;
                case OriginOfDataType.UserDefined:
                    UpdateUserDefinedDataType(TheFutureDataType, TheExistingDataType);
                    break;
                case OriginOfDataType.AddOnInstructionDefined:
                    UpdateAddOnInstructionDataType(TheFutureDataType, TheExistingDataType);
                    break;
                case OriginOfDataType.ModuleDefined:
                    UpdatePreDefinedStructureDataType(TheFutureDataType, TheExistingDataType);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Collects the XML members of a predefined or module type into FieldInfo entries numbered
        /// from 0 in document order, with access read from ExternalAccess, then merges them into
        /// the existing structure. A repeated member name makes Dictionary.Add throw.
        /// </summary>
        private void UpdatePreDefinedStructureDataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            XmlNode dataType = TheFutureDataType.SourceLocation as XmlNode;
            Dictionary<string, FieldInfo> newFieldsList = new Dictionary<string, FieldInfo>();
            uint order = 0;

            XmlNodeList member = dataType.SelectNodes("Members/Member");
            foreach (XmlNode field in member)
            {
                string fieldName = field.Attributes["Name"].Value;
                string fieldTypeName = field.Attributes["Type"].Value;
                AccessMode fieldAccessMode = GetAccessMode(field);

                FieldInfo fType = new FieldInfo(fieldName, fieldTypeName);
                fType.FieldOrder = order;
                fType.FieldAccessMode = fieldAccessMode;
                newFieldsList.Add(fType.FieldName, fType);
                order++;
            }
            UpdateStructureDataType(TheExistingDataType, newFieldsList);

            newFieldsList.Clear();
            newFieldsList = null;
        }

        /// <summary>
        /// Merges a user-defined type section into the existing type. Custom strings update their
        /// size. Other sections become FieldInfo entries for their visible members, in order, with
        /// description and access. A section that fails to parse leaves the type unchanged,
        /// although it is already marked updated.
        /// </summary>
        private void UpdateUserDefinedDataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            Section dataType = TheFutureDataType.SourceLocation as Section;
            if (TheFutureDataType.FromFile.ParseSection(dataType))
            {
                if (dataType.IsCustomStringType)
                {
                    UpdateCustomStringDataType(TheFutureDataType, TheExistingDataType);
                }
                else
                {

                    Dictionary<string, FieldInfo> newFieldsList = new Dictionary<string, FieldInfo>();
                    uint order = 0;

                    foreach (SectionMember member in dataType.Members)
                    {
                        if (member.IsHidden)
                        {
                            continue;
                        }

                        string fieldName = member.Name;
                        string fieldTypeName = member.TypeName;
                        AccessMode fieldAccessMode = member.AccessMode;
                        FieldInfo fType = new FieldInfo(fieldName, fieldTypeName);
                        fType.FieldOrder = order;
                        fType.FieldAccessMode = fieldAccessMode;
                        member.SetDescriptionTo(fType.FieldDesciption);
                        newFieldsList.Add(fType.FieldName, fType);
                        order++;
                    }

                    UpdateStructureDataType(TheExistingDataType, newFieldsList);

                    newFieldsList.Clear();
                    newFieldsList = null;
                }
            }
        }

        /// <summary>
        /// Converts the existing type to a structure when its kind changed, then merges fields in
        /// three passes whose order matters. RemoveFields disposes fields that are gone and flags
        /// the surviving entries as existing. AddField then adds the entries still flagged new, at
        /// their order. UpdateFields finally refreshes order, type, access and comment of the
        /// surviving fields.
        /// </summary>
        private void UpdateStructureDataType(ExistingDataType TheExistingDataType, Dictionary<string, FieldInfo> TheFieldInfoList)
        {
            StructureDataType structureDataType;
            if (TheExistingDataType.TheDataType.Kind != ComplexDataTypeKind.Structure)
            {
                // ReplaceThisTypeByNewKind returns a new object, so the existing entry is pointed
                // at it for later lookups.
                structureDataType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Structure) as StructureDataType;
                TheExistingDataType.TheDataType = structureDataType;
            }
            else
            {                
                structureDataType = TheExistingDataType.TheDataType as StructureDataType;
            }

            RemoveFields(structureDataType.Fields, TheFieldInfoList);

            foreach (FieldInfo aFieldInfo in TheFieldInfoList.Values)
            {
                if (aFieldInfo.FieldState == FieldInfo.FieldStateType.NewField)
                {
                    AddField(structureDataType.Fields, aFieldInfo);
                }
            }

            UpdateFields(structureDataType.Fields, TheFieldInfoList);
        }

        /// <summary>
        /// Reads ExternalAccess from an XML member; without the attribute the field gets NoAccess.
        /// </summary>
        private AccessMode GetAccessMode(XmlNode TheNode)
        {
            XmlAttribute accessMode = TheNode.Attributes["ExternalAccess"];
            if (accessMode != null)
            {
                return UserAccessToAccessMode(accessMode.Value);
            }
            return AccessMode.NoAccess;
        }

        /// <summary>
        /// Makes the existing type a custom string that overrides STRING with Local origin,
        /// converting it first if its kind differs, and sets the length from the section when it
        /// changed.
        /// </summary>
        private void UpdateCustomStringDataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            NamedBasicDataType stringType;
            if (TheExistingDataType.TheDataType.Kind != ComplexDataTypeKind.CustomString)
            {
                stringType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.CustomString) as NamedBasicDataType;
                TheExistingDataType.TheDataType = stringType;
            }
            else
            {
                stringType = TheExistingDataType.TheDataType as NamedBasicDataType;
            }

            stringType.OverridenType = DataTypeKind.STRING;
            stringType.Origin = OriginType.Local;

            Section dataType = TheFutureDataType.SourceLocation as Section;
            int size = TheFutureDataType.FromFile.GetCustomStringSize(dataType);
            if (stringType.StringLength != size)
            {
                stringType.StringLength = size;
            }
        }

        /// <summary>
        /// Resolves a new field's type and inserts the field at its FieldOrder. Base kinds fold
        /// STRING_16 and STRING_32 into STRING, as on load. The owner type's ID is recorded in
        /// _NewFields so UpdateSymbols can rebuild sub-symbol addresses of symbols using that type.
        /// A type that does not resolve at all adds no field.
        /// </summary>
        private void AddField(FieldList TheFieldList, FieldInfo TheFieldInfo)
        {
            DataTypeKind newFieldBaseType;
            DataTypeBase fieldAttachedType;
            if (ResolveDataType(TheFieldInfo.FieldTypeName, null, out newFieldBaseType, out fieldAttachedType))
            {
                Field newField = new Field(TheFieldList, TheFieldInfo.FieldOrder, null, TheFieldInfo.FieldName);
                if (newFieldBaseType <= DataTypeKind.HighLimitOfPredefinedTypes)
                {
                    newField.DataTypeKind = newFieldBaseType;
                    newField.UserVisibleTypeName = TheFieldInfo.FieldTypeName;
                    switch (newFieldBaseType)
                    {
                        case DataTypeKind.STRING:
                            newField.StringLength = L5KFile.DefaultStringLength;
                            break;
                        case DataTypeKind.STRING_16:
                            newField.DataTypeKind = DataTypeKind.STRING;
                            newField.StringLength = L5KFile.String16Length;
                            newField.UserVisibleTypeName = "STRING";
                            break;
                        case DataTypeKind.STRING_32:
                            newField.DataTypeKind = DataTypeKind.STRING;
                            newField.StringLength = L5KFile.String32Length;
                            newField.UserVisibleTypeName = "STRING";
                            break;
                    }
                }
                else
                {
                    // A complex kind with no attached type is logged, recorded on the link and
                    // raised as a loading error.
                    if (fieldAttachedType != null)
                    {
                        newField.AttachedType = fieldAttachedType;
                    }                    
                    else
                    {
                        string messageText = "New field " + TheFieldInfo.FieldName + " as unresolved Data type " + TheFieldInfo.FieldTypeName + " in " + _ConnectionInfo.IdentifierName;
                        LogHelper.Error(messageText);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SourceError, messageText);
                        RaiseError(ErrorCodes.DataLoadingError, messageText);                        
                        newField.AttachedType = fieldAttachedType;
                    }
                    if ((newField.DataTypeKind == DataTypeKind.Array) && (fieldAttachedType.Origin == OriginType.Preloaded))
                    {
                        newField.UserVisibleTypeName = TheFieldInfo.FieldTypeName;
                    }
                }

                newField.Access = TheFieldInfo.FieldAccessMode;
                newField.Comment.CloneFrom(TheFieldInfo.FieldDesciption);

                newField.Address.UnlocatedAddress.Name = "." + newField.Name;
                if (_NewFields == null)
                {
                    _NewFields = new List<string>();
                }
                if (!_NewFields.Contains(newField.OwnerType.ID))
                {
                    _NewFields.Add(newField.OwnerType.ID);
                }
            }
        }

        /// <summary>
        /// IDs of types that gained fields during this update; UpdateSymbols reads the list and
        /// resets it to null.
        /// </summary>
        List<string> _NewFields;

        /// <summary>
        /// Walks the old fields from the end, so the indices still to visit stay valid even if
        /// disposing a field removes it from the list. A field whose name is among the new entries
        /// is kept, and its entry is flagged as existing; every other field is disposed. Matching
        /// is by exact name, so a renamed field is disposed and then added anew.
        /// </summary>
        private void RemoveFields(FieldList TheFieldList, Dictionary<string, FieldInfo> TheNewFieldList)
        {
            for (int index = TheFieldList.Count - 1; index >= 0; index--)
            {
                Field oldField = TheFieldList[index];
                FieldInfo newField = null;
                if (TheNewFieldList.TryGetValue(oldField.Name, out newField))
                {
                    newField.FieldState = FieldInfo.FieldStateType.ExsistingField;
                }
                else
                {
                    oldField.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates each field that survived RemoveFields from its new entry: order, type, access
        /// and comment. When the new type does not resolve, the type is left as it is but access
        /// and comment are still updated. The loop runs over a snapshot so that changing FieldOrder
        /// cannot disturb the enumeration.
        /// </summary>
        private void UpdateFields(FieldList TheFieldList, Dictionary<string, FieldInfo> TheNewFieldList)
        {
            Field[] fieldSnapShot = TheFieldList.ToArraySnapshoot();


            foreach (Field field in fieldSnapShot)
            {
                FieldInfo newField = null;
                if (TheNewFieldList.TryGetValue(field.Name, out newField))
                {
                    if (newField.FieldState != FieldInfo.FieldStateType.NewField)
                    {
                        if (field.FieldOrder != newField.FieldOrder)
                        {
                            field.FieldOrder = newField.FieldOrder;
                        }

                        DataTypeKind newFieldBaseType;
                        DataTypeBase fieldAttachedType;
                        if (ResolveDataType(newField.FieldTypeName, null, out newFieldBaseType, out fieldAttachedType))
                        {
                            if (newFieldBaseType <= DataTypeKind.HighLimitOfPredefinedTypes)
                            {
                                field.DataTypeKind = newFieldBaseType;
                                field.UserVisibleTypeName = newField.FieldTypeName;
                                switch (newFieldBaseType)
                                {
                                    case DataTypeKind.STRING:
                                        field.StringLength = L5KFile.DefaultStringLength;
                                        break;
                                    case DataTypeKind.STRING_16:
                                        field.DataTypeKind = DataTypeKind.STRING;
                                        field.StringLength = L5KFile.String16Length;
                                        field.UserVisibleTypeName = "STRING";
                                        break;
                                    case DataTypeKind.STRING_32:
                                        field.DataTypeKind = DataTypeKind.STRING;
                                        field.StringLength = L5KFile.String32Length;
                                        field.UserVisibleTypeName = "STRING";
                                        break;
                                }
                            }
                            else
                            {
                                field.AttachedType = fieldAttachedType;
                                if ((field.DataTypeKind == DataTypeKind.Array) && (fieldAttachedType.Origin == OriginType.Preloaded))
                                {
                                    field.UserVisibleTypeName = newField.FieldTypeName;
                                }
                            }
                        }

                        field.Access = newField.FieldAccessMode;
                        field.Comment.CloneFrom(newField.FieldDesciption);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the input and output field lists of an add-on instruction from its parameters,
        /// each numbered from 0 in file order. Version 16 puts EnableIn and EnableOut first,
        /// matching the load path. Usage "Input" goes to inputs and everything else to outputs, and
        /// local tags are not read here. If the section fails to parse, only those two fields
        /// remain, or none, and the merge then disposes all other fields.
        /// </summary>
        private void UpdateAddOnInstructionDataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            Section dataTypeSection = TheFutureDataType.SourceLocation as Section;

            Dictionary<string, FieldInfo> inFieldLists = new Dictionary<string, FieldInfo>();
            Dictionary<string, FieldInfo> outFieldLists = new Dictionary<string, FieldInfo>();
            uint inOrder = 0;
            uint outOrder = 0;

            if (_RsLogixVersion == 16)
            {
                FieldInfo EnableInField = new FieldInfo("EnableIn", "BOOL");
                EnableInField.FieldOrder = inOrder;
                inOrder++;

                inFieldLists.Add(EnableInField.FieldName, EnableInField);

                FieldInfo EnableOutField = new FieldInfo("EnableOut", "BOOL");
                EnableOutField.FieldOrder = outOrder;
                outOrder++;

                outFieldLists.Add(EnableOutField.FieldName, EnableOutField);
            }

            if (TheFutureDataType.FromFile.ParseSection(dataTypeSection))
            {
                // PARAMETERS is read without a presence check.
                Section parameterSection = dataTypeSection.Children[SectionType.PARAMETERS.ToString()];
                foreach (SectionMember member in parameterSection.Members)
                {
                    string memberUsage = string.Empty;
                    if (member.Attributes != null)
                    {
                        member.Attributes.TryGetValue("Usage", out memberUsage);
                    }

                    FieldInfo newField = new FieldInfo(member.Name, member.TypeName);
                    member.SetDescriptionTo(newField.FieldDesciption);
                    newField.FieldAccessMode = member.AccessMode;

                    if (memberUsage == "Input")
                    {
                        newField.FieldOrder = inOrder;
                        inOrder++;
                        inFieldLists.Add(newField.FieldName, newField);
                    }
                    else
                    {
                        newField.FieldOrder = outOrder;
                        outOrder++;
                        outFieldLists.Add(newField.FieldName, newField);
                    }
                }
            }

            UpdateFunctionBlockDataType(TheExistingDataType, inFieldLists, outFieldLists);

            inFieldLists.Clear();
            outFieldLists.Clear();
            inFieldLists = null;
            outFieldLists = null;
        }

        /// <summary>
        /// Converts the existing type to a function block when needed, then runs the remove, add
        /// and update passes on inputs and outputs separately. A parameter that moved from output
        /// to input is therefore disposed from one list and added to the other.
        /// </summary>
        private void UpdateFunctionBlockDataType(ExistingDataType TheExistingDataType, Dictionary<string, FieldInfo> TheInFieldList, Dictionary<string, FieldInfo> TheOutFieldList)
        {

            FunctionBlockDataType functionBlockDataType;
            if (TheExistingDataType.TheDataType.Kind != ComplexDataTypeKind.FunctionBlock)
            {
                functionBlockDataType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.FunctionBlock) as FunctionBlockDataType;
                TheExistingDataType.TheDataType = functionBlockDataType;
            }
            else
            {
                functionBlockDataType = TheExistingDataType.TheDataType as FunctionBlockDataType;
            }
            RemoveFields(functionBlockDataType.InputFields, TheInFieldList);
            RemoveFields(functionBlockDataType.OutputFields, TheOutFieldList);

            foreach (FieldInfo aFieldInfo in TheInFieldList.Values)
            {
                if (aFieldInfo.FieldState == FieldInfo.FieldStateType.NewField)
                {
                    AddField(functionBlockDataType.InputFields, aFieldInfo);
                }
            }
            foreach (FieldInfo aFieldInfo in TheOutFieldList.Values)
            {
                if (aFieldInfo.FieldState == FieldInfo.FieldStateType.NewField)
                {
                    AddField(functionBlockDataType.OutputFields, aFieldInfo);
                }
            }
            UpdateFields(functionBlockDataType.InputFields, TheInFieldList);
            UpdateFields(functionBlockDataType.OutputFields, TheOutFieldList);
        }

        /// <summary>
        /// Updates symbols in a fixed order: module symbols from the root down, program tags,
        /// controller tags, then aliases that are new to this file, which can be resolved only once
        /// the plain symbols exist. Finally each existing symbol whose attached type gained fields
        /// has its sub-symbol addresses rebuilt. It depends on CollectFutureSymbols having filled
        /// _FutureSymbols and the module dictionaries.
        /// </summary>
        protected override bool UpdateSymbols(object SourceContent)
        {
            L5KFile l5kFile = (L5KFile)SourceContent;


            _AliasSymbolList = new Dictionary<string, FutureSymbol>();

            UpdateModuleSymbolsByGroup(_ModuleSymbolsRootGroupName);

            UpdateProgramSymbols(l5kFile);
            UpdateTagsSymbols(l5kFile);

            foreach (FutureSymbol fs in _AliasSymbolList.Values)
            {
                if (!fs.Done)
                {
                    LoadAliasSymbol(_AliasSymbolList, fs, null);
                }
            }

            if ((_NewFields != null) && (_NewFields.Count > 0))
            {
                foreach (string newFieldToSymbol in _NewFields)
                {
                    foreach (ExistingSymbolListItem sSymbol in _ExistingSymbols.Values.Where(
                                            v => (v.TheSymbol.AttachedType != null) && (v.TheSymbol.AttachedType.ID == newFieldToSymbol)).ToList())
                    {
                        // Keeps the symbol's own address and refreshes its sub element addresses.
                        UpdateSymbolAddress(sSymbol.TheSymbol, sSymbol.TheSymbol.Address.UnlocatedAddress.Name, false);
                    }
                }
                _NewFields.Clear();
                _NewFields = null;
            }

            _AliasSymbolList.Clear();
            _AliasSymbolList = null;

            return true;
        }

        /// <summary>
        /// Aliases new to this update, keyed by symbol name; the dictionary exists only while
        /// UpdateSymbols runs.
        /// </summary>
        private Dictionary<string, FutureSymbol> _AliasSymbolList;

        /// <summary>
        /// Loads or updates the module symbols whose module's parent is TheGroupName, then recurses
        /// with each module's name to reach its children, starting from the root name. A symbol
        /// already on the link is updated and its module flagged IsUpdated, which keeps that
        /// module's symbols out of later queries; a new symbol is loaded. walkedModules keeps one
        /// call from recursing into the same module name twice.
        /// </summary>
        private void UpdateModuleSymbolsByGroup(string TheGroupName)
        {
            var list = _FutureSymbols.Values.Where(f => (f.Module != null) && (f.Module.ModuleParentName == TheGroupName) && !f.Module.IsUpdated);
            HashSet<string> walkedModules = new HashSet<string>();
            foreach (FutureSymbol fSymbol in list.ToList())
            {
                SymbolsGroup theProgramTagSymbolGroup = GetSymbolsGroup(_AssociatedLink, _CreatesGroups, fSymbol.Module);

                // The resolving key depends on the group the symbol goes into, so the group is
                // fetched first.
                string fSymbolResolvingKey = fSymbol.GetResolvingKey(theProgramTagSymbolGroup);

                ExistingSymbolListItem eSymbol;
                if (!_ExistingSymbols.TryGetValue(fSymbolResolvingKey, out eSymbol))
                {
                    LoadASymbol(fSymbol, theProgramTagSymbolGroup);
                }
                else
                {
                    UpdateASymbol(fSymbol, eSymbol, theProgramTagSymbolGroup);
                    eSymbol.HasBeenUpdated = true;
                    fSymbol.Module.IsUpdated = true;
                }

                if (walkedModules.Add(fSymbol.Module.ModuleName))
                {
                    UpdateModuleSymbolsByGroup(fSymbol.Module.ModuleName);
                }
            }
        }

        /// <summary>
        /// Handles program tags, whose module has no parent name. Symbols already on the link are
        /// updated into the program's group found by name. New aliases wait in _AliasSymbolList,
        /// and other new symbols are loaded into that group.
        /// </summary>
        private void UpdateProgramSymbols(L5KFile TheL5kFile)
        {
            var list = _FutureSymbols.Values.Where(f => (f.Module != null) && (f.Module.ModuleParentName == null));

            foreach (FutureSymbol fSymbol in list.ToList())
            {
                ExistingSymbolListItem eSymbol;
                SymbolsGroup theProgramTagSymbolGroup = _AssociatedLink.GetSymbolsGroupByName(fSymbol.Module.ModuleName);
                if (!_ExistingSymbols.TryGetValue(fSymbol.ResolvingKey, out eSymbol))
                {
                    // we just came accross an alias that didn't exist before
                    // needs later detailed analysis
                    if ((fSymbol.SymbolDefinition != null) && (fSymbol.IsAlias))
                    {
                        _AliasSymbolList.Add(fSymbol.SymbolName, fSymbol);
                    }
                    else
                    {
                        LoadASymbol(fSymbol, theProgramTagSymbolGroup);
                    }
                }
                else
                {
                    UpdateASymbol(fSymbol, eSymbol, theProgramTagSymbolGroup);
                    eSymbol.HasBeenUpdated = true;
                }
            }
        }
        /// <summary>
        /// Handles controller tags, which have no module, in the same way as program tags but with
        /// no group.
        /// </summary>
        private void UpdateTagsSymbols(L5KFile l5kFile)
        {
            var list = _FutureSymbols.Values.Where(f => f.Module == null);

            foreach (FutureSymbol fSymbol in list.ToList())
            {
                ExistingSymbolListItem eSymbol;
                if (!_ExistingSymbols.TryGetValue(fSymbol.ResolvingKey, out eSymbol))
                {
                    SymbolsGroup theProgramTagSymbolGroup = null;

                    // we just came accross an alias that didn't exist before
                    // needs later detailed analysis
                    if ((fSymbol.SymbolDefinition != null) && (fSymbol.SymbolDefinition.IsAlias))
                    {
                        _AliasSymbolList.Add(fSymbol.SymbolName, fSymbol);
                    }
                    else
                    {
                        LoadASymbol(fSymbol, theProgramTagSymbolGroup);
                    }
                }
                else
                {
                    UpdateASymbol(fSymbol, eSymbol, null);
                    eSymbol.HasBeenUpdated = true;
                }
            }
        }

        /// <summary>
        /// Brings an existing symbol in line with its future symbol. An alias resolves through its
        /// target, looked up as "Group.Target" when the alias has a group, and a target that is
        /// itself an alias is updated first. A target that is not found leaves the symbol
        /// untouched. When the type resolves, the attached type is replaced, or else the base kind
        /// and string length; then access, comments and group are synced.
        /// </summary>
        private void UpdateASymbol(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol, SymbolsGroup TheSymbolsGroup)
        {
            DataTypeKind newBaseType = DataTypeKind.Low;
            DataTypeBase newAttachedType = null;
            bool resolved = false;

            if (TheFutureSymbol.IsAlias)
            {
                FutureSymbol pFutureSymbol;

                string resolvingKey = TheFutureSymbol.DataTypeName;
                if (!string.IsNullOrEmpty(TheFutureSymbol.GroupName))
                {
                    resolvingKey = TheFutureSymbol.GroupName + "." + resolvingKey;
                }

                if (_FutureSymbols.TryGetValue(resolvingKey, out pFutureSymbol))
                {
                    if (pFutureSymbol.IsAlias)
                    {
                        ExistingSymbolListItem pExistingSymbol;
                        if (_ExistingSymbols.TryGetValue(pFutureSymbol.ResolvingKey, out pExistingSymbol))
                        {
                            UpdateASymbol(pFutureSymbol, pExistingSymbol, TheSymbolsGroup);
                        }
                    }
                    resolved = ResolveDataType(pFutureSymbol.DataTypeName, null, out newBaseType, out newAttachedType);
                }
            }
            else
            {
                resolved = ResolveDataType(TheFutureSymbol.DataTypeName, null, out newBaseType, out newAttachedType);
            }

            if (resolved)
            {
                if (newAttachedType != TheExistingSymbol.TheSymbol.AttachedType)
                {
                    TheExistingSymbol.TheSymbol.AttachedType = newAttachedType;
                }
                else if (newBaseType != TheExistingSymbol.TheSymbol.DataTypeKind)
                {
                    TheExistingSymbol.TheSymbol.DataTypeKind = newBaseType;
                    switch (newBaseType)
                    {
                        case DataTypeKind.STRING:
                            TheExistingSymbol.TheSymbol.StringLength = L5KFile.DefaultStringLength;
                            break;
                        case DataTypeKind.STRING_16:
                            TheExistingSymbol.TheSymbol.StringLength = L5KFile.String16Length;
                            break;
                        case DataTypeKind.STRING_32:
                            TheExistingSymbol.TheSymbol.StringLength = L5KFile.String32Length;
                            break;
                    }
                }

                if (TheExistingSymbol.TheSymbol.Access != TheFutureSymbol.AccessMode)
                {
                    TheExistingSymbol.TheSymbol.Access = TheFutureSymbol.AccessMode;
                }

                if (TheFutureSymbol.Description != null)
                {
                    // An empty description removes every comment language. Otherwise each given
                    // language is set and every language not given is removed, so the symbol ends
                    // with exactly the file's languages.
                    if ((TheFutureSymbol.Description.Count == 0) && (TheExistingSymbol.TheSymbol.Comment.Count > 0))
                    {
                        TheExistingSymbol.TheSymbol.Comment.DeleteAll();
                    }
                    else
                    {
                        List<string> keyToref = new List<string>();
                        foreach (KeyValuePair<string, string> kv in TheFutureSymbol.Description)
                        {
                            TheExistingSymbol.TheSymbol.Comment.SetString(kv.Value, kv.Key);
                            keyToref.Add(kv.Key);
                        }
                        foreach (string language in TheExistingSymbol.TheSymbol.Comment.Languages)
                        {
                            if (!keyToref.Contains(language))
                            {
                                TheExistingSymbol.TheSymbol.Comment.RemoveLanguage(language);
                            }
                        }
                        keyToref.Clear();
                        keyToref = null;
                    }
                }
                else
                {
                    // A future symbol with no description dictionary also clears all comment
                    // languages.
                    if (TheExistingSymbol.TheSymbol.Comment.Count > 0)
                    {
                        TheExistingSymbol.TheSymbol.Comment.DeleteAll();
                    }
                }

                // Passing null, as for controller tags, takes the symbol out of its previous
                // group.
                if (TheSymbolsGroup != TheExistingSymbol.TheSymbol.GroupOwner)
                {
                    TheExistingSymbol.TheSymbol.GroupOwner = TheSymbolsGroup;
                }
            }
        }

        /// <summary>
        /// Disposes every previously existing group left with no symbols after the base cleaning,
        /// then clears the group map and sets it to null.
        /// </summary>
        protected override bool AfterCleaningSymbols()
        {
            foreach (SymbolsGroup group in _ExistingSymbolGroups.Values)
            {
                if (group.Symbols.Count == 0)
                {
                    (group as SymbolsListItem).Dispose();
                }
            }

            _ExistingSymbolGroups.Clear();
            _ExistingSymbolGroups = null;

            return true;
        }
    }
}
