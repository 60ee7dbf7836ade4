/*
 * Reads a controller export XML document into the link's data types and symbols, and writes user
 * structures and tags back out in the same XML shape. The settings and link-identity steps must
 * run before data types are collected, because the include file is chosen from the version they
 * store. Data types are gathered into _DataTypesToProcess and loaded, while ResolveDataType loads
 * referenced types on demand and builds arrays from names like "DINT[10]". Module I/O symbols,
 * program tags and controller tags are then created or, on update, matched against existing items,
 * with aliases resolved last once their targets exist. OnPublish writes structures before tags so
 * that only tags of written structures are emitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using JaldeMex.SymbolSharing.Logging;

using Utilities = JaldeMex.SymbolSharing.Utility.Utilities;

namespace JaldeMex.SymbolSharing.L5XFormat
{
    /// <summary>
    /// Holds per-load state in its fields: the Collect methods fill the working lists, the Load or
    /// Update methods consume them, and several lists are cleared and set to null at the end of
    /// LoadSourceSymbols, UpdateSymbols and OnPublish, so each instance goes through these passes
    /// in order for each document.
    /// </summary>
    public  class Module:ModuleCommonBase
    {
        // Dictionary in which we collect a reference to the differents OEM module settings files
        private Dictionary<string, string> _IncludesDefinitionFiles = null;

        // To remember the targeted RsLogix version
        private int _RsLogixVersion;

        // Content loaded from modules settings files
        private List<string> _NameCount2Catalogs = null;

        // Module group in Editor
        private const string EditorRootModulesName = "Modules";

        // Opening of a CDATA section
        private const string _BenginTagCDATA = "<![CDATA[";

        // Groups of imported data types
        private DataTypesGroup _PreDefinedDataTypesGroup;
        /// <summary>
        /// Group for structures whose Structure node has no recognised parent. Like
        /// _PreDefinedDataTypesGroup, it is created only when _CreatesGroups is true; otherwise it
        /// stays null and the types loaded into it get no group.
        /// </summary>
        private DataTypesGroup _ModuleDefinedDataTypeGroup;

        // Structure nodes of the read document
        private XmlNodeList _AllStructureNodes;
        /// <summary>
        /// Both node lists are captured once in CollectSourceDataTypes and shared by
        /// CollectPreDefinedDataTypes and CollectModuleDefinedDataTypes, which split them with
        /// GetSectionType: a recognised parent makes a node predefined, and an Unknown parent makes
        /// it module-defined.
        /// </summary>
        private XmlNodeList _AllStructureMemberNodes;

        // Modules and their symbols
        private Dictionary<string, SymbolsGroup> _ModuleSymbolsGroupList;
        /// <summary>
        /// Keyed by module name. The ModuleSymbolsRootGroupName setter adds the root module here,
        /// and AddToModuleSymbolsList adds the other modules and sets HasSubModules on parents that
        /// have children.
        /// </summary>
        private Dictionary<string, L5XModule> _ModuleList;
        /// <summary>
        /// Keyed by the generated I/O symbol name, such as "Local:3:I". The first module that
        /// produces a name keeps it, and AddToModuleSymbolsList drops later duplicates.
        /// </summary>
        private Dictionary<string, FutureSymbol> _ModuleSymbolsList;
        /// <summary>
        /// Name of the module whose ParentModule equals its own Name. It is written only through
        /// the ModuleSymbolsRootGroupName property, so that the root module is also registered.
        /// </summary>
        private string _ModuleSymbolsRootGroupName;

        /// <summary>
        /// Type names for which ResolveDataType only logs a missing type, without also recording a
        /// data error and raising it. Filled by CollectModulesFromL5X.
        /// </summary>
        private List<string> _EncodedDataNames;

        // Publishing
        private Dictionary<string, DataTypeToPublish> _ListOfDataTypeToPublish;
        /// <summary>
        /// Names of the structures that PublishAStructure actually wrote. PublishSymbols skips any
        /// tag whose structure type is not in this list, so the output never names an unwritten
        /// type. It exists only while OnPublish runs.
        /// </summary>
        private List<string> _PublishedUserDefinedDataTypeList;

        private bool _NeedToUpdatePredefinedDataType;

        // Data types that received new fields during update
        private List<string> _NewFields;

        // Alias symbols to be loaded after their target
        private Dictionary<string, FutureSymbol> _AliasSymbolList;

        //
        // Version of the schema targeted by this loadder
        //
        public static string TargetedSchemaVersion = "1.0";
        //
        // Version of FenleVio software targeted by this loadder
        //
        public static string TargetedFenlevioSoftwareVersion = "36.00";

        //
        // Constructor
        //
		public Module():base()
		{
            _NeedAllIntermediateVersions = true;
        }

        //
        // Load Input Source Document from stream
        //
        protected override SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument)
        {
            // Loads the whole stream as XML. Each failure is recorded on the link with
            // AddDataErrorInfo and raised with RaiseError, and every catch returns
            // FileAccessDenied with the output still null.
            TheSourceDocument = null;
            string ErrorMessage;

            XmlDocument TheSourceDocument_= new XmlDocument();
            try
            {
                TheSourceDocument_.Load(FromStream);
            }
            catch ( IOException IOEx)
            {
                ErrorMessage = "IO error wile reading the file";
                LogHelper.Error(ErrorMessage, IOEx);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileAccess, ErrorMessage);
                RaiseError(ErrorCodes.FileAccess, ErrorMessage);
                _ConnectionInfo.ConnectionError();
                return SubscribeResult.FileAccessDenied;
            }
            catch(XmlException XMLEx)
            {
                // This branch records ContentFormat and is the only branch that does not call
                // ConnectionError, so a malformed file does not mark the connection as failed.
                ErrorMessage = "The file is not correctly formated";
                LogHelper.Error(ErrorMessage, XMLEx);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ContentFormat, ErrorMessage);
                RaiseError(ErrorCodes.FileAccess, ErrorMessage);
                return SubscribeResult.FileAccessDenied;
            }
            catch(UnauthorizedAccessException UAEx)
            {
                // Unauthorized and unsupported-path failures call SourceAccessDenied before
                // ConnectionError, so the connection state records the denial as well as the
                // error.
                _ConnectionInfo.SourceAccessDenied();
                ErrorMessage = "Access denied while reading the file";
                LogHelper.Error(ErrorMessage + " - " + UAEx.Message);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileAccess, ErrorMessage);
                RaiseError(ErrorCodes.FileAccess, ErrorMessage);
                _ConnectionInfo.ConnectionError();
                return SubscribeResult.FileAccessDenied;
            }
            catch(NotSupportedException NSEx)
            {
                _ConnectionInfo.SourceAccessDenied();
                ErrorMessage = "Bad Connection / Invalid path";
                LogHelper.Error(ErrorMessage + " - " + NSEx.Message);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileAccess, ErrorMessage);
                RaiseError(ErrorCodes.FileAccess, ErrorMessage);
                _ConnectionInfo.ConnectionError();
                return SubscribeResult.FileAccessDenied;
            }
            catch
            {
                // Any other exception ends here. Unlike the specific branches, nothing is logged;
                // only the link error, the raised error and the connection failure are recorded.
                ErrorMessage = "Could not correctly load the file";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ContentFormat, ErrorMessage);
                RaiseError(ErrorCodes.FileAccess, ErrorMessage);
                _ConnectionInfo.ConnectionError();
                return SubscribeResult.FileAccessDenied;
            }

            XmlElement DocumentElement = TheSourceDocument_.DocumentElement;
              
            // The L5XFile wrapper is assigned to the out parameter before the root check, so a
            // caller receives the parsed document even when the method then returns
            // FileAccessDenied.
            L5XFile SourceDocument = new L5XFile(TheSourceDocument_);
            TheSourceDocument = SourceDocument;

            // Only this exact root element name, compared case-sensitively through XmlNode.Name,
            // gives TargetIsCompatible.
            if(DocumentElement.Name == "RSLogix5000Content")
            {
                return SubscribeResult.TargetIsCompatible;
            }
            else
            {
                return SubscribeResult.FileAccessDenied;
            }
        }

        //
        // Dispose any resource
        //
        protected override void OnDispose()
        {
        }

        //
        // Close any resource on the Input Source Document
        //
        protected override void OnClose()
        {
        }

        //
        // Retrieve settings from OEM Module settings file
        //
        protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
            // Control date not already retrieved
            if (_IncludesDefinitionFiles != null)
            {
                // Settings are read once per instance: after the first call the dictionary is
                // non-null, and later calls return here without reading TheSettings.
                return;
            }

            // Retrieve data from XML file
            _IncludesDefinitionFiles = new Dictionary<string, string>();

			// Each IncludesDefinition element maps a ForVersion string to a file name.
			// CollectPreDefinedDataTypes later looks up the integer part of the document's
			// SoftwareRevision, so a revision "32.02" needs ForVersion="32". A missing attribute
			// throws, and a repeated ForVersion makes Dictionary.Add throw.
			foreach (XmlNode ANode in TheSettings.DocumentElement.SelectNodes("IncludesDefinition"))
			{
				string FormatVersion = ANode.Attributes["ForVersion"].Value;
				string FileName = ANode.Attributes["File"].Value;

                _IncludesDefinitionFiles.Add(FormatVersion, FileName);
			}

            if (_NameCount2Catalogs != null)
            {
                return;
            }

            // Retrieve data from XML file
            _NameCount2Catalogs = new List<string>();

            // NameCount2Catalogs is optional. When it is absent the list stays empty, every module
            // counts as wrapped in CollectModulesFromL5X, and its symbols are named
            // Parent:Address:Letter. Each child's Name attribute is taken as a catalog number.
            XmlNode Node = TheSettings.DocumentElement.SelectSingleNode("NameCount2Catalogs");
            if ( Node != null )
            {
                foreach (XmlNode SubNode in Node.ChildNodes)
                {
                    _NameCount2Catalogs.Add(SubNode.Attributes["Name"].Value);
                }
            }
        }

        /// <summary>
        /// Maps the source format's elementary type names to DataTypeKind. BIT and BOOL both become
        /// Logical. Any other name, including user types and array spellings such as "DINT[10]",
        /// returns Unknown, which ResolveDataType takes as the signal to search further.
        /// </summary>
        private DataTypeKind UserTypeToSymbolTypeKind ( string SymbolTypeName )
        {
            DataTypeKind DataTypeKind = DataTypeKind.Unknown;

            switch ( SymbolTypeName )
            {
            case "BOOL":
            case "BIT":
                DataTypeKind = DataTypeKind.Logical;
            break;
            case "SINT":
                DataTypeKind = DataTypeKind.StandAloneByte;
            break;
            case "INT":
                DataTypeKind = DataTypeKind.StandAloneWord;
            break;
            case "DINT":
                DataTypeKind = DataTypeKind.StandAloneDWord;
            break;
            case "LINT":
                DataTypeKind = DataTypeKind.StandAloneLWord;
            break;
            case "REAL":
                DataTypeKind = DataTypeKind.StandAloneReal;
            break;
            case "LREAL":
                DataTypeKind = DataTypeKind.StandAloneLReal;
            break;
            case "STRING":
                DataTypeKind = DataTypeKind.StandAloneString;
            break;
            case "STRING_16":
                DataTypeKind = DataTypeKind.StandAloneString16Char;
            break;
            case "STRING_32":
                DataTypeKind = DataTypeKind.StandAloneString32Char;
            break;
            }
            return DataTypeKind;
        }

        /// <summary>
        /// Reverse of UserTypeToSymbolTypeKind for writing. Logical comes back as BOOL. The 16- and
        /// 32-character string kinds and every complex kind give an empty string, which
        /// PublishAStructure reads as "not elementary".
        /// </summary>
        private string SymbolTypeKindToUserType ( DataTypeKind SymbolTypeKind )
        {
            string TypeName = "";

            switch ( SymbolTypeKind )
            {
            case DataTypeKind.Logical:
                TypeName = "BOOL";
            break;
            case DataTypeKind.StandAloneByte:
                TypeName = "SINT";
            break;
            case DataTypeKind.StandAloneWord:
                TypeName = "INT";
            break;
            case DataTypeKind.StandAloneDWord:
                TypeName = "DINT";
            break;
            case DataTypeKind.StandAloneLWord:
                TypeName = "LINT";
            break;
            case DataTypeKind.StandAloneReal:
                TypeName = "REAL";
            break;
            case DataTypeKind.StandAloneLReal:
                TypeName = "LREAL";
            break;
            case DataTypeKind.StandAloneString:
                TypeName = "STRING";
            break;
            }

            return TypeName;
        }

        /// <summary>
        /// Converts an ExternalAccess attribute value to AccessMode. An absent or unrecognised
        /// value, including the empty string passed when the attribute is missing, gives
        /// AccessMode.No; PublishSymbols treats No as "write no ExternalAccess attribute".
        /// </summary>
        private AccessMode UserAccessToAccessMode ( string FenlevioAccess )
        {
            AccessMode AccessMode = AccessMode.No;
            switch ( FenlevioAccess )
            {
            case "None":
                AccessMode = AccessMode.InAccessible;
            break;
            case "Read Only":
                AccessMode = AccessMode.ReadOnly;
            break;
            case "Read/Write":
                AccessMode = AccessMode.ReadWrite;
            break;
            }

            return AccessMode;
        }

        /// <summary>
        /// Inverse mapping used when writing. No, ReadWrite and Unknown all become "Read/Write", so
        /// a value read as No is written back as Read/Write. Any other AccessMode, such as Default,
        /// gives an empty string.
        /// </summary>
        private string AccessModeToUserAccess ( AccessMode AccessMode )
        {
            string AccessType = "";
            switch ( AccessMode )
            {
            case AccessMode.InAccessible:
                AccessType = "None";
            break;
            case AccessMode.ReadOnly:
                AccessType = "Read Only";
            break;
            case AccessMode.No:
            case AccessMode.ReadWrite:
            case AccessMode.Unknown:
                AccessType = "Read/Write";
            break;
            }

            return AccessType;
        }

        /// <summary>
        /// Copies identity from the root element's attributes onto the link. SoftwareRevision is
        /// required, and a missing one throws. It is stored both as the "Software Version"
        /// identification property and as _RsLogixVersion, which later selects the include file and
        /// the EnableIn/EnableOut handling of add-on instructions.
        /// </summary>
        protected override bool OnFillLinkInformationInfoFromSource( object SourceContent )
        {
            XmlElement RootElement = ((L5XFile)SourceContent).Document.DocumentElement;

            string NewSoftwareVersion = RootElement.Attributes["SoftwareRevision"].Value;
            string FormerSoftwareVersion = _AssociatedLink.SpecificLinkProperties.GetIdentificationProperties("Software Version");

            // Must be computed before SetIdentificationProperties below overwrites the stored
            // version with the new one.
            _NeedToUpdatePredefinedDataType = FormerSoftwareVersion != NewSoftwareVersion;

            string NodeValue = "<Property Name=\"Software Version\" Value=\"" + NewSoftwareVersion + "\" />";
            // After the fragment is stored, the revision is parsed with the invariant culture and
            // cast to short, which drops the fraction: "32.02" gives 32. A non-numeric revision
            // throws FormatException on that line.
            _AssociatedLink.SpecificLinkProperties.SetIdentificationProperties(NodeValue);

            // Retrieve the targeted RS Logix version
            _RsLogixVersion = (short)Convert.ToDecimal(NewSoftwareVersion, System.Globalization.CultureInfo.InvariantCulture);

            // Read Controlller Owner Name
            XmlAttribute AttributeOwnerName = RootElement.Attributes["Owner"];
            // Without an Owner attribute, the manufacturer falls back to the link format's default
            // manufacturer.
            if (AttributeOwnerName == null)
            {
                _AssociatedLink.Manufacturer = _AssociatedLinkFormat.Manufacturer;
            }
            else
            {
                _AssociatedLink.Manufacturer = AttributeOwnerName.Value;
            }

            // Read source targeted RsLogix platform
            _AssociatedLink.ApplicativeID = RootElement.Attributes["SchemaRevision"].Value;

            // SchemaRevision is stored as ApplicativeID first, and a ProjectSN on the root's first
            // child replaces it further down. A TargetName, when present, becomes the link name
            // and triggers a description sync from that first child. Otherwise the connection's
            // link name is used and the description is left as it was.
            XmlAttribute TargetName = RootElement.Attributes["TargetName"];
            if ( TargetName != null )
            {
                // Only use as system name what user type, do not use PLC name in current project
                _AssociatedLink.Name = TargetName.Value;

                // Read description 
                UpdateDescriptionTo(RootElement.FirstChild,  _AssociatedLink.Comment);
            }
            else
            {
                _AssociatedLink.Name = ((L5XFormatFileConnection)_ConnectionInfo).ConnectionLinkName;
            }

            // FirstChild must be an element node here, because a text or comment node has no
            // attribute collection and this access would throw. Its ProjectSN, when present,
            // overrides the SchemaRevision stored above.
            XmlAttribute ProjectSN = RootElement.FirstChild.Attributes["ProjectSN"];
            if ( ProjectSN != null )
            {
                _AssociatedLink.ApplicativeID = ProjectSN.Value;
            }

            return true;
        }

        /// <summary>
        /// Order matters. The predefined pass adds only keys not yet present, user types then
        /// replace any entry of the same name, module-defined structures fill the remaining gaps,
        /// and add-on instructions replace again. So a name defined both as a module structure and
        /// as a user type loads as the user type, and an add-on instruction of that name beats
        /// both.
        /// </summary>
        protected override bool CollectSourceDataTypes( object SourceContent )
        {
            // Retrieve the xml document to process
            XmlDocument TheXmlDocument = ((L5XFile)SourceContent).Document;

            // Retrieve all structure tags
			_AllStructureNodes = TheXmlDocument.GetElementsByTagName("Structure");

            _AllStructureMemberNodes = TheXmlDocument.GetElementsByTagName("StructureMember");

            CollectPreDefinedDataTypes();

            CollectUserDataTypes(SourceContent);

            CollectModuleDefinedDataTypes(SourceContent);

            CollectAddOnInstructionDataTypes(SourceContent);

            return true;
        }

        /// <summary>
        /// Classifies a Structure or StructureMember node by the name of its immediate parent.
        /// Module, AddOnInstructionDefinition or Tag give that section. Anything else, including a
        /// missing parent, gives Unknown, which the collectors treat as module-defined.
        /// </summary>
        private L5XFile.SectionType GetSectionType(XmlNode TheXmlNode)
        {
			L5XFile.SectionType SectionType = L5XFile.SectionType.Unknown;
			XmlNode ParentNode = TheXmlNode.ParentNode;

			if (ParentNode != null)
			{
				switch (ParentNode.Name)
				{
				case "Module":
					SectionType = L5XFile.SectionType.Module;
					break;

				case "AddOnInstructionDefinition":
					SectionType = L5XFile.SectionType.AddOnInstructionDefinition;
					break;

                case "Tag":
					SectionType = L5XFile.SectionType.Tag;
					break;
				}
			}

			return SectionType;
		}

        /// <summary>
		/// Collect all Structure data types from I/O type defined in module
		/// </summary>
        protected bool CollectPreDefinedDataTypes()
        {
            // pre defined structures
            foreach ( XmlNode Node in _AllStructureNodes)
            {
                // Only nodes whose parent GetSectionType recognises count as predefined here;
                // Unknown ones are left for CollectModuleDefinedDataTypes. For repeated DataType
                // names the first node seen is kept, because entries are added only when the key
                // is absent.
                if(GetSectionType(Node) != L5XFile.SectionType.Unknown)
                {
                    string DataType = Node.Attributes["DataType"].Value;

				    SourceDataTypeElement SourceParameters = new SourceDataTypeElement();
				    SourceParameters.ResolvingKey = DataType;
				    SourceParameters.SourceLocation = Node;
				    SourceParameters.KindOfDataType = OriginOfDataType.PreDefinedStructure;

				    if (_DataTypesToProcess.ContainsKey(SourceParameters.ResolvingKey) == false)
				    {
					    _DataTypesToProcess.Add(SourceParameters.ResolvingKey, SourceParameters);
				    }
			    }
            }

            // pre defined structures
            foreach ( XmlNode Node in _AllStructureMemberNodes)
            {
                if(GetSectionType(Node) != L5XFile.SectionType.Unknown)
                {
                    string DataType = Node.Attributes["DataType"].Value;

				    SourceDataTypeElement SourceParameters = new SourceDataTypeElement();
				    SourceParameters.ResolvingKey = DataType;
				    SourceParameters.SourceLocation = Node;
				    SourceParameters.KindOfDataType = OriginOfDataType.PreDefinedStructure;

				    if (_DataTypesToProcess.ContainsKey(SourceParameters.ResolvingKey) == false)
				    {
					    _DataTypesToProcess.Add(SourceParameters.ResolvingKey, SourceParameters);
				    }
			    }
            }

            // Access to correct xml file
	        string IncludesDefinitionFileString = string.Empty;

            // The include file is chosen by the integer version: _RsLogixVersion 32 looks up key
            // "32". A version absent from the settings returns false after recording the error,
            // and a mapped but missing file is reported as FileNotFound through
            // ManageReadInteruptedOnReadError. _IncludesDefinitionFiles must already be filled by
            // OnGetSpecificModulesettings, or this lookup throws.
            if ( _IncludesDefinitionFiles.TryGetValue(_RsLogixVersion.ToString(), out IncludesDefinitionFileString))
            {
				IncludesDefinitionFileString = Path.Combine(SymbolsSharingManager.ModuleFolder, IncludesDefinitionFileString);
           
				if ( File.Exists(IncludesDefinitionFileString) == false )
				{
                    ManageReadInteruptedOnReadError("Missing Module file " + IncludesDefinitionFileString, ErrorCodes.FileNotFound, DataExchangeErrorCode.SymbolDefinition);
					return false;
				}

                XmlDocument IncludesDefinitionFile = new XmlDocument();
                IncludesDefinitionFile.Load(IncludesDefinitionFileString);

				// Array types from the include file are registered as PreDefinedArray.
				// LoadSourceDataTypes skips that kind, so each array is built only when
				// ResolveDataType first meets its name. During an update, the already loaded type
				// with the same ID is attached as CorrespondingLoadedType.
				foreach(XmlNode Node in IncludesDefinitionFile.DocumentElement.SelectNodes("ArrayDataTypes/DataType"))
				{
					string DataType = Node.Attributes["Name"].Value;
                    string Signature = Node.Attributes["Signature"].Value;

					SourceDataTypeElement SourceParameters = new SourceDataTypeElement();
					SourceParameters.ResolvingKey = DataType;
					SourceParameters.KindOfDataType = OriginOfDataType.PreDefinedArray;
					SourceParameters.SourceLocation = Node;
					SourceParameters.Signature = Signature;

					if ( _IsInUpdate )
					{
						SourceParameters.CorrespondingLoadedType = _AssociatedLink.GetDataTypeByID(SourceParameters.ResolvingKey);
					}

					if (_DataTypesToProcess.ContainsKey(SourceParameters.ResolvingKey) == false)
					{
						_DataTypesToProcess.Add(SourceParameters.ResolvingKey, SourceParameters);
					}
				}

				// Structure entries point SourceLocation at the Members child, because
				// LoadAStructureDataType and UpdatePreDefinedStructureDataType walk the children
				// of SourceLocation as members. Names already present are kept, so a Structure
				// found in the document takes precedence over an include-file entry of the same
				// name.
				foreach(XmlNode Node in IncludesDefinitionFile.DocumentElement.SelectNodes("StructureDataTypes/DataType"))
				{
					string DataType = Node.Attributes["Name"].Value;
                    string Signature = Node.Attributes["Signature"].Value;

					SourceDataTypeElement SourceParameters = new SourceDataTypeElement();
					SourceParameters.ResolvingKey = DataType;
					SourceParameters.KindOfDataType = OriginOfDataType.PreDefinedStructure;
					SourceParameters.SourceLocation = Node.SelectSingleNode("Members");
					SourceParameters.Signature = Signature;

					if ( _IsInUpdate )
					{
						SourceParameters.CorrespondingLoadedType = _AssociatedLink.GetDataTypeByID(SourceParameters.ResolvingKey);
					}

					if (_DataTypesToProcess .ContainsKey(SourceParameters.ResolvingKey) == false)
					{
						_DataTypesToProcess.Add(SourceParameters.ResolvingKey, SourceParameters);
					}
				}

                IncludesDefinitionFile = null;

                return true;
            }
            else
            {
                string ErrorMessage = "RSLogix Version Not Supported";
                LogHelper.Error(ErrorMessage + " for " + _ConnectionInfo.IdentifierName + ": version found =" + _RsLogixVersion.ToString());
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileAccess, ErrorMessage);
                RaiseError(ErrorCodes.FileAccess, ErrorMessage + " for " + _ConnectionInfo.IdentifierName);
                return false;
            }
        }

		/// <summary>
		/// Collect all user defined data types in FenleVio device
		/// </summary>
        protected bool CollectUserDataTypes( object SourceContent )
        {
			// User types come only from Controller/DataTypes. Without that section the method
			// returns false and adds nothing.
			XmlNode TheUserDataTypeSectionNode = ((L5XFile)SourceContent).Document.DocumentElement.SelectSingleNode("/RSLogix5000Content/Controller/DataTypes");

            if ( TheUserDataTypeSectionNode == null )
            {
                return false;
            }

            foreach ( XmlNode ANode in TheUserDataTypeSectionNode.ChildNodes )
            {
                // A child without a Name cannot be keyed, so it is logged with its XPath and
                // skipped, and the pass continues.
                XmlAttribute AttributeName = ANode.Attributes["Name"];
                if ( AttributeName == null )
                {
                    string ErrorMessage = "Unamed data type found at " + JaldeMex.SymbolSharing.Utility.XmlUtiliies.GetXPathOfNode(ANode);
                    LogHelper.Error(ErrorMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SymbolChildDuplicateName, ErrorMessage);
                    continue;
                }

                SourceDataTypeElement SourceParameters = new SourceDataTypeElement();
                SourceParameters.ResolvingKey = AttributeName.Value;
                SourceParameters.SourceLocation = ANode;
                SourceParameters.KindOfDataType = OriginOfDataType.UserDefined;

                // A user type replaces any predefined entry of the same name collected earlier, so
                // the document's own definition is the one that gets loaded.
                if(_DataTypesToProcess.ContainsKey(SourceParameters.ResolvingKey) == true )
                {
                    _DataTypesToProcess.Remove(SourceParameters.ResolvingKey);
                }
                _DataTypesToProcess .Add (SourceParameters.ResolvingKey, SourceParameters);
            }

            return true;
        }

		/// <summary>
		/// Collect all user defined data types in Library data types
		/// </summary>
        private bool CollectModuleDefinedDataTypes( object SourceContent )
        {
            // Structures
            foreach ( XmlNode Node in _AllStructureNodes)
            {
                // Complement of CollectPreDefinedDataTypes. It reads the same shared node lists
                // but takes only nodes whose parent GetSectionType does not recognise, adding each
                // as ModuleDefined when the name is not yet known. LoadSourceDataTypes skips this
                // kind, so these types load on demand through ResolveDataType.
                if(GetSectionType(Node) == L5XFile.SectionType.Unknown)
                {
                    string DataType = Node.Attributes["DataType"].Value;

				    SourceDataTypeElement SourceParameters = new SourceDataTypeElement();
				    SourceParameters.ResolvingKey = DataType;
				    SourceParameters.SourceLocation = Node;
				    SourceParameters.KindOfDataType = OriginOfDataType.ModuleDefined;

				    if (_DataTypesToProcess.ContainsKey(SourceParameters.ResolvingKey) == false)
				    {
					    _DataTypesToProcess.Add(SourceParameters.ResolvingKey, SourceParameters);
				    }
			    }
            }

            // Members
            foreach ( XmlNode Node in _AllStructureMemberNodes)
            {
                if(GetSectionType(Node) == L5XFile.SectionType.Unknown)
                {
                    string DataType = Node.Attributes["DataType"].Value;

				    SourceDataTypeElement SourceParameters = new SourceDataTypeElement();
				    SourceParameters.ResolvingKey = DataType;
				    SourceParameters.SourceLocation = Node;
				    SourceParameters.KindOfDataType = OriginOfDataType.ModuleDefined;

				    if (_DataTypesToProcess.ContainsKey(SourceParameters.ResolvingKey) == false)
				    {
					    _DataTypesToProcess.Add(SourceParameters.ResolvingKey, SourceParameters);
				    }
			    }
            }

            return true;
        }

		/// <summary>
		/// Collect all Instruction data type in FenleVio device
		/// </summary>
        private bool CollectAddOnInstructionDataTypes( object SourceContent )
        {
			// Each AddOnInstructionDefinition becomes an AddOnInstructionDefined entry keyed by
			// its Name, which must exist, and replaces any earlier entry of that name.
			foreach ( XmlNode ANode in ((L5XFile)SourceContent).Document.DocumentElement.SelectNodes("/RSLogix5000Content/Controller/AddOnInstructionDefinitions/AddOnInstructionDefinition") )
			{
                string Name = ANode.Attributes["Name"].Value;

                SourceDataTypeElement FutureDataTypeInfo = new SourceDataTypeElement();
                FutureDataTypeInfo.ResolvingKey = Name;
                FutureDataTypeInfo.SourceLocation = ANode;
                FutureDataTypeInfo.KindOfDataType = OriginOfDataType.AddOnInstructionDefined;

                if (_DataTypesToProcess.ContainsKey(FutureDataTypeInfo.ResolvingKey) == true)
                {
                    _DataTypesToProcess.Remove(FutureDataTypeInfo.ResolvingKey);
                }

                _DataTypesToProcess.Add(FutureDataTypeInfo.ResolvingKey, FutureDataTypeInfo);
            }

            return true;
        }

        /// <summary>
        /// Group objects are created only when _CreatesGroups is true. Otherwise the group fields
        /// keep their previous value, which is null on a fresh instance, and types are created
        /// without a group.
        /// </summary>
        protected override bool LoadSourceDataTypes( object SourceContent )
        {
            bool Result = true;

            if ( _CreatesGroups == true )
            {
                _PreDefinedDataTypesGroup = new DataTypesGroup(_AssociatedLink, null, "L5XPredefTypes", "Predefined");
                _PreDefinedDataTypesGroup.Origin = OriginType.DynamicallyDefined;

                _ModuleDefinedDataTypeGroup = new DataTypesGroup(_AssociatedLink, null, "L5XModuleTypes", "ModuleDefined");
                _ModuleDefinedDataTypeGroup.Origin = OriginType.DynamicallyDefined;
            }

            // The values are copied to a list first. Loading a type can add to _DataTypesToProcess
            // through GenerateOnTheFlyArray or remove from it when a user type fails, and changing
            // a Dictionary while enumerating it throws.
            List<SourceDataTypeElement> DataTypeList = new List<SourceDataTypeElement>(_DataTypesToProcess.Values);

            // Load all Module and AOI defined data types
            foreach ( SourceDataTypeElement ASource in  DataTypeList)
            {
				// ModuleDefined and PreDefinedArray entries are skipped here and built only if
				// something references them, so unreferenced module structures and arrays never
				// enter the link. Entries already marked Done by an earlier on-demand load are
				// skipped too.
				if (ASource.Done == false && (ASource.KindOfDataType != OriginOfDataType.Unknown &&
                     ASource.KindOfDataType != OriginOfDataType.ModuleDefined &&
                     ASource.KindOfDataType != OriginOfDataType.PreDefinedArray))
                {
                    Result &= LoadASourceDataType(ASource);
                }
            }

            DataTypeList.Clear();
            DataTypeList = null;

            return Result;
        }

		//
		// Read current L5K file
        //
		private bool LoadASourceDataType(SourceDataTypeElement TheFutureDataType)
        {
            // Done is set before dispatching, so a type reached again through ResolveDataType
            // while it is still loading, for example through a member that refers back to it, is
            // not loaded a second time.
            TheFutureDataType.Done = true;

			try
			{
				// Each case returns its loader's result. A kind not listed here, such as Unknown,
				// falls through to return true without creating anything, and
				// CorrespondingLoadedType stays null.
				switch (TheFutureDataType.KindOfDataType)
				{
					// Defined in modules
					case OriginOfDataType.PreDefinedStructure:
						return LoadAStructureDataType(TheFutureDataType, _PreDefinedDataTypesGroup);

					case OriginOfDataType.PreDefinedArray:
						return LoadASourcePreDefinedArrayDataType(TheFutureDataType);

					// Defined in "DataTypes" section
					case OriginOfDataType.UserDefined:
						return LoadASourceUserDataType(TheFutureDataType);

					// Defined Structures in controller
					case OriginOfDataType.ModuleDefined:
						return LoadAStructureDataType(TheFutureDataType, _ModuleDefinedDataTypeGroup);

					case OriginOfDataType.AddOnInstructionDefined:
						return LoadAddOnInstructionDataType(TheFutureDataType);
				}
			}
			catch (Exception Ex)
			{
				// Exceptions recognised as internal or engine exceptions become a data error for
				// this type, and the method then returns true. Anything else is rethrown with its
				// stack intact.
				if ( IsInternalException(Ex) == true || IsEngineException(Ex))
				{
					string AMessage = _ModuleName + " DataType " + TheFutureDataType.ResolvingKey + ": invalid data";
					LogHelper.Error(AMessage, Ex);
					_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SymbolChildDuplicateName, AMessage);
					RaiseError(ErrorCodes.ImportedDataCheck, AMessage);
				}
				else
				{
					throw;
				}
			}

			return true ;
         }

		//
		// Read predefined array data types
        //
        private bool LoadASourcePreDefinedArrayDataType(SourceDataTypeElement TheFutureDataType)
        {
            // SourceLocation here is the include file's DataType node: its Type attribute names
            // the element type, and its Dimension children give the sizes.
            XmlNode ArrayNode = TheFutureDataType.SourceLocation;
            // Create a data type as array
            ArrayDataType ArrayType = new ArrayDataType(_AssociatedLink, _PreDefinedDataTypesGroup, TheFutureDataType.ResolvingKey);
            ArrayType.Signature = TheFutureDataType.Signature;
            TheFutureDataType.CorrespondingLoadedType = ArrayType;

            ArrayType.Origin = OriginType.Imported;

            // Read data type
			string ArrayElementTypeName = ArrayNode.Attributes["Type"].Value;

            DataTypeKind DataTypeKind;
            DataTypeBase ComplexDataType;

            if (ResolveDataType(ArrayElementTypeName, _PreDefinedDataTypesGroup, out DataTypeKind, out ComplexDataType) == true)
            {
				// Throughout this class, kinds ordered at or below NotDefined are treated as
				// elementary; above it, the resolved complex type is attached instead. The 16- and
				// 32-character string kinds are stored as StandAloneString with their specific
				// length and shown as STRING.
				if (DataTypeKind <= DataTypeKind.NotDefined)
                {
					ArrayType.DataTypeKind = DataTypeKind;
					ArrayType.UserVisibleTypeName = ArrayElementTypeName;

                    switch (DataTypeKind)
					{
						case DataTypeKind.StandAloneString:
							ArrayType.StringLength = L5XFile.DefaultStringLength;
							break;

						case DataTypeKind.StandAloneString16Char:
							ArrayType.DataTypeKind = DataTypeKind.StandAloneString;
							ArrayType.StringLength = L5XFile.String16Length;
							ArrayType.UserVisibleTypeName = "STRING";
							break;
					
						case DataTypeKind.StandAloneString32Char:
							ArrayType.DataTypeKind = DataTypeKind.StandAloneString;
							ArrayType.StringLength = L5XFile.String32Length;
							ArrayType.UserVisibleTypeName = "STRING";
							break;
					}
                }
                else
                {
					ArrayType.AttachedType = ComplexDataType;
				}

				if (ArrayType.Origin == OriginType.DynamicallyDefined)
				{
					ArrayType.UserVisibleTypeName = ArrayElementTypeName;
				}
			}

            // Array dimensions
            foreach ( XmlNode SubNode in  ArrayNode.SelectNodes("Dimension"))
            {
                // One ArrayDimension is created per Dimension child, so dimension order follows
                // document order. A missing or non-numeric Value leaves that dimension's Size at
                // whatever ArrayDimension starts with.
                var ArrayDimension = new ArrayDimension(ArrayType);

                int Value;
                XmlAttribute Dimension = SubNode.Attributes["Value"];
                if ( Dimension != null)
                {
                    if ( int.TryParse(Dimension.Value, out Value) == true)
                    {
                        ArrayDimension.Size =  Value;
                    }
                }
            }

            return true;
        }

		//
		// Read current L5K file to load structures
        //
        private bool LoadAStructureDataType(SourceDataTypeElement TheFutureDataType, DataTypesGroup InDataTypesGroup)
        {
            // SourceLocation is a node whose child elements are members: either a Structure node
            // from the document or the Members node of an include-file entry. Each member must
            // carry Name. The type name comes from DataType for value and structure members, from
            // DataType plus "[Dimensions]" for arrays, and from Type for anything else. Members
            // whose type cannot be resolved are skipped.
            XmlNode TheStructureNode = TheFutureDataType.SourceLocation;
            // Create a data type as structure
            string AmbiguityDetectionName = Utilities.MakeItemNameIECCompatibleName(TheFutureDataType.ResolvingKey);
            StructureDataType TheStructure = new StructureDataType(_AssociatedLink, InDataTypesGroup, TheFutureDataType.ResolvingKey, AmbiguityDetectionName);
            TheStructure.Signature = TheFutureDataType.Signature;
            TheFutureDataType.CorrespondingLoadedType = TheStructure;

            TheStructure.Origin = OriginType.Imported;

            // Read the members
            foreach(XmlNode MemberNode in TheStructureNode.ChildNodes)
			{
				// Get base attribute of the member
				string Name = MemberNode.Attributes["Name"].Value;
				string DataType = string.Empty;

				// Access to data type
				switch(MemberNode.Name)
				{
				case "DataValueMember":
				case "StructureMember":
					// Access to the associated structure data type name
 					DataType = MemberNode.Attributes["DataType"].Value;
					break;

				case "ArrayMember":
					// Access to the associated array data type name
 					DataType = MemberNode.Attributes["DataType"].Value;

					// Add dimension
					string Dimensions = MemberNode.Attributes["Dimensions"].Value;
					// Appending the dimensions gives a name like "SINT[8]", which ResolveDataType
					// splits back into base type and size and turns into an on-the-fly array type.
					DataType += "[" + Dimensions + "]";
					break;

				default:
 					DataType = MemberNode.Attributes["Type"].Value;
					break;
				}

                DataTypeKind DataTypeKind;
                DataTypeBase ComplexDataType;

                // Member types resolve within InDataTypesGroup, so arrays generated on the fly for
                // these members are created in the same group as the structure.
                if (ResolveDataType(DataType, InDataTypesGroup, out DataTypeKind, out ComplexDataType) == true)
                {
                    Field Field = new Field(TheStructure.Fields, null, Name);

                    if ( DataTypeKind <= DataTypeKind.NotDefined)
					{
						Field.DataTypeKind = DataTypeKind;
						Field.UserVisibleTypeName = DataType;

                        switch (DataTypeKind)
						{
						case DataTypeKind.StandAloneString:
							Field.StringLength = L5XFile.DefaultStringLength;
							break;

                        case DataTypeKind.StandAloneString16Char:
							Field.DataTypeKind = DataTypeKind.StandAloneString;
							Field.StringLength = L5XFile.String16Length;
                            Field.UserVisibleTypeName = "STRING";
							break;
						
						case DataTypeKind.StandAloneString32Char:
							Field.DataTypeKind = DataTypeKind.StandAloneString;
							Field.StringLength = L5XFile.String32Length;
                            Field.UserVisibleTypeName = "STRING";
							break;
						}
					}
					else
					{
						Field.AttachedType = ComplexDataType;

						if ( Field.DataTypeKind == DataTypeKind.StandAloneArray && ((ArrayDataType)Field.AttachedType).Origin == OriginType.DynamicallyDefined)
						{
							 Field.UserVisibleTypeName = DataType;
						}
					}
						// Module structure members get AccessMode.Default. Their address is "."
						// plus the field name, which UpdateSubSymbolAddress appends to the owning
						// symbol's address.
						Field.Access = AccessMode.Default;
					Field.Address.UnlocatedAddress.Name = "." + Field.Name;
                }
            }
            return true;
        }

        private bool LoadAStructureDataType(XmlNode TheMemberNode )
        {
            return true;
        }

		//
		// Read current L5K file for user define data type
        //
		private bool LoadASourceUserDataType(SourceDataTypeElement TheFutureDataType)
        {
            // Done marks the entry as processed even if loading fails. The whole body is guarded:
            // any exception removes the entry from _DataTypesToProcess and returns false, so later
            // lookups of the name fall through to the not-found path in ResolveDataType.
            TheFutureDataType.Done = true;

			try
			{
				// Access to current data type name
				string TypeName = TheFutureDataType.SourceLocation.Attributes["Name"].Value;

				// Access to data type family
				string DataTypeFamily = string.Empty;
                string OwnerName = string.Empty;

                XmlAttribute FamilyGet = TheFutureDataType.SourceLocation.Attributes["Family"];
                if (FamilyGet != null)
                {
                    DataTypeFamily = FamilyGet.Value;
                }

                // Only types with Class="User" are built. Any other class returns false without
                // creating a type, so CorrespondingLoadedType stays null and ResolveDataType
                // reports the name as not found. A missing Class attribute throws and is handled
                // by the catch below.
                if (TheFutureDataType.SourceLocation.Attributes["Class"].Value != "User")
                {
                    return false;
                }

				// Create the future data type
                string AmbiguityDetectionName = Utilities.MakeItemNameIECCompatibleName(TheFutureDataType.ResolvingKey);

                // Manage non structure data type as described in third edition of IEC 61131-3
				if(DataTypeFamily == "StringFamily")
				{
                    // Types in StringFamily are created as a named string type instead of a
                    // structure. The length comes from the DATA member's Dimension through
                    // GetCustomStringSize: a DATA member with Dimension="40" gives StringLength
                    // 40.
                    NamedBasicDataType TheCustomStringType = new NamedBasicDataType(_AssociatedLink, null, TheFutureDataType.ResolvingKey, AmbiguityDetectionName);
                    TheCustomStringType.OverridenType = DataTypeKind.StandAloneString;
                    TheCustomStringType.Origin = OriginType.UserDefined;

                    SetDescriptionTo(TheFutureDataType.SourceLocation, TheCustomStringType.Comment);
                    TheCustomStringType.StringLength = GetCustomStringSize(TheFutureDataType.SourceLocation);

                    TheFutureDataType.CorrespondingLoadedType = TheCustomStringType;

					return true;
				}

                // To be sure to handle only structures
                StructureDataType TheStructure = new StructureDataType(_AssociatedLink, null, TheFutureDataType.ResolvingKey, AmbiguityDetectionName);
                TheFutureDataType.CorrespondingLoadedType = TheStructure;

                SetDescriptionTo(TheFutureDataType.SourceLocation, TheStructure.Comment);

				// Read all members
				string Name = string.Empty;
				string DataType = string.Empty;
                bool Hidden = false;
                AccessMode AccessMode;
                uint FieldOrder = 0;

				// Read the members nodes
				foreach (XmlNode MemberNode in TheFutureDataType.SourceLocation.SelectSingleNode("Members").ChildNodes)
				{
					// Members is required; if it is absent, SelectSingleNode returns null and the
					// catch drops the whole type. Every member needs a Hidden attribute. Hidden
					// members are skipped and do not advance FieldOrder, so visible fields get
					// consecutive orders 0, 1, 2 in document order.
					bool.TryParse(MemberNode.Attributes["Hidden"].Value, out Hidden);
					if (Hidden == false)
					{
						// Read base attributes of current member node
						Name = MemberNode.Attributes["Name"].Value;
						DataType = MemberNode.Attributes["DataType"].Value;
                        AccessMode = GetAccessMode(MemberNode);

						// An array ?
						int Dimension;
						IsArray(MemberNode, "Dimension", out Dimension);
						// A Dimension above zero turns the member into an array name: DINT with
						// Dimension 10 becomes "DINT[10]", which ResolveDataType builds as a
						// one-dimensional array.
						if (Dimension > 0)
						{
							DataType += "[" + Dimension.ToString() + "]";
						}

                        DataTypeKind DataTypeKind;
                        DataTypeBase ComplexDataType;

                        // User structure members resolve with no group, so any array generated for
                        // them is created at link level. A member whose type cannot be resolved is
                        // skipped, and FieldOrder does not advance for it.
                        if (ResolveDataType(DataType, null, out DataTypeKind, out ComplexDataType) == true)
                        {
                            Field Field = new Field(TheStructure.Fields, null, Name);
                            if (DataTypeKind <= DataTypeKind.NotDefined)
                            {
                                Field.DataTypeKind = DataTypeKind;
                                Field.UserVisibleTypeName = DataType;

                                switch (DataTypeKind)
                                {
                                case DataTypeKind.StandAloneString:
                                    Field.StringLength = L5XFile.DefaultStringLength;
                                    break;

                                case DataTypeKind.StandAloneString16Char:
                                    Field.DataTypeKind = DataTypeKind.StandAloneString;
                                    Field.StringLength = L5XFile.String16Length;
                                    Field.UserVisibleTypeName = "STRING";
                                    break;

                                case DataTypeKind.StandAloneString32Char:
                                    Field.DataTypeKind = DataTypeKind.StandAloneString;
                                    Field.StringLength = L5XFile.String32Length;
                                    Field.UserVisibleTypeName = "STRING";
                                    break;
                                }
                            }
                            else
                            {
                                Field.AttachedType = ComplexDataType;
                                if (Field.DataTypeKind == DataTypeKind.StandAloneArray && ((ArrayDataType)Field.AttachedType).Origin == OriginType.DynamicallyDefined)
                                {
                                    Field.UserVisibleTypeName = DataType;
                                }
                            }

                            // User structure members keep the ExternalAccess read from the node,
                            // and their order counts only visible members whose type resolved.
                            Field.Access = AccessMode;
                            Field.FieldOrder = FieldOrder++;

                            SetDescriptionTo(MemberNode, Field.Comment);

                            Field.Address.UnlocatedAddress.Name = "." + Field.Name;
                        }
                    }
				}
			}
			catch
			{
				_DataTypesToProcess.Remove(TheFutureDataType.ResolvingKey);
				return false;
			}

            return true;
        }

        /// <summary>
        /// Get the custum string size
        /// </summary>
        public int GetCustomStringSize( XmlNode TheXmlNode )
        {
            // Returns -1 when there is no member named DATA or it has no Dimension attribute. A
            // Dimension that does not parse gives 0, because int.TryParse writes 0 on failure.
            int Result = -1;

            // String Dimension
            XmlNode DataNode = TheXmlNode.SelectSingleNode ("Members/Member[@Name='DATA']");
            if ( DataNode != null )
            {
                XmlAttribute DimensionNode = DataNode.Attributes["Dimension"];
                if ( DimensionNode != null)
                {
                    int.TryParse(DimensionNode.Value, out Result);
                }
            }

            return Result;
        }

        /// <summary>
        /// Load an add-on instruction as a function block data type
        /// </summary>
        private bool LoadAddOnInstructionDataType(SourceDataTypeElement TheFutureDataType)
        {
            // Builds a function block from an AddOnInstructionDefinition node. Parameters with
            // Usage "Input" become input fields, every other usage becomes an output field, and
            // LocalTags become inaccessible entries of Parameters. The Parameters child is
            // required. Parameters and local tags whose types do not resolve are skipped.
            XmlNode TheInstructionNode = TheFutureDataType.SourceLocation;
            string AmbiguityDetectionName = Utilities.MakeItemNameIECCompatibleName(TheFutureDataType.ResolvingKey);
            FunctionBlockDataType TheFunctionBlock = new FunctionBlockDataType(_AssociatedLink, null, TheFutureDataType.ResolvingKey, AmbiguityDetectionName);

            SetDescriptionTo(TheInstructionNode, TheFunctionBlock.Comment);
            TheFutureDataType.CorrespondingLoadedType = TheFunctionBlock;

            // Hidden pins for new version
            if (_RsLogixVersion == 16)
            {
                // EnableIn and EnableOut are added as BOOL pins, ahead of the declared parameters,
                // only when the integer version is exactly 16. UpdateAddOnInstructionDataType
                // applies the same rule, so loads and updates give the same pins.
                Field EnableInField = new Field(TheFunctionBlock.InputFields, null, "EnableIn");
                EnableInField.DataTypeKind = DataTypeKind.Logical;

                Field EnableOutField = new Field(TheFunctionBlock.OutputFields, null, "EnableOut");
                EnableOutField.DataTypeKind = DataTypeKind.Logical;
            }

            // Parameters
            foreach (XmlNode AParameter in TheInstructionNode.SelectSingleNode("Parameters").ChildNodes)
            {
                string ParameterName = AParameter.Attributes["Name"].Value;
                string ParameterTypeName = AParameter.Attributes["DataType"].Value;
                string Usage = AParameter.Attributes["Usage"].Value;

                // ExternalAccess is optional. Without it, the empty string maps to AccessMode.No
                // through UserAccessToAccessMode.
                XmlAttribute AccessAttribute = AParameter.Attributes["ExternalAccess"];
                string ExternalAccess = string.Empty;
                if (AccessAttribute != null)
                {
                    ExternalAccess = AccessAttribute.Value;
                }

                DataTypeKind DataTypeKind;
                DataTypeBase ComplexDataType;

                if (ResolveDataType(ParameterTypeName, null, out DataTypeKind, out ComplexDataType) == true)
                {
                    Field Field;
                    // Usage is compared exactly with "Input"; Output, InOut or any other value
                    // goes to OutputFields.
                    if (Usage == "Input")
                    {
                        Field = new Field(TheFunctionBlock.InputFields, null, ParameterName);
                    }
                    else
                    {
                        Field = new Field(TheFunctionBlock.OutputFields, null, ParameterName);
                    }

                    if (DataTypeKind <= DataTypeKind.NotDefined)
                    {
                        Field.DataTypeKind = DataTypeKind;
                        if (DataTypeKind == DataTypeKind.StandAloneString)
                        {
                            Field.StringLength = L5XFile.DefaultStringLength;
                        }
                        Field.UserVisibleTypeName = ParameterTypeName;
                    }
                    else
                    {
                        Field.AttachedType = ComplexDataType;
                        if (Field.DataTypeKind == DataTypeKind.StandAloneArray && ComplexDataType.Origin == OriginType.DynamicallyDefined)
                        {
                            Field.UserVisibleTypeName = ParameterTypeName;
                        }
                    }

                    Field.Access = UserAccessToAccessMode(ExternalAccess);
                    SetDescriptionTo(AParameter, Field.Comment);
                }
            }

            // Local tags
            foreach (XmlNode ALocalTag in TheInstructionNode.SelectNodes("LocalTags/node()"))
            {
                // Local tags are stored in Parameters with AccessMode.InAccessible. They get the
                // same string-length handling as structure members, including turning 16- and
                // 32-character strings into STRING.
                string LocalTagName = ALocalTag.Attributes["Name"].Value;
                string LocalTagTypeName = ALocalTag.Attributes["DataType"].Value;

                DataTypeKind DataTypeKind;
                DataTypeBase ComplexDataType;

                if (ResolveDataType(LocalTagTypeName, null, out DataTypeKind, out ComplexDataType) == true)
                {
                    Field Field = new Field(TheFunctionBlock.Parameters, null, LocalTagName);

                    if (DataTypeKind <= DataTypeKind.NotDefined)
                    {
                        Field.DataTypeKind = DataTypeKind;
                        Field.UserVisibleTypeName = LocalTagTypeName;

                        switch (DataTypeKind)
                        {
                        case DataTypeKind.StandAloneString:
                            Field.StringLength = L5XFile.DefaultStringLength;
                            break;

                        case DataTypeKind.StandAloneString16Char:
                            Field.DataTypeKind = DataTypeKind.StandAloneString;
                            Field.StringLength = L5XFile.String16Length;
                            Field.UserVisibleTypeName = "STRING";
                            break;

                        case DataTypeKind.StandAloneString32Char:
                            Field.DataTypeKind = DataTypeKind.StandAloneString;
                            Field.StringLength = L5XFile.String32Length;
                            Field.UserVisibleTypeName = "STRING";
                            break;
                        }
                    }
                    else
                    {
                        Field.AttachedType = ComplexDataType;
                        if (Field.DataTypeKind == DataTypeKind.StandAloneArray && ComplexDataType.Origin == OriginType.DynamicallyDefined)
                        {
                            Field.UserVisibleTypeName = LocalTagTypeName;
                        }
                    }

                    Field.Access = AccessMode.InAccessible;
                    SetDescriptionTo(ALocalTag, Field.Comment);
                }
            }

            return true;
        }

        /// <summary>
        /// Read the external access of a node
        /// </summary>
        private AccessMode GetAccessMode(XmlNode node)
        {
            // Returns AccessMode.No when the node has no ExternalAccess attribute, so an absent
            // attribute and an unrecognised value give the same result.
            XmlAttribute AccessAttribute = node.Attributes["ExternalAccess"];
            if (AccessAttribute != null)
            {
                return UserAccessToAccessMode(AccessAttribute.Value);
            }

            return AccessMode.No;
        }

		/// <summary>
		/// Read descriptions 
		/// </summary>
        private Dictionary<string, string> GetDescription(XmlNode TheXmlNode)
        {
            // Returns null when the node has no Description child, and otherwise a dictionary that
            // may be empty. A bare CDATA child is stored under the current _Language. A localized
            // child uses its Lang attribute and its first child's text, and text containing '$' is
            // expanded by L5XFile.ExpendDescription. Two entries for the same language make
            // Dictionary.Add throw.
            Dictionary<string, string> ListOfDescriptionPerLanguage = null;

            XmlNode DescriptionNode = TheXmlNode.SelectSingleNode("Description");

            if(DescriptionNode != null )
            {
                ListOfDescriptionPerLanguage = new Dictionary<string, string>();

				foreach ( XmlNode SubNode in  DescriptionNode.ChildNodes)
				{
                    if ( SubNode.NodeType == XmlNodeType.CDATA)
                    {
                        ListOfDescriptionPerLanguage.Add(_Language, SubNode.InnerText);
                    }
                    else
                    {
					    string Language = SubNode.Attributes["Lang"].Value;
                        string Description = SubNode.FirstChild.InnerText;

                        if(Description.Contains("$")==true)
                        {
                            Description = L5XFile.ExpendDescription(Description);
                        }

                        ListOfDescriptionPerLanguage.Add(Language, Description);
                    }
				}
            }

            return ListOfDescriptionPerLanguage;
        }

        /// <summary>
        /// Adds every language found in the node's Description to the target string. It only adds,
        /// so existing languages that are not in the source are kept; UpdateDescriptionTo is the
        /// variant that also removes them.
        /// </summary>
        private void SetDescriptionTo(XmlNode TheXmlNode, MultiLanguageString MultiLanguageString)
        {
            Dictionary<string, string> ListOfDescriptionPerLanguage = GetDescription(TheXmlNode);

            if (ListOfDescriptionPerLanguage != null)
            {
                foreach(KeyValuePair<string, string> ADescription in ListOfDescriptionPerLanguage)
                {
                    MultiLanguageString.AddString(ADescription.Value , ADescription.Key);
                }
                ListOfDescriptionPerLanguage.Clear();
                ListOfDescriptionPerLanguage = null;
            }
        }

        /// <summary>
        /// Synchronises an existing multi-language string with the node. A missing or empty
        /// Description clears all languages. Otherwise each source language is set, and any
        /// language absent from the source is removed afterwards. For example, a string holding en
        /// and fr, read against a Description with only en, ends with en updated and fr removed.
        /// </summary>
        private void UpdateDescriptionTo(XmlNode TheXmlNode,  MultiLanguageString TheMultiLanguageString)
        {
            XmlNode DescriptionNode = TheXmlNode.SelectSingleNode("Description");

            if(DescriptionNode != null )
            {
                if ( (DescriptionNode.ChildNodes.Count == 0) && (TheMultiLanguageString.Count > 0) )
                {
                    TheMultiLanguageString.DeleteAll();
                    return;
                }

                List<string> LanguageList = new List<string>();

				foreach ( XmlNode SubNode in  DescriptionNode.ChildNodes)
				{
                    if ( SubNode.NodeType == XmlNodeType.CDATA)
                    {
                        TheMultiLanguageString.SetString(SubNode.InnerText, _Language);
                        LanguageList.Add(_Language);
                    }
                    else
                    {
					    string Language = SubNode.Attributes["Lang"].Value;
                        string Description = SubNode.FirstChild.InnerText;

                        if(Description.Contains("$")==true)
                        {
                            Description = L5XFile.ExpendDescription(Description);
                        }

                        TheMultiLanguageString.SetString(Description, Language);
                        LanguageList.Add(Language);
                    }
				}

                // Removal runs after all the sets, so a language is dropped only when the source
                // does not mention it at all.
                foreach ( string Language in  TheMultiLanguageString.Languages)
                {
                    if ( LanguageList.Contains(Language) == false )
                    {
                        TheMultiLanguageString.RemoveLanguage(Language);
                    }
                }

                LanguageList.Clear();
                LanguageList = null;
            }
            else
            {
                if ( TheMultiLanguageString.Count > 0 )
                {
                    TheMultiLanguageString.DeleteAll();
                }
            }
        }

        /// <summary>
		/// Test to detect if an array, and provide its dimension 
		/// </summary>
        private bool IsArray(XmlNode TheNode , string DimensionAttributeName, out int Dimension)
		{
			// Returns true only when the attribute exists and parses to a number above zero; a
			// missing, zero or non-numeric value gives false with Dimension 0. Dimensions="5"
			// gives true and 5; Dimensions="abc" gives false and 0.
			bool Result = false;
			Dimension = 0;

			XmlAttribute DimensionsAttriute= TheNode.Attributes[DimensionAttributeName];

			if (DimensionsAttriute != null)
			{
				int.TryParse(DimensionsAttriute.Value, out Dimension);
				Result = Dimension > 0;
			}

			return Result;
		}

		/// <summary>
		/// Load all members of the structure
		/// </summary>
        private void LoadStructureMembers(StructureDataType TheStructure, XmlNode MembersSource)
        {
        }

		/// <summary>
		/// Generate a an array data type
		/// </summary>
        private ArrayDataType GenerateArray(DataTypeKind Kind, DataTypeBase ComplexType, string Dimensions )
        {
            string[] ADimensions = Dimensions.Split(new char[] { ','});

            var Result = new ArrayDataType(_AssociatedLink, null);
            Result.DataTypeKind = Kind;
            Result.AttachedType = ComplexType;
            Result.UserVisibleTypeName = "Todo";

            foreach(string ADimension in ADimensions)
            {
                var ArrayDimension = new ArrayDimension(Result);

                int Value;
                int.TryParse(ADimension , out Value);

                ArrayDimension.Size = Value;
            }

            return Result;
        }

        // Collect Symbol to be loaded :    Load module symbols (interfaces)
        protected override bool CollectSourceSymbolsToBeLoaded( object SourceContent )
        {
			// Collecting symbols here means building the module I/O symbol list. Program and
			// controller tags are read later, directly from the document, by LoadSourceSymbols or
			// CollectFutureSymbols.
			L5XFile TheL5XFile = (L5XFile)SourceContent;

			// Access to list of modules defined into the device
			CollectModulesFromL5X(TheL5XFile);
			
    		return true;
        }

        //
        // Retrieve all modules and abstract information for module with comm
        //
        private bool CollectModulesFromL5X( L5XFile TheL5XFile )
        {
            // The three module dictionaries are recreated on every call, so results from an
            // earlier document are discarded. They must exist before the
            // ModuleSymbolsRootGroupName setter runs below, because the setter adds to
            // _ModuleList.
            _ModuleList = new Dictionary<string, L5XModule>();
            _ModuleSymbolsList = new Dictionary<string, FutureSymbol>();
			_ModuleSymbolsGroupList = new Dictionary<string, SymbolsGroup>();

			// TreatEncodedData
			XmlDocument TheXmlDocument = TheL5XFile.Document;
            _EncodedDataNames = new List<string>();
            
            // this one does not appear in EncodedData node
            _EncodedDataNames.Add("StructNonPublishable");

            // Each EncodedData node found adds its Name. These names later stop ResolveDataType
            // from recording a data error for types it cannot find.
            foreach ( XmlNode ANode in TheXmlDocument.SelectNodes("EncodedData") )
            {
                _EncodedDataNames.Add(ANode.Attributes["Name"].Value);
            }

			var ModulesSection = TheXmlDocument.DocumentElement.SelectSingleNode("/RSLogix5000Content/Controller/Modules");
            int TmpCountForNoName = 1;
            // A document with no Modules section, or an empty one, yields no module symbols and
            // leaves ModuleSymbolsRootGroupName unset.
            if (ModulesSection == null || ModulesSection.ChildNodes.Count == 0)
            {
				return true;
            }

            foreach ( XmlNode ModuleNode  in ModulesSection.ChildNodes)
            {
                string ModuleName = string.Empty;
                XmlAttribute AttributeName = ModuleNode.Attributes["Name"];
                if (AttributeName != null)
                {
                    ModuleName = AttributeName.Value;
                }
                else
                {
                    // Modules without a Name are numbered NoName1, NoName2 and so on, in document
                    // order. CatalogNumber and ParentModule are required, and a missing one
                    // throws.
                    ModuleName = "NoName" +  TmpCountForNoName++;
                }

                string CatalogNumber = ModuleNode.Attributes["CatalogNumber"].Value;
                string ParentModuleName = ModuleNode.Attributes["ParentModule"].Value;

                // A module whose ParentModule is itself is the root. The property setter also
                // registers it in _ModuleList and on L5XModule, so a second root with the same
                // name makes that registration throw on the duplicate key.
                if ( ModuleName == ParentModuleName)
                {
                    ModuleSymbolsRootGroupName = ModuleName;
                }

                // Access to I/O address
                string Address = string.Empty;
                // Only the first Ports/Port is read. Without it, or without its Address attribute,
                // the address stays empty and wrapped names get an empty segment, such as
                // "Local::I".
                XmlNode AddressNode = ModuleNode.SelectSingleNode("Ports/Port");
                if (AddressNode != null )
                {
                    XmlAttribute AddressAttribute = AddressNode.Attributes["Address"];
                    if (AddressAttribute != null)
                    {
                        Address = AddressAttribute.Value;
                    }
                }

                // Create name
                bool Wrap = _NameCount2Catalogs.Contains(CatalogNumber) == false;
                string SymbolName;

                // Configuration Tag
                XmlNode ConfigNode = ModuleNode.SelectSingleNode("Communications/ConfigTag/Data/Structure");
                if( ConfigNode != null)
                {
                    // The DataType of the configuration tag's structure names the type. The
                    // configuration symbol is registered once per module, with no connection
                    // suffix.
                    SymbolName = Wrap == true ? string.Join(":" , new string[]{ParentModuleName, Address, "C"}) : string.Join(":" ,new string[]{ModuleName, "C"});
                    string DataType = ConfigNode.Attributes["DataType"].Value;

                    AddToModuleSymbolsList(SymbolName, DataType, ModuleName, ParentModuleName);
                }

                // connections Tag
                XmlNodeList ConnectionNodes = ModuleNode.SelectNodes("Communications/Connections/Connection");
                // With more than one connection, each connection's input and output names get that
                // connection's zero-based position appended, such as "Local:3:I0" and
                // "Local:3:I1". A single connection keeps the bare name. The counter advances once
                // per connection, whether or not that connection has input or output data.
                bool SeveralConnexions = ConnectionNodes.Count > 1;

                Int16 RpiCounter = 0;

                foreach(XmlNode ConnectionNode in ConnectionNodes)
                {
                    // Inputs
                    XmlNode InputDataNode = ConnectionNode.SelectSingleNode("InputTag/Data/Structure");
                    if( InputDataNode != null)
                    {
                        SymbolName = Wrap == true ? string.Join(":" , new string[]{ParentModuleName, Address, "I"}) : string.Join(":" ,new string[]{ModuleName, "I"});

                        if (SeveralConnexions == true)
                        {
                            SymbolName += RpiCounter.ToString();
                        }

                        string DataType = InputDataNode.Attributes["DataType"].Value;

                        AddToModuleSymbolsList(SymbolName, DataType, ModuleName, ParentModuleName);
                    }

                    // Outputs
                    XmlNode OutputDataNode = ConnectionNode.SelectSingleNode("OutputTag/Data/Structure");
                    if( OutputDataNode != null)
                    {
                        SymbolName = Wrap == true ? string.Join(":" , new string[]{ParentModuleName, Address, "O"}) : string.Join(":" ,new string[]{ModuleName, "O"});
                        if (SeveralConnexions == true)
                        {
                            SymbolName += RpiCounter.ToString();
                        }

                        string DataType = OutputDataNode.Attributes["DataType"].Value;

                        AddToModuleSymbolsList(SymbolName, DataType, ModuleName, ParentModuleName);
                    }

                    if (SeveralConnexions == true)
                    {
                        RpiCounter += 1;
                    }
                }
            }

			return true;
        }

		/// <summary>
		/// Get information about a specific connection for a specific communication method type
		/// </summary>
		private XmlNode GetModuleSymbolInfo(string comMethod, string conType, XmlNode revisionNode)
		{
			XmlNode symbolNode = null;
			if (!string.IsNullOrEmpty(comMethod))
			{
				symbolNode = revisionNode.SelectSingleNode(string.Format("SymbolInfo/Symbols[@CommMethod='{0}']", comMethod));
			}

			if (symbolNode == null && !string.IsNullOrEmpty(conType))
			{
				symbolNode = revisionNode.SelectSingleNode(string.Format("SymbolInfo/Symbols[@CommMethod='{0}']", conType));
				if (symbolNode == null && conType.StartsWith("LO"))
				{
					// Also search for the ListenOnly mode of the connection type instead of the LO abbreviation
					string conTypeString = conType.Replace("LO", "ListenOnly");
					symbolNode = revisionNode.SelectSingleNode(string.Format("SymbolInfo/Symbols[@CommMethod='{0}']", conTypeString));
				}
			}

			if (symbolNode == null)
			{
				// No data element found for the specific comm method type
				// Get the default info using the ALWAYS comm method type
				symbolNode = revisionNode.SelectSingleNode("SymbolInfo/Symbols[@Connection='ALWAYS']");
			}

			return symbolNode;
		}

        //
        // Load selected symbols from L5K that has been previously collected
        //
        protected override bool LoadSourceSymbols( object SourceContent )
        {
			// Creates symbols in three passes: module I/O symbols from _ModuleSymbolsList, then
			// program tags and then controller tags read from the document, with aliases collected
			// on the side. Aliases are created only after every base tag exists, because
			// LoadAliasSymbol finds its target by name on the link.
			L5XFile TheL5XFile = (L5XFile)SourceContent;

            // Module tags (interfaces)
            foreach ( FutureSymbol ASymbol in  _ModuleSymbolsList.Values)
            {
                // The target group depends on _CreatesGroups and on the module tree. With groups
                // disabled, GetSymbolsGroup returns null and the symbol is created without a
                // group.
                SymbolsGroup TheGroup = GetSymbolsGroup(_AssociatedLink, _CreatesGroups, ASymbol.Module);
                LoadASymbol(ASymbol, TheGroup);
            }

            string ProgramName = string.Empty;
            Dictionary<string, FutureSymbol> AliasSymbolList = new Dictionary<string, FutureSymbol>();

            foreach (XmlNode ProgramNode in TheL5XFile.Document.DocumentElement.SelectNodes("/RSLogix5000Content/Controller/Programs/Program"))
            {
                XmlNodeList TagNodes = ProgramNode.SelectNodes("Tags/Tag");
                // Programs without tags create no group. Each program with tags gets a new group
                // with no parent, named after the program, and its non-alias tags are loaded with
                // IsInProgram so that their address is prefixed "Program:<group>.".
                if (TagNodes.Count > 0)
                {
                    ProgramName = ProgramNode.Attributes["Name"].Value;
                    // controller scoped tags
                    SymbolsGroup AGroup = new SymbolsGroup(_AssociatedLink, null);
                    AGroup.Name = ProgramName;
                    SetDescriptionTo(ProgramNode, AGroup.Comment);

                    foreach ( XmlNode Node  in TagNodes)
                    {
                        // Every tag must have a TagType. Alias tags are not created now; they are
                        // handed to L5XFile.AddToAliasSymbolList with their descriptions and the
                        // GetAccessMode method as a delegate.
                        if (Node.Attributes["TagType"].Value == "Alias")
                        {
                            // Read descriptions (languages)
                            Dictionary<string, string> ListOfDescriptionPerLanguage = GetDescription(Node);
                            TheL5XFile.AddToAliasSymbolList(AliasSymbolList, Node, GetAccessMode, ListOfDescriptionPerLanguage);
                        }
                        else 
                        {
                            LoadASymbol(Node, AGroup, true);
                        }
                    }
                }
            }

            // program scoped tags
            foreach ( XmlNode Node in TheL5XFile.Document.DocumentElement.SelectSingleNode("/RSLogix5000Content/Controller/Tags").ChildNodes  )
            {
                // These are the children of Controller/Tags. They are loaded with no group and no
                // program prefix, so each address is the bare tag name. The Tags section must
                // exist, or reading ChildNodes throws.
                if(Node.Attributes["TagType"].Value == "Alias")
                {
                    // Read descriptions (languages)
                    Dictionary<string, string> ListOfDescriptionPerLanguage = GetDescription(Node);
                    TheL5XFile.AddToAliasSymbolList(AliasSymbolList, Node, GetAccessMode, ListOfDescriptionPerLanguage);
                }
                else
                {
                    LoadASymbol(Node, null, false);
                }
            }

            if (AliasSymbolList.Count > 0)
            {
                // Load all alias symbols
                foreach (FutureSymbol ASymbol in AliasSymbolList.Values)
                {
                    // An alias can already be Done here, when an earlier alias in this loop loaded
                    // it as its own target through LoadAliasSymbol's recursion.
                    if (ASymbol.Done == false)
                    {
                        LoadAliasSymbol(AliasSymbolList, ASymbol, null);
                    }
                }
            }

            AliasSymbolList.Clear();
            AliasSymbolList = null;

			// The module dictionaries are released here. GetSymbolsGroup and
			// AddToModuleSymbolsList cannot be used again until CollectModulesFromL5X rebuilds
			// them.
			_ModuleSymbolsGroupList.Clear();
			_ModuleSymbolsGroupList = null;

			_ModuleSymbolsList.Clear();
			_ModuleSymbolsList = null;

			_ModuleList.Clear();
			_ModuleList = null;

            return true;
        }

        /// <summary>
        /// Creates a module I/O symbol from its collected name and type name. IsInProgram stays
        /// false, so the address carries no program prefix.
        /// </summary>
        private void LoadASymbol(FutureSymbol TheFutureSymbol , SymbolsGroup TheSymbolsGroup, Dictionary<string, string> TheDescription = null)
        {
            LoadASymbol(TheFutureSymbol.SymbolName, TheFutureSymbol.DataTypeName, TheSymbolsGroup, TheDescription);
        }

        /// <summary>
        /// Create a symbol
        /// </summary>
        private void LoadASymbol(string TheName, string TheType, SymbolsGroup TheSymbolsGroup ,
                                     Dictionary<string, string> TheDescription = null,
                                     int TheStringLength = L5XFile.DefaultStringLength, 
                                     AccessMode TheAccessMode = AccessMode.Default,
                                     bool IsInProgram = false)
        {
            // The symbol takes the IEC-compatible form of the name, while the address keeps the
            // original name, so a symbol's name can differ from the address it points to. When the
            // type does not resolve, no symbol is created; ResolveDataType has already reported
            // the error.
            string AmbiguityDetectionName = Utilities.MakeItemNameIECCompatibleName(TheName);

            DataTypeKind SymbolDataTypeKind;
            DataTypeBase SymbolComplexType;

            if (ResolveDataType(TheType, null, out SymbolDataTypeKind, out SymbolComplexType) == true)
            {
                Symbol ASymbol;
                // A resolved complex type wins. Otherwise the elementary kind is used and TheType
                // is kept as the visible name. For the 16- and 32-character kinds the visible name
                // becomes STRING. Every string kind takes TheStringLength, which defaults to
                // L5XFile.DefaultStringLength.
                if (SymbolComplexType != null)
                {
                    ASymbol = new Symbol(_AssociatedLink, TheSymbolsGroup, SymbolComplexType, AmbiguityDetectionName);
                }
                else
                {
                    ASymbol = new Symbol(_AssociatedLink, TheSymbolsGroup, SymbolDataTypeKind, AmbiguityDetectionName);
                    ASymbol.UserVisibleTypeName = TheType;
                    switch (SymbolDataTypeKind)
                    {
                    case DataTypeKind.StandAloneString:
                        ASymbol.StringLength = TheStringLength;
                        break;

                    case DataTypeKind.StandAloneString16Char:
                    case DataTypeKind.StandAloneString32Char:
                        ASymbol.UserVisibleTypeName = "STRING";
                        ASymbol.StringLength = TheStringLength;
                        break;
                    }
                    
                }

                if (TheDescription != null)
                {
                    foreach ( KeyValuePair<string, string> ADescription in TheDescription)
                    {
                        ASymbol.Comment.AddString(ADescription.Value, ADescription.Key);
                    }
                }

                ASymbol.Access = TheAccessMode;
                UpdateSymbolAddress(ASymbol, TheName, IsInProgram);
            }
        }

        //
        // Load symbol prese
        //
        private void LoadASymbol(XmlNode TheTagNode,  SymbolsGroup TheSymbolsGroup, bool IsInProgram)
        {
            // Everything read from the tag node is inside the try. A tag missing Name or DataType,
            // or one that fails later, is logged with its XPath and recorded as a SymbolCreation
            // error, and the pass continues.
            try
            {
                string Name = TheTagNode.Attributes["Name"].Value;

                string Type = TheTagNode.Attributes["DataType"].Value;

                int Dimension;
                // A Dimensions value above zero is appended to the type: DINT with Dimensions="4"
                // resolves as "DINT[4]".
                if (IsArray(TheTagNode, "Dimensions", out Dimension) == true)
                {
                    Type += "[" + Dimension.ToString() + "]";
                }

                int StringLength = L5XFile.DefaultStringLength;

                // Only a plain STRING tag reads its length from Data[@Format='String'], which
                // needs a Length attribute. A length of 0, or one that does not parse (TryParse
                // then writes 0), falls back to L5XFile.DefaultStringLength.
                if (Type == "STRING")
                {
                    XmlNode StringNode = TheTagNode.SelectSingleNode("Data[@Format='String']");
                    if (StringNode != null)
                    {
                        int.TryParse(StringNode.Attributes["Length"].Value, out StringLength);
                        if (StringLength == 0)
                        {
                            StringLength = L5XFile.DefaultStringLength;
                        }
                    }
                }

                AccessMode AccessMode = GetAccessMode(TheTagNode);

                Dictionary<string, string> ListOfDescriptionPerLanguage = GetDescription(TheTagNode);

                LoadASymbol(Name, Type, TheSymbolsGroup, ListOfDescriptionPerLanguage, StringLength, AccessMode, IsInProgram);
            }
            catch (Exception)
            {
                string ErrorMessage = "Error reading Symbol " + JaldeMex.SymbolSharing.Utility.XmlUtiliies.GetXPathOfNode(TheTagNode);
                LogHelper.Error(ErrorMessage);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SymbolCreation, ErrorMessage);
            }
        }

        // Load a symbol as copy of another one
        private void LoadASymbol(FutureSymbol TheFutureSymbol, SymbolsGroup TheSymbolGroup, DataTypeKind TheBaseOfType, DataTypeBase TheAttachedDataType)
        {
            // Creates an alias symbol whose type is copied from its target rather than resolved
            // from a name. Unlike the other overloads, every string kind gets
            // L5XFile.DefaultStringLength. Access and description come from the FutureSymbol, and
            // IsSubSectionSymbol decides the program prefix.
            string AmbiguityDetectionName = Utilities.MakeItemNameIECCompatibleName(TheFutureSymbol.SymbolName);

            Symbol ASymbol;
            if (TheAttachedDataType != null)
            {
                ASymbol = new Symbol(_AssociatedLink, TheSymbolGroup, TheAttachedDataType, AmbiguityDetectionName);
            }
            else
            {
                ASymbol = new Symbol(_AssociatedLink, TheSymbolGroup, TheBaseOfType, AmbiguityDetectionName);
                ASymbol.UserVisibleTypeName = TheFutureSymbol.DataTypeName;
                switch (TheBaseOfType )
                {
                case DataTypeKind.StandAloneString:
                    ASymbol.StringLength = L5XFile.DefaultStringLength;
                    break;

                case DataTypeKind.StandAloneString16Char:
                    ASymbol.StringLength = L5XFile.DefaultStringLength;
                    ASymbol.UserVisibleTypeName = "STRING";
                    break;
                
                case DataTypeKind.StandAloneString32Char:
                    ASymbol.StringLength = L5XFile.DefaultStringLength;
                    ASymbol.UserVisibleTypeName = "STRING";
                    break;
                }
            }

            ASymbol.Access = TheFutureSymbol.AccessMode;

            if (TheFutureSymbol.Description != null)
            {
                foreach ( KeyValuePair<string, string> ADescription in TheFutureSymbol.Description)
                {
                    ASymbol.Comment.AddString(ADescription.Value, ADescription.Key);
                }
            }

            UpdateSymbolAddress(ASymbol, TheFutureSymbol.SymbolName, TheFutureSymbol.IsSubSectionSymbol);
        }

        /// <summary>
		/// Load an alias symbol 
		/// </summary>
        private bool LoadAliasSymbol(Dictionary<string, FutureSymbol> AliasSymbolList, FutureSymbol TheAliasSymbol, SymbolsGroup TheSymbolGroup)
        {
            // For an alias, DataTypeName holds the alias target path. Resolution is tried in this
            // order: a direct symbol lookup by that path, first raw and then IEC-compatible; a
            // member or bit path through LoadExtentedAliasSymbol; and a target that is itself a
            // pending alias. If all of these fail, the alias is still created with kind NotDefined
            // and an error is logged. Every path that creates the symbol returns true.
            Symbol ReferenceToAliasSymbol = ((ISymbolsLink)_AssociatedLink).Symbols.GetByName(TheAliasSymbol.DataTypeName) as Symbol;

            if (ReferenceToAliasSymbol == null)
            {
                // try alternative c omputation
                string AlternativeFullAddress = Utilities.MakeItemNameIECCompatibleName(TheAliasSymbol.DataTypeName);
                ReferenceToAliasSymbol = ((ISymbolsLink)_AssociatedLink).Symbols.GetByName(AlternativeFullAddress) as Symbol;
            }

            if (ReferenceToAliasSymbol != null)
            {
                LoadASymbol(TheAliasSymbol, TheSymbolGroup, ReferenceToAliasSymbol.DataTypeKind, ReferenceToAliasSymbol.AttachedType);
                // Done is set only when the target was found directly, and it lets the caller's
                // loop skip this alias later.
                TheAliasSymbol.Done = true;

                return true;
            }

            // Qualified reference case : <Symbol>.<Parameter_1>[{<index>} ,{<index>}, ...].<Parameter_2>.{<index>}
            if (LoadExtentedAliasSymbol(TheAliasSymbol, TheSymbolGroup) == true)
            {
                return true;
            }

            // Manage alias on cascaded member of another alias : <name>.<member1>.[<member2>...]
            if (TheAliasSymbol.DataTypeName.Contains(".") == true)
            {
                // Only the part before the first dot is kept, so "Tank.Level" becomes "Tank" and
                // the lookup below can find another alias named Tank. This changes DataTypeName on
                // the FutureSymbol itself.
                TheAliasSymbol.DataTypeName = TheAliasSymbol.DataTypeName.Substring(0, TheAliasSymbol.DataTypeName.IndexOf("."));
            }

            // Manage alias on other alias case
            if (AliasSymbolList.TryGetValue(TheAliasSymbol.DataTypeName, out FutureSymbol ReferenceToAnotherAliasSymbol) == true)
            {
                // we have to load it if is not yet loaded
                if (LoadAliasSymbol(AliasSymbolList, ReferenceToAnotherAliasSymbol, TheSymbolGroup) == true)
                {
                    // After the referenced alias has been created, this call retries the whole
                    // resolution for this alias. Its DataTypeName now names that alias, so the
                    // direct lookup can succeed.
                    return LoadAliasSymbol(AliasSymbolList, TheAliasSymbol, TheSymbolGroup);
                }
            }

            // Truly unsolved : it could be defined into add-on instructions
            LoadASymbol(TheAliasSymbol, TheSymbolGroup, DataTypeKind.NotDefined, null);
            LogHelper.Error("Alias Symbol (" + TheAliasSymbol.SymbolName + " - " + TheAliasSymbol.DataTypeName + ") Loaded as Not defined " + _ConnectionInfo.IdentifierName);

            return true;
        }

        //
        // Manage non bare reference to alias symbol, like
        // into boolean subsection 
        //
        private bool LoadExtentedAliasSymbol(FutureSymbol TheAliasSymbol, SymbolsGroup TheSymbolGroup)
        {
            // Walks a qualified alias path over the target's type. The path is split on '.', '['
            // and ']': "Motor.Status.3" gives Motor, Status, 3, and "Buf[1,2].Run" gives Buf,
            // "1,2", Run. The first part must be a loaded symbol. A structure part selects a field
            // by exact name, and an array part must give as many comma-separated indexes as the
            // array has dimensions. Returns false when the path is too short or does not fit.
            string[] NameParts = TheAliasSymbol.DataTypeName.Split(new char[] { '.', '[' , ']' }, StringSplitOptions.RemoveEmptyEntries);

            if (NameParts.Length < 2)
            {
                return false;
            }

            // Access to first part
            Symbol TheRefSymbol = ((ISymbolsLink)_AssociatedLink).Symbols.GetByName(Utilities.MakeItemNameIECCompatibleName(NameParts[0])) as Symbol;

            if ( TheRefSymbol == null )
            {
                return false;
            }

            DataTypeKind DataTypeKind = TheRefSymbol.DataTypeKind;
            DataTypeBase DataTypeRef = TheRefSymbol.AttachedType;

            // Analyze from second part
            int PartCounter = 1;

            for (PartCounter = 1; PartCounter < NameParts.Length; PartCounter ++ )
            {
                // A structure part that matches no field leaves the current type unchanged, and
                // the loop moves on to the next part.
                if (DataTypeKind == DataTypeKind.StandAloneStructure)
                {
                    StructureDataType Type = DataTypeRef as StructureDataType;
                    if (Type != null)
                    {
                        foreach(Field AssignableField in Type.Fields)
                        {
                            if ( NameParts[PartCounter] == AssignableField.Name)
                            {
                                DataTypeKind = AssignableField.DataTypeKind;
                                DataTypeRef = AssignableField.AttachedType;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (DataTypeKind == DataTypeKind.StandAloneArray)
                    {
                        ArrayDataType Type = DataTypeRef as ArrayDataType;
                        if (Type != null)
                        {
                            string[] Dimensions = NameParts[PartCounter].Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries);

                            if (Type.Dimensions.Count != Dimensions.Length)
                            {
                                return false;
                            }

                            DataTypeKind = Type.DataTypeKind ;
                            DataTypeRef = Type.AttachedType;
                        }
                    }
                    else
                    {
                        // On an elementary type the walk stops, leaving PartCounter on the first
                        // part not consumed; that part may then be read as a bit number below.
                        break;
                    }
                }
            }

            if(DataTypeKind != DataTypeKind.Unknown)
            {
                if (DataTypeKind < DataTypeKind.NotDefined || DataTypeKind == DataTypeKind.StandAloneStructure || DataTypeKind == DataTypeKind.StandAloneArray)
                {
                    // The last part is read as a bit index only when exactly one part is left.
                    // Trace for "Motor.Status.3" with Status a DINT: the walk stops at index 2 on
                    // the DWord, 2 + 1 equals the 3 parts, bit 3 is within 0 to 31, and the alias
                    // becomes Logical. When the walk consumes every part, no bit is read and the
                    // alias takes the walked type.
                    if (PartCounter + 1 == NameParts.Length)
                    {
                        Int16 SpecificBitCounter = -1;
                        Int16.TryParse(NameParts[PartCounter], out SpecificBitCounter);

                        if ( SpecificBitCounter < 0 )
                        {
                            return false;
                        }

                        // Bit ranges follow the type width: 0 to 7 for byte and bit-string kinds,
                        // 0 to 15 for word kinds, 0 to 31 for double-word kinds and 0 to 63 for
                        // long-word kinds. A bit index on any other kind rejects the path, as does
                        // a negative index.
                        switch (DataTypeKind)
                        {
                        case DataTypeKind.StandAloneBitString:
                        case DataTypeKind.StandAloneByte:
                            if ( SpecificBitCounter > 7 )
                            {
                                return false;
                            }
                            break;
                        case DataTypeKind.StandAloneWord:
                        case DataTypeKind.StandAloneWordString:
                            if ( SpecificBitCounter > 15 )
                            {
                                return false;
                            }
                            break;
                        case DataTypeKind.StandAloneDWord:
                        case DataTypeKind.StandAloneDWordString:
                            if ( SpecificBitCounter > 31 )
                            {
                                return false;
                            }
                            break;
                        case DataTypeKind.StandAloneLWord:
                        case DataTypeKind.StandAloneLWordString:
                            if ( SpecificBitCounter > 63 )
                            {
                                return false;
                            }
                            break;
                        default:
                            return false;
                        }

                        DataTypeKind = DataTypeKind.Logical;
                    }

                    LoadASymbol(TheAliasSymbol, TheSymbolGroup, DataTypeKind, DataTypeRef);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
		/// Link the symbol to the address
		/// </summary>
		private void UpdateSymbolAddress(Symbol TheSymbol, string L5KSymbolName , bool PrefixByProgram)
        {
            // The address is the original source name. Program tags that have a group get the
            // prefix "Program:<group full name>.", so group MainProgram and tag Count give
            // "Program:MainProgram.Count"; other symbols use the bare name.
            string AddressInfo = string.Empty;
            if(PrefixByProgram == true && TheSymbol.GroupOwner != null)
            {
                AddressInfo = "Program:" + TheSymbol.GroupOwner.FullName + ".";
            }

            AddressInfo += L5KSymbolName;

            TheSymbol.Address.UnlocatedAddress.Name = AddressInfo;

            // Ignore the sub symbol only if not inside the list of already collected group
            if (TheSymbol.ManageSubElements == true)
            {
                UpdateSubSymbolAddress(TheSymbol);
            }
        }

        /// <summary>
        /// Recusirve method to fill sub element addresses
        /// </summary>
        private void UpdateSubSymbolAddress(SymbolBase TheSymbolBase)
        {
            // Recomputes the address of every sub-symbol from its owner's address, recursing
            // wherever ManageSubElements is set. Structure members append the field's own address,
            // which the loaders set to "." plus the field name, so owner "Motor" and field Speed
            // give "Motor.Speed". Nothing happens under an owner that has no attached type.
            foreach (SymbolBase ASubSymbol in TheSymbolBase.SubSymbols)
            {
                if ( TheSymbolBase.AttachedType != null)
                {
                    if (TheSymbolBase.AttachedType.Kind == ComplexDataTypeKind.BaseOfArray)
                    {
                        string Value = TheSymbolBase.Address.UnlocatedAddress.Name;
                        // For array sub-elements, the address is the owner's whole address. For
                        // "Program:P.Arr" and the element "Arr[x]" this gives "Program:P.Arr".
                        ASubSymbol.Address.UnlocatedAddress.Name = Value;
                    }
                    else
                    {
                        // Sub-symbols of a non-array owner must be FieldSubSymbol instances; the
                        // cast throws for any other sub-symbol type.
                        ASubSymbol.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name + ((FieldSubSymbol)ASubSymbol).AttachedToField.Address.UnlocatedAddress.Name;
                    }

                    if (ASubSymbol.ManageSubElements == true)
                    {
                        UpdateSubSymbolAddress(ASubSymbol);
                    }
                }
            }
        }

        /// <summary>
        /// To convert a "fenlevio" like data type in IEC 1131 data type
        /// </summary>
        private bool ResolveDataType(string TheDataTypeName, DataTypesGroup TheDataTypeGroup, out DataTypeKind WithBaseOfType , out DataTypeBase WithAttachedDataType)
        {
            // Resolves a type name in stages and stops at the first that answers: an elementary
            // name, an existing type from a previous load, an entry in _DataTypesToProcess loaded
            // on first use, and finally an "X[n]" array name built on the fly. Lookups try the raw
            // name first and then its IEC-compatible form. Returns false when an entry loads
            // without producing a type, or when nothing applies and the name has no array
            // brackets.
            WithAttachedDataType = null;
            WithBaseOfType = UserTypeToSymbolTypeKind(TheDataTypeName);

            // Most of IEC 1131 type are predefined, so directly use them from RsLogix
            // except BCD one
			if (WithBaseOfType != DataTypeKind.Unknown)
			{
				return true;
			}

            // already loaded ?
            if (_ExistingDataTypes != null)
            {
				string AmbiguityDetectionName = Utilities.MakeItemNameIECCompatibleName(TheDataTypeName);
				// Both the raw name and its IEC-compatible form are tried. A hit returns the
				// already loaded type object itself, with its kind derived from that type.
				if (_ExistingDataTypes.TryGetValue(TheDataTypeName, out var dataType) == true ||
					_ExistingDataTypes.TryGetValue(AmbiguityDetectionName, out dataType) == true)
                {
                    WithAttachedDataType = dataType.TheDataType;
					WithBaseOfType = DataTypeBase.ConvertAsDataTypeKind(WithAttachedDataType.Kind);

					// This is an array that is up to date
					if (WithBaseOfType == DataTypeKind.StandAloneArray && ((ArrayDataType)WithAttachedDataType).Origin == OriginType.DynamicallyDefined)
					{
						// An on-the-fly array found again is marked HasBeenUpdated and returned as
						// it is, since there is no source node to refresh it from.
						dataType.HasBeenUpdated = true;
						return true;
					}

					// This is a structure that is up so date
					if (WithBaseOfType == DataTypeKind.StandAloneStructure && ((StructureDataType)WithAttachedDataType).Origin == OriginType.Imported)
					{
						// An imported structure whose ID is still in _DataTypesToProcess is
						// refreshed from that source entry. If no existing entry carries the
						// source's resolving key, the entry is loaded when not yet Done. Otherwise
						// UpdateADataType rewrites the existing type's fields, and the type is
						// marked as updated.
						if (_DataTypesToProcess.TryGetValue(WithAttachedDataType.ID, out var aSourceDataType))
						{
							var entryName = aSourceDataType.ResolvingKey;
							if (_ExistingDataTypes.TryGetValue(entryName, out dataType) == false)
							{
								// not yet processed
								if (aSourceDataType.Done == false)
								{
									LoadASourceDataType(aSourceDataType);
								}
							}
							else
							{
								UpdateADataType(aSourceDataType, dataType);
								
								dataType.HasBeenUpdated = true;
							}
						}
					}

                    return true;
                }
            }

			// The name was found in _DataTypesToProcess, and the entry is loaded now if no pass
			// has loaded it yet; this is how module-defined structures and predefined arrays get
			// built. If loading leaves no type, for example a user type with another Class, the
			// name is reported as not found and false is returned.
			if ((_DataTypesToProcess.TryGetValue(TheDataTypeName, out var TheDataType) || _DataTypesToProcess.TryGetValue(Utilities.MakeItemNameIECCompatibleName(TheDataTypeName), out TheDataType)) == true)
			{
				if (TheDataType.Done == false)
				{
					LoadASourceDataType(TheDataType);
				}

				if (TheDataType.CorrespondingLoadedType != null)
				{
					WithBaseOfType = DataTypeBase.ConvertAsDataTypeKind(TheDataType.CorrespondingLoadedType.Kind);

					WithAttachedDataType = TheDataType.CorrespondingLoadedType;
				}
				else
                {
                    string ErrorMessage = "DataType (" + TheDataTypeName + ") NotFound in " + _ConnectionInfo.IdentifierName;
                    LogHelper.Error(ErrorMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SymbolDefinition, ErrorMessage);
                    RaiseError(ErrorCodes.ImportedDataCheck , ErrorMessage);
                    return false;
				}

				return true;
			}

			// Dynamic array on undefined data type (from library but type not known)
			string LocalTypeName = string.Empty;
			int ArrayIndexPart = TheDataTypeName.IndexOf('[');
			int ArraySize = 0;

			// An array spelling needs a '[' after the first character and a ']' after it. The text
			// from '[' on, trimmed of brackets, is parsed as the size: "DINT[10]" gives size 10
			// and base DINT, which is elementary, so a DINT array is generated directly. A
			// non-elementary base is looked up in _DataTypesToProcess and loaded first. If the
			// base is unknown, the kind becomes NotDefined and true is still returned with no
			// attached type.
			if (ArrayIndexPart > 0 && TheDataTypeName.IndexOf(']') > ArrayIndexPart)
			{
				ArraySize = int.Parse(TheDataTypeName.Substring(ArrayIndexPart).Trim(new char[] { '[', ']' }));
				LocalTypeName = TheDataTypeName.Substring(0, ArrayIndexPart);

				WithBaseOfType = UserTypeToSymbolTypeKind(LocalTypeName);

				SourceDataTypeElement SourceData;

				if (WithBaseOfType != DataTypeKind.Unknown)
				{
					GenerateOnTheFlyArray(TheDataTypeName, ArraySize, WithBaseOfType, WithAttachedDataType, TheDataTypeGroup, out SourceData);
				}
                else
                {
					if (_DataTypesToProcess.TryGetValue(LocalTypeName, out SourceData) || _DataTypesToProcess.TryGetValue(Utilities.MakeItemNameIECCompatibleName(TheDataTypeName), out SourceData) == true)
                    {
                        if (SourceData.Done == false)
                        {
                            LoadASourceDataType(SourceData);
                        }

                        GenerateOnTheFlyArray(TheDataTypeName, ArraySize, WithBaseOfType, SourceData.CorrespondingLoadedType, TheDataTypeGroup, out SourceData);
					}
					else
					{
						WithBaseOfType = DataTypeKind.NotDefined;
					}
                }

                // When an array was generated, its kind and type replace the element's values, so
                // the caller sees StandAloneArray with the new array type attached.
                if (SourceData != null && SourceData.CorrespondingLoadedType != null)
                {
                    GetAttachedDataType(SourceData, out WithBaseOfType, out WithAttachedDataType);
                    return true;
                }

                return true;
			}

			string ErrorMessage2 = "DataType (" + TheDataTypeName + ") NotFound in " + _ConnectionInfo.IdentifierName;

            LogHelper.Error(ErrorMessage2);

			if (_EncodedDataNames == null || _EncodedDataNames.Contains(TheDataTypeName) == false )
			{
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SymbolDefinition, ErrorMessage2);
				RaiseError(ErrorCodes.ImportedDataCheck, ErrorMessage2);
			}

			return false;
		}

		/// <summary>
        /// Reusable code for multi context
        /// </summary>
        private void GetAttachedDataType(SourceDataTypeElement sourceDataType, out DataTypeKind baseOfType, out DataTypeBase attachedDataType)
        {
            // The kind is derived from the loaded type's complex kind, and the loaded type itself
            // becomes the attached type.
            baseOfType = DataTypeBase.ConvertAsDataTypeKind(sourceDataType.CorrespondingLoadedType.Kind);
            attachedDataType = sourceDataType.CorrespondingLoadedType;
        }

        /// <summary>
		/// Create dynamic array data types
		/// </summary>
        private void GenerateOnTheFlyArray(string TheDataTypeName, int arraySize, DataTypeKind TheBaseOfType, DataTypeBase TheArrayBaseType, DataTypesGroup TheDataTypeGroup, out SourceDataTypeElement TheNewSourceElement)
        {
            // Builds a one-dimensional array named after the full spelling, so "DINT[10]" gets one
            // dimension of size 10, and marks it DynamicallyDefined. It is registered in
            // _DataTypesToProcess as already Done, under the array's ID. The entry kind is
            // UserDefined when no group is given and PreDefinedStructure otherwise. Registration
            // uses Dictionary.Add, so a second registration under the same ID throws.
            TheNewSourceElement = new SourceDataTypeElement();

            // define it as array
            ArrayDataType TheArrayOnTheFlyType = new ArrayDataType(_AssociatedLink, TheDataTypeGroup, TheDataTypeName);
            TheNewSourceElement.CorrespondingLoadedType = TheArrayOnTheFlyType;
            TheNewSourceElement.KindOfDataType = TheDataTypeGroup == null ? OriginOfDataType.UserDefined : OriginOfDataType.PreDefinedStructure;
            TheArrayOnTheFlyType.Origin = OriginType.DynamicallyDefined;
            if (TheArrayBaseType != null)
            {
                TheArrayOnTheFlyType.AttachedType = TheArrayBaseType;
            }
            else
            {
                TheArrayOnTheFlyType.DataTypeKind = TheBaseOfType;
                TheArrayOnTheFlyType.UserVisibleTypeName = TheDataTypeName;
            }

            // Only the StandAloneString element kind gets the default string length; other element
            // kinds are left as created.
            if (TheBaseOfType == DataTypeKind.StandAloneString)
            {
                TheArrayOnTheFlyType.StringLength = L5XFile.DefaultStringLength;
            }

            TheNewSourceElement.Done = true;
            TheNewSourceElement.IsNew = true;
            TheNewSourceElement.ResolvingKey = TheArrayOnTheFlyType.ID;

            _DataTypesToProcess.Add(TheNewSourceElement.ResolvingKey, TheNewSourceElement);

            // add dimension
            var TheDimension = new ArrayDimension(TheArrayOnTheFlyType);

            TheDimension.Size = arraySize;
        }

		/// <summary>
		/// Add a module to the list of provided symbols with the good module name (choice to also create an independant group by module)
		/// </summary>
        private void AddToModuleSymbolsList(string symbolName, string symbolType, string moduleName, string moduleParentName)
        {
            // not yet done : add to list
            if (_ModuleSymbolsList.ContainsKey(symbolName) == false)
            {
                // The first registration of a symbol name wins, and a later module producing the
                // same name is ignored. The module entry is created on first use. If the parent is
                // already registered, it is flagged HasSubModules, which makes GetSymbolsGroup put
                // the parent's own symbols in a subgroup named after it. A parent registered only
                // after its child is not flagged by this call.
                L5XModule TheModule;
                if (_ModuleList.TryGetValue(moduleName, out TheModule) == false)
                {
                    TheModule = new L5XModule { ModuleName = moduleName, ModuleParentName = moduleParentName };
                    _ModuleList.Add(moduleName, TheModule);
                }

                if(_ModuleList.ContainsKey(moduleParentName) == true)
                {
                    _ModuleList[moduleParentName].HasSubModules = true;
                }

                FutureSymbol TheFutureSymbol = new FutureSymbol{ SymbolName = symbolName, DataTypeName = symbolType, Module = TheModule };

                _ModuleSymbolsList.Add(symbolName, TheFutureSymbol);
            }
        }

        /// <summary>
        /// Returns null when groups are disabled. Otherwise it builds a tree lazily: the root
        /// module name maps to a top-level "Modules" group, reused when the link already has one;
        /// each parent module name gets a group under it; and a module flagged HasSubModules gets
        /// its own subgroup. With root Local, Rack1 under Local with children, and Card3 under
        /// Rack1, both Rack1's and Card3's symbols land in a Rack1 group directly under Modules.
        /// ModuleSymbolsRootGroupName must be set, because it is used as a key.
        /// </summary>
        private SymbolsGroup GetSymbolsGroup(IInternalSymbolsLink associatedLink, bool createsGroups, L5XModule module)
        {
			SymbolsGroup TheGroup = null;

			if (createsGroups == true)
			{
				if (_ModuleSymbolsGroupList.ContainsKey(ModuleSymbolsRootGroupName) == false)
				{
					SymbolsGroup RootGroup = associatedLink.GetSymbolsGroupByName(EditorRootModulesName);
					if (RootGroup == null)
					{
						RootGroup = new SymbolsGroup(associatedLink, null, EditorRootModulesName, EditorRootModulesName);
					}

					_ModuleSymbolsGroupList.Add(ModuleSymbolsRootGroupName, RootGroup);
				}

				_ModuleSymbolsGroupList.TryGetValue(module.ModuleParentName, out TheGroup);

				// not already built
				if (TheGroup == null)
				{
					TheGroup = new SymbolsGroup(associatedLink, _ModuleSymbolsGroupList[ModuleSymbolsRootGroupName], null, module.ModuleParentName);

					_ModuleSymbolsGroupList.Add(module.ModuleParentName, TheGroup);
				}

				if (module.HasSubModules == true)
				{
                    if (_ModuleSymbolsGroupList.ContainsKey(module.ModuleName) == false)
                    {
                        SymbolsGroup ParentGroup = _ModuleSymbolsGroupList[module.ModuleParentName];

						SymbolsGroup SubGroup = associatedLink.GetSymbolsGroupByName(module.ModuleName);
						if (SubGroup == null)
						{
							SubGroup = new SymbolsGroup(associatedLink, ParentGroup, null, module.ModuleName);
						}

						_ModuleSymbolsGroupList.Add(module.ModuleName, SubGroup);
                    }

                    TheGroup = _ModuleSymbolsGroupList[module.ModuleName];
				}
			}

            return TheGroup;
        }

        /// <summary>
        /// Setting the root name also stores it in L5XModule.RooteModuleName and adds a
        /// self-parented root entry to _ModuleList. The setter therefore needs _ModuleList to
        /// exist, and it throws on a duplicate name.
        /// </summary>
        private string ModuleSymbolsRootGroupName
        {
            get
            {
                return _ModuleSymbolsRootGroupName;
            }
            set
            {
                _ModuleSymbolsRootGroupName = value;
                L5XModule.RooteModuleName = value;
                _ModuleList.Add(value, new L5XModule { ModuleName = value, ModuleParentName = value });
            }
        }
        /// <summary>
        /// Write Output Document from stream
        /// </summary>
        protected override bool OnPublish(Stream DestinationContent)
        {
			// Writes a new document: the declaration, a root element stamped with
			// TargetedSchemaVersion, TargetedFenlevioSoftwareVersion and the link's name, owner
			// and last update date, then Controller holding DataTypes followed by Tags. Data types
			// are published first, because PublishSymbols checks _PublishedUserDefinedDataTypeList
			// to drop tags whose structure was not written. After saving, every modified flag on
			// the link is reset.
			_ListOfDataTypeToPublish = new Dictionary<string, DataTypeToPublish>();

            XmlDocument TheXmlDocument = new XmlDocument();

            // Documemt header part
            XmlDeclaration ProxyFileXmlHeaderProlog = TheXmlDocument.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            TheXmlDocument.AppendChild(ProxyFileXmlHeaderProlog);

            // Build also main tags
            XmlNode ProxyFileDataTypes = TheXmlDocument.CreateElement("RSLogix5000Content");
            AddAttribute(ProxyFileDataTypes, "SchemaRevision", TargetedSchemaVersion);
            AddAttribute(ProxyFileDataTypes, "SoftwareRevision", TargetedFenlevioSoftwareVersion);
			AddAttribute(ProxyFileDataTypes, "TargetName", _AssociatedLink.Name);
			AddAttribute(ProxyFileDataTypes, "TargetType", "Controller");
            AddAttribute(ProxyFileDataTypes, "ContainsContext", "false");
            AddAttribute(ProxyFileDataTypes, "Owner", _AssociatedLink.Manufacturer);
            // ExportDate uses ToLongDateString, so its text follows the current culture.
            AddAttribute(ProxyFileDataTypes, "ExportDate", _AssociatedLink.LastUpdateDate.ToLongDateString());
            AddAttribute(ProxyFileDataTypes, "ExportOptions", "DecoratedData AllProjDocTrans");
            TheXmlDocument.AppendChild(ProxyFileDataTypes);

            _PublishedUserDefinedDataTypeList = new List<string>();

            // Controller level
            XmlNode Controller = TheXmlDocument.CreateElement("Controller");
            ProxyFileDataTypes.AppendChild(Controller);

            // Data types
			XmlNode DataTypesNode = TheXmlDocument.CreateElement("DataTypes");
            Controller.AppendChild(DataTypesNode);

			PublishDataTypes(DataTypesNode, _ListOfDataTypes);

			// symbols
			XmlNode SymbolsNode = TheXmlDocument.CreateElement("Tags");
			Controller.AppendChild(SymbolsNode);

            PublishSymbols(SymbolsNode);

            _PublishedUserDefinedDataTypeList.Clear();
            _PublishedUserDefinedDataTypeList = null;

            TheXmlDocument.Save(DestinationContent);

            _AssociatedLink.ResetAllModifiedFlag();

			_ListOfDataTypeToPublish.Clear();
			_ListOfDataTypeToPublish = null;

            return true;
        }

		//
		// It is possible that structure use other structures
		// Behind the scene :
		// - parse of all structure and cumulate needed structure into a dictionary
		//    (It will give the clean number of structure to save)
		// - save structure from the end of the dictionary to avoid the premature use of a structure by another structure
		// Less structure to save and no recursion required
        //
        private void PublishDataTypes(XmlNode TheOwnerNode , DataTypeList FromList)
        {
			// Walks the list recursively and descends into every DataTypesGroup. It publishes only
			// user-defined types of Structure kind, in the order the lists enumerate them; arrays,
			// function blocks, custom strings and imported types are not written.
			foreach(DataTypeListItem ADataTypeListItem in FromList )
			{
				DataTypesGroup ADataTypesGroup = ADataTypeListItem as DataTypesGroup;
				if ( ADataTypesGroup != null )
				{
					PublishDataTypes(TheOwnerNode , ADataTypesGroup.DataTypes);
				}
				else
				{
					DataTypeBase ADataTypeBase = ADataTypeListItem as DataTypeBase;
					if(ADataTypeBase.Origin == OriginType.UserDefined && ((ADataTypeBase.Kind == ComplexDataTypeKind.Structure)))
					{
						PublishAStructure(ADataTypeListItem as StructureDataType, TheOwnerNode);
					}
				}
			}
        }

        /// <summary>
        /// Write a DUT in the XML part
        /// </summary>
        private void PublishAStructure(StructureDataType TheStructure , XmlNode TheOwnerNode)
        {
            // A structure is written only if it has at least one member and every field could be
            // exported, that is, ExportedFields equals the field count; otherwise the prepared
            // DataType node is discarded. For example, a structure with three fields, one of them
            // a two-dimensional array, exports two fields and is dropped, so its tags are dropped
            // too. Empty Member nodes for skipped fields never reach the output, because any
            // skipped field discards the whole type.
            int ExportedFields = 0;

			// save owner
			XmlNode DataTypeNode = TheOwnerNode.OwnerDocument.CreateElement("DataType");
            AddAttribute(DataTypeNode, "Name", TheStructure.Name);
			AddAttribute(DataTypeNode, "Class", "User");
			AddAttribute(DataTypeNode, "Family", "NoFamily");
            XmlNode MemberSectionNode = TheOwnerNode.OwnerDocument.CreateElement("Members");
            DataTypeNode.AppendChild(MemberSectionNode);

            // parse all fields
            foreach(Field AField in TheStructure.Fields)
            {
                XmlNode MemberNode = TheOwnerNode.OwnerDocument.CreateElement("Member");
                MemberSectionNode.AppendChild(MemberNode);

				string TypeName = SymbolTypeKindToUserType(AField.DataTypeKind);

                if (string.IsNullOrWhiteSpace(TypeName) == false || AField.AttachedType != null)
                {
					// The member is exported when its type has an elementary name, or when it is
					// attached to a non-array type or an array with no dimensions.
					if (string.IsNullOrWhiteSpace(TypeName) == false || AField.AttachedType.Kind != ComplexDataTypeKind.BaseOfArray || ((ArrayDataType)AField.AttachedType).NumberOfDimensions <= 0)
					{
                        // For an attached type its Name is written, so nested structures refer to
                        // each other by name. Each member is written with Dimension 0 and Hidden
                        // false.
                        if (string.IsNullOrWhiteSpace(TypeName) == true)
                        {
                            TypeName = AField.AttachedType.Name;
                        }

                        ExportedFields++;

						AddAttribute(MemberNode, "Name", AField.Name);
						AddAttribute(MemberNode, "DataType", TypeName);
						AddAttribute(MemberNode, "Dimension", "0");
						AddAttribute(MemberNode, "Hidden", "false");
						AddAttribute(MemberNode, "ExternalAccess", AccessModeToUserAccess(AField.Access));

						SaveMultiLanguageStringComment(MemberNode, AField.Comment, true);
					}
                }
            }

            // export only if at least data type has been detected
            if (MemberSectionNode.ChildNodes.Count > 0 && ExportedFields == TheStructure.Fields.Count)
            {
                TheOwnerNode.AppendChild(DataTypeNode);

                _PublishedUserDefinedDataTypeList.Add(TheStructure.Name);
            }
        }

        /// <summary>
        /// Write a Symbol in the XML part
        /// </summary>
        private void PublishSymbols(XmlNode TheOwnerNode)
        {
			// Only top-level items are examined: groups in _ListOfSymbols are skipped, and only
			// user-defined symbols with a defined kind are written. ExternalAccess is omitted for
			// AccessMode.No.
			foreach ( SymbolsListItem AnItem in _ListOfSymbols)
			{
				Symbol ASymbol = AnItem as Symbol;
				if ( ASymbol != null )
				{
					if (ASymbol.DataTypeKind != DataTypeKind.NotDefined )
					{
						if ( ASymbol.Origin == OriginType.UserDefined )
						{
							string TypeName;
							if ( ASymbol.DataTypeKind < DataTypeKind.NotDefined )
							{
								TypeName = SymbolTypeKindToUserType(ASymbol.DataTypeKind);
							}
							else
							{
								TypeName = ASymbol.AttachedType.Name;
								// A tag whose structure type PublishAStructure dropped or never
								// saw is skipped entirely, so the written Tags never name an
								// unwritten DataType.
								if(_PublishedUserDefinedDataTypeList.Contains(TypeName) == false)
								{
									continue;
								}
							}

							XmlNode TagNode = TheOwnerNode.OwnerDocument.CreateElement("Tag");
							TheOwnerNode.AppendChild(TagNode);

							AddAttribute(TagNode, "Name", ASymbol.Name);
							AddAttribute(TagNode, "TagType", "Base");
							AddAttribute(TagNode, "DataType", TypeName);

							AccessMode AccessMode = ((Symbol)AnItem).Access;
							if ( AccessMode != AccessMode.No )
							{
								AddAttribute(TagNode, "ExternalAccess", AccessModeToUserAccess(AccessMode));
							}

							SaveMultiLanguageStringComment(TagNode, ASymbol.Comment, true);

							// Only the StandAloneString kind gets a Data element. Its Length is
							// the symbol's StringLength, the same element LoadASymbol reads the
							// length from on import.
							if (ASymbol.DataTypeKind == DataTypeKind.StandAloneString )
							{
								XmlNode Node = TheOwnerNode.OwnerDocument.CreateElement("Data");
								AddAttribute(Node, "Format", "String");
								AddAttribute(Node, "Length", ASymbol.StringLength.ToString());
								TagNode.AppendChild(Node);
							}
						}
					}
				}
			}
        }

        private void PublishASymbol(SymbolsListItem TheItem, XmlNode TheOwnerNode)
        {
            Symbol ASymbol = TheItem as Symbol;

            if ( ASymbol == null) // Unsported group
            {
                foreach ( SymbolsListItem ASubItem in ((SymbolsGroup)TheItem).Symbols)
                {
                    PublishASymbol(ASubItem, TheOwnerNode);
                }
            }
            else
            {
                string TypeName = "";
                // It is an elementary symbol
                if (ASymbol.DataTypeKind < DataTypeKind.NotDefined )
                {
                    try 
                    {
                        TypeName = SymbolTypeKindToUserType(ASymbol.DataTypeKind);
                    }
                    catch
                    {
                        return;
                    }
                }
                else
                {
                    if(_ListOfDataTypeToPublish.TryGetValue(ASymbol.AttachedType.ID, out DataTypeToPublish ItemInList))
                    {
                        TypeName = ASymbol.AttachedType.Name;
                    }
                    else
                    {
                        return;
                    }
                }

                XmlNode ProxyFileTag = TheOwnerNode.OwnerDocument.CreateElement("Tag");
                TheOwnerNode.AppendChild(ProxyFileTag);

                AddAttribute(ProxyFileTag, "Name", ASymbol.Name);
                AddAttribute(ProxyFileTag, "TagType", "Base");
                AddAttribute(ProxyFileTag, "DataType", TypeName);

                TheOwnerNode.OwnerDocument.CreateElement("ConsumeInfo");
                TheOwnerNode.OwnerDocument.CreateElement("ProduceInfo");
                SaveMultiLanguageStringComment(ProxyFileTag, ASymbol.Comment, true);

                TheOwnerNode.OwnerDocument.CreateElement("Data");
                TheOwnerNode.OwnerDocument.CreateElement("ForceData");
            }
        }

        /// <summary>
        /// Creates the attribute through the node's owner document, so the node must belong to a
        /// document.
        /// </summary>
        public static void AddAttribute(XmlNode Node, string Name, string Value)
        {
            XmlAttribute TmpAttribute = Node.OwnerDocument.CreateAttribute(Name);
            TmpAttribute.Value = Value;
            Node.Attributes.Append(TmpAttribute);
        }

        /// <summary>
        /// Writes nothing for an empty comment. Each language becomes a LocalizedComment with a
        /// Lang attribute and its text in a CDATA section. GetDescription reads this shape back,
        /// taking the Lang attribute and the first child's text.
        /// </summary>
        private static void SaveMultiLanguageStringComment(XmlNode Owner, MultiLanguageString TheComment, bool AsDescription)
        {
            if ( TheComment.Count == 0 )
            {
                return;
            }

            XmlNode CommentNode;
            if ( AsDescription == true)
            {
                CommentNode = Owner.OwnerDocument.CreateElement("Description");
            }
            else
            {
                CommentNode = Owner.OwnerDocument.CreateElement("Comment");
            }

            foreach (string ALanguage in TheComment.Languages)
            {
                XmlNode LocalizeCommentNode = Owner.OwnerDocument.CreateElement("LocalizedComment");
                AddAttribute(LocalizeCommentNode, "Lang", ALanguage);
                // Assigning InnerXml makes the XML parser build the CDATA node, so the comment
                // text must not itself contain the CDATA closing sequence.
                LocalizeCommentNode.InnerXml = _BenginTagCDATA + TheComment.ToString(ALanguage, false) + "]]>";
                CommentNode.AppendChild(LocalizeCommentNode);
            }

            Owner.AppendChild(CommentNode);
        }

        //
        // abstract methods from SynchronousModuleBase
        //
        protected override bool UpdateLinkInformation(object TheSourceDocument)
        {
            // On update, the link identity is refreshed exactly as on a first load.
            return OnFillLinkInformationInfoFromSource(TheSourceDocument);
        }

        protected override bool CollectFutureSymbols(object TheSourceDocument)
        {
            // Builds _FutureSymbols for the update pass from three sources: module I/O symbols
            // copied with IEC-compatible names; program tags whose name is not already a key, each
            // given an L5XModule named after its program; and controller tags with no module. The
            // module field tells them apart later: module symbols have a parent name, program tags
            // a null parent name, and controller tags no module at all.
            if ( CollectSourceSymbolsToBeLoaded(TheSourceDocument) == false)
            {
                return false;
            }

            // to find if a program exist for same data
            L5XFile TheL5XFile = TheSourceDocument as L5XFile;

			foreach(FutureSymbol ASymbol in _ModuleSymbolsList.Values)
			{
				FutureSymbol TheFutureSymbol = new FutureSymbol();
				TheFutureSymbol.SymbolName = Utilities.MakeItemNameIECCompatibleName(ASymbol.SymbolName);
				TheFutureSymbol.DataTypeName = ASymbol.DataTypeName;
				TheFutureSymbol.Module = ASymbol.Module;
                _FutureSymbols.Add(TheFutureSymbol.ResolvingKey, TheFutureSymbol);
			}
			
			foreach (XmlNode ProgramNode in TheL5XFile.Document.DocumentElement.SelectNodes("/RSLogix5000Content/Controller/Programs/Program"))
			{
				XmlNodeList TagNodes = ProgramNode.SelectNodes("Tags/Tag");
				if (TagNodes.Count > 0)
				{
					string ProgramName = ProgramNode.Attributes["Name"].Value;
                    // A program's group is reused when the link already has one with that name, so
                    // an update does not create a second group for the same program. The node's
                    // description is added to that group again.
                    SymbolsGroup AGroup = _AssociatedLink.GetSymbolsGroupByName(ProgramName);
                    if ( AGroup == null )
                    {
					    AGroup = new SymbolsGroup(_AssociatedLink, null);
					    AGroup.Name = ProgramName;
                    }

					SetDescriptionTo(ProgramNode, AGroup.Comment);

					foreach (XmlNode Node in TagNodes)
					{
						string Name = Node.Attributes["Name"].Value;
						if(_FutureSymbols.ContainsKey(Name) == false)
						{
							// Only ModuleName is set on this L5XModule and ModuleParentName stays
							// null, which is how UpdateProgramSymbols picks program tags out of
							// _FutureSymbols.
							L5XModule TheL5XModule = new L5XModule();
							TheL5XModule.ModuleName = AGroup.Name;

							CollectFutureSymbols(Node, TheL5XModule);
						}
					}
				}
			}
			
			foreach (XmlNode Node in  TheL5XFile.Document.DocumentElement.SelectSingleNode("/RSLogix5000Content/Controller/Tags").ChildNodes  )
			{
					// Controller tags are added without a duplicate check, and
					// CollectFutureSymbols(XmlNode, ...) uses Dictionary.Add, so a key already
					// present throws.
					CollectFutureSymbols(Node, null);
			}

            return true;
        }

        /// <summary>
        /// Turns a tag node into a FutureSymbol. For an alias, DataTypeName receives the AliasFor
        /// path instead of a type; otherwise it gets the DataType plus any array suffix, such as
        /// "REAL[20]". The name is made IEC-compatible, and access and descriptions are read from
        /// the node; Description is null when the node has none.
        /// </summary>
        private void CollectFutureSymbols(XmlNode TheTagNode, L5XModule TheL5XModule)
        {
            string SymbolName = TheTagNode.Attributes["Name"].Value;
            bool IsAlias = TheTagNode.Attributes["TagType"].Value == "Alias";
            string TypeName = string.Empty;

            if (IsAlias == false)
            {
                TypeName = TheTagNode.Attributes["DataType"].Value;

                int Dimension;
                if (IsArray(TheTagNode, "Dimensions", out Dimension) == true)
                {
                    TypeName += "[" + Dimension.ToString() + "]";
                }
            }
            else
            {
                TypeName = TheTagNode.Attributes["AliasFor"].Value;
            }

            AccessMode AccessMode = GetAccessMode(TheTagNode);

            FutureSymbol TheFutureData = new FutureSymbol();
            TheFutureData.SymbolName = Utilities.MakeItemNameIECCompatibleName(SymbolName);
            TheFutureData.DataTypeName = TypeName;
            TheFutureData.IsAlias = IsAlias;
            TheFutureData.AccessMode = AccessMode;
            TheFutureData.Module = TheL5XModule;
            TheFutureData.Description = GetDescription(TheTagNode);
            _FutureSymbols.Add(TheFutureData.ResolvingKey, TheFutureData);
        }

        /// <summary>
        /// Decides which existing types are rewritten from the source; only those whose ID is still
        /// an entry in _DataTypesToProcess qualify. With a stored signature, a type is updated only
        /// when the source also has a signature and the two differ, such as stored A and source B.
        /// Without a stored signature, user types, add-on instructions, Unknown entries and
        /// predefined arrays are updated, while predefined and module structures are not updated
        /// here.
        /// </summary>
        protected override bool UpdateDataTypes( object SourceContent )
        {
            foreach (ExistingDataType AnExistingDataType in  _ExistingDataTypes.Values)
            {
                SourceDataTypeElement FutureDataType;

                if (_DataTypesToProcess.TryGetValue(AnExistingDataType.TheDataType.ID, out FutureDataType) == true )
                {
                    bool UpdateTheDataType = false;

                    if (AnExistingDataType.TheDataType.Signature != null)
                    {
                        if (FutureDataType.Signature != null &&
                            AnExistingDataType.TheDataType.Signature.ToString() != FutureDataType.Signature)
                        {
                            UpdateTheDataType = true;
                        }
                    }
                    else
                    {
                        if (FutureDataType.KindOfDataType == OriginOfDataType.UserDefined ||
                             FutureDataType.KindOfDataType == OriginOfDataType.AddOnInstructionDefined ||
                             FutureDataType.KindOfDataType == OriginOfDataType.Unknown ||
                             FutureDataType.KindOfDataType == OriginOfDataType.PreDefinedArray )
                        {
                            UpdateTheDataType = true;
                        }
                    }
                
                    if ( UpdateTheDataType == true )
                    {
                        UpdateADataType(FutureDataType, AnExistingDataType);
                        AnExistingDataType.HasBeenUpdated = true;
                    }
                }
            }

            return true;
        }

        private void UpdateADataType(SourceDataTypeElement futureDataType, ExistingDataType existingDataType)
        {
            // Marking Done and pointing CorrespondingLoadedType at the existing type makes
            // ResolveDataType return this existing instance instead of building a new one from the
            // source. Predefined arrays are only linked this way; their contents are not
            // rewritten.
            futureDataType.Done = true;
            futureDataType.CorrespondingLoadedType = existingDataType.TheDataType;

            switch ( futureDataType.KindOfDataType )
            {
                case OriginOfDataType.PreDefinedStructure:
                    UpdatePreDefinedStructureDataType(futureDataType, existingDataType);
                    break;
                case OriginOfDataType.UserDefined:
                    UpdateUserDefinedDataType(futureDataType, existingDataType);
                    break;
                case OriginOfDataType.AddOnInstructionDefined:
                    UpdateAddOnInstructionDataType(futureDataType, existingDataType);
                    break;

                // Module-defined structures use the predefined structure updater, because both
                // read the same member node shapes.
                case OriginOfDataType.ModuleDefined: UpdatePreDefinedStructureDataType(futureDataType, existingDataType);
                    break;

                case OriginOfDataType.PreDefinedArray:
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Reads the members as LoadAStructureDataType does, including the "[Dimensions]" suffix
        /// for arrays, but into FieldInfo records numbered 0, 1, 2 in document order, which
        /// UpdateStructureDataType then applies. Access is read from ExternalAccess. Two members
        /// with the same name make Dictionary.Add throw.
        /// </summary>
        private void UpdatePreDefinedStructureDataType(SourceDataTypeElement futureDataType, ExistingDataType existingDataType)
        {
            XmlNode TheStructureNode = futureDataType.SourceLocation;

            Dictionary<string, FieldInfo> FieldInfoList = new Dictionary<string, FieldInfo>();

            uint FieldOrder = 0; 

            // Read the members
            foreach (XmlNode MemberNode in TheStructureNode.ChildNodes)
            {
                // Get base attribute of the member
                string Name = MemberNode.Attributes["Name"].Value;
                string DataType = string.Empty;

                // Access to data type
                switch (MemberNode.Name)
                {
                    case "DataValueMember":
                    case "StructureMember":
                        // Access to the associated structure data type name
                        DataType = MemberNode.Attributes["DataType"].Value;
                        break;

                    case "ArrayMember":
                        // Access to the associated array data type name
                        DataType = MemberNode.Attributes["DataType"].Value;

                        // Add dimension
                        string Dimensions = MemberNode.Attributes["Dimensions"].Value;
                        DataType += "[" + Dimensions + "]";
                        break;

                    default:
                        DataType = MemberNode.Attributes["Type"].Value;
                        break;
                }

                AccessMode AccessMode  = GetAccessMode(MemberNode);
                    
                FieldInfo AFieldInfo = new FieldInfo(Name, DataType);
                AFieldInfo.FieldOrder = FieldOrder;
                AFieldInfo.FieldAccessMode = AccessMode;

                FieldInfoList.Add(AFieldInfo.FieldName, AFieldInfo);

                FieldOrder++;
            }

            UpdateStructureDataType(existingDataType, FieldInfoList);

            FieldInfoList.Clear();
            FieldInfoList = null;
        }

        /// <summary>
        /// Update counterpart of LoadASourceUserDataType. StringFamily types are refreshed as
        /// custom strings. For structures, each visible member under Members/Member becomes a
        /// FieldInfo with consecutive orders and its description. Both the Hidden and the Dimension
        /// attribute are required here, and a missing one throws.
        /// </summary>
        private void UpdateUserDefinedDataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            // Access to the structure description in read file
            XmlNode StructureNode = TheFutureDataType.SourceLocation;
            string DataTypeFamily = string.Empty;

            XmlAttribute FamilyGet = TheFutureDataType.SourceLocation.Attributes["Family"];
            if (FamilyGet != null)
            {
                DataTypeFamily = FamilyGet.Value;
            }

            if (DataTypeFamily == "StringFamily")
            {
                UpdateCustomStringDataType(TheFutureDataType, TheExistingDataType);
                return;
            }

            // consider data un source file and update into the memory (if needed) for fields only found into the source
            Dictionary<string, FieldInfo> FieldInfoList = new Dictionary<string, FieldInfo>();

            uint FieldOrder = 0;

            // Read the members nodes
            foreach (XmlNode MemberNode in StructureNode.SelectNodes("Members/Member"))
            {
                bool Hidden = false;
                bool.TryParse(MemberNode.Attributes["Hidden"].Value, out Hidden);
                if (Hidden == false)
                {
                    // Read base attributes of current member node
                    string Name = MemberNode.Attributes["Name"].Value;
                    string DataType = MemberNode.Attributes["DataType"].Value;
                    int Dimension;

                    int.TryParse(MemberNode.Attributes["Dimension"].Value, out Dimension);
                    if (Dimension > 0)
                    {
                        DataType += "[" + Dimension.ToString() + "]";
                    }

                    AccessMode AccessMode = GetAccessMode(MemberNode);

                    FieldInfo AFieldInfo = new FieldInfo(Name, DataType);
                    AFieldInfo.FieldOrder = FieldOrder;
                    AFieldInfo.FieldAccessMode = AccessMode;
                    SetDescriptionTo(MemberNode, AFieldInfo.FieldDesciption);

                    FieldInfoList.Add(AFieldInfo.FieldName, AFieldInfo);
                    FieldOrder++;
                }
            }

            UpdateStructureDataType(TheExistingDataType, FieldInfoList);

            FieldInfoList.Clear();
            FieldInfoList = null;
        }

        /// <summary>
        /// Applies the source field list to an existing structure in three steps. RemoveFields
        /// disposes fields missing from the source and marks matching infos as existing; infos
        /// still in NewField state are then added; finally UpdateFields realigns order, type,
        /// access and comment of the matched fields. RemoveFields must run first, because it is
        /// what takes matched infos out of NewField. A type that is not a structure is first
        /// replaced, and the replacement is stored back on existingDataType.
        /// </summary>
        private void UpdateStructureDataType(ExistingDataType existingDataType, Dictionary<string, FieldInfo> fieldInfoList )
        {
            StructureDataType TheLocalStructure;
            if (existingDataType.TheDataType.Kind != ComplexDataTypeKind.Structure)
            {
                TheLocalStructure = existingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Structure) as StructureDataType;
                existingDataType.TheDataType = TheLocalStructure;
            }
            else
            {
                TheLocalStructure = existingDataType.TheDataType as StructureDataType;
            }

            // suppress from the list fields whose name does not appears into source file
            RemoveFields(TheLocalStructure.Fields, fieldInfoList);
            foreach(FieldInfo AfieldInfo in fieldInfoList.Values)
            {
                if ( AfieldInfo.FieldState == FieldInfo.FieldStateType.NewField)
                {
                    AddField(TheLocalStructure.Fields, AfieldInfo);
                }
            }

            UpdateFields(TheLocalStructure.Fields, fieldInfoList);
        }

        private void UpdateCustomStringDataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            NamedBasicDataType TheLocalCustomStringType;
            // The existing type is converted to Custom kind when needed, and the replacement is
            // stored back. It is then forced to a user-defined string type with the length of the
            // DATA member; GetCustomStringSize gives -1 when the source has no such member.
            if (TheExistingDataType.TheDataType.Kind != ComplexDataTypeKind.Custom)
            {
                TheLocalCustomStringType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Custom) as NamedBasicDataType;
                TheExistingDataType.TheDataType = TheLocalCustomStringType;
            }
            else
            {
                TheLocalCustomStringType = TheExistingDataType.TheDataType as NamedBasicDataType;
            }

            TheLocalCustomStringType.OverridenType = DataTypeKind.StandAloneString;
            TheLocalCustomStringType.Origin = OriginType.UserDefined;

            int TheCustomStringSize = GetCustomStringSize(TheFutureDataType.SourceLocation);
            if (TheLocalCustomStringType.StringLength != TheCustomStringSize)
            {
                TheLocalCustomStringType.StringLength = TheCustomStringSize;
            }
		}

        /// <summary>
		/// Created the data declaration into the structure or the function block , for all methods
		/// </summary>
        private void AddField(FieldList TheFieldList, FieldInfo TheFieldInfo)
        {
			// Creates a field at the FieldInfo's order, applies the same elementary and
			// string-length rules as the loaders, then copies access and description. A field
			// whose type does not resolve is not created. Each owner type that receives a field is
			// recorded once in _NewFields, so that UpdateSymbols can rebuild the sub-addresses of
			// symbols using that type.
			DataTypeKind DataTypeKind;
            DataTypeBase ComplexDataType;

            if (ResolveDataType(TheFieldInfo.FieldTypeName, null, out DataTypeKind, out ComplexDataType) == true)
            {
                Field Field = new Field(TheFieldList, TheFieldInfo.FieldOrder, null, TheFieldInfo.FieldName);

                if ( DataTypeKind <= DataTypeKind.NotDefined)
				{
					Field.DataTypeKind = DataTypeKind;
					Field.UserVisibleTypeName = TheFieldInfo.FieldTypeName;

                    switch (DataTypeKind)
					{
					case DataTypeKind.StandAloneString:
						Field.StringLength = L5XFile.DefaultStringLength;
						break;

					case DataTypeKind.StandAloneString16Char:
						Field.DataTypeKind = DataTypeKind.StandAloneString;
						Field.StringLength = L5XFile.String16Length;
                        Field.UserVisibleTypeName = "STRING";
							break;
						
					case DataTypeKind.StandAloneString32Char:
						Field.DataTypeKind = DataTypeKind.StandAloneString;
						Field.StringLength = L5XFile.String32Length;
                        Field.UserVisibleTypeName = "STRING";
							break;
					}
				}
				else
				{
                    // A complex kind without a type object is reported as an unresolved data type,
                    // and the field is still created with no attached type.
                    if (ComplexDataType != null)
                    {
                        Field.AttachedType = ComplexDataType;
                    }
                    else
                    {
                        string ErrorMessage = "New field " + TheFieldInfo.FieldName + " as unresolved Data type " + TheFieldInfo.FieldTypeName + " in " + _ConnectionInfo.IdentifierName ;
                        LogHelper.Error(ErrorMessage);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SymbolDefinition, ErrorMessage);
                        RaiseError(ErrorCodes.ImportedDataCheck , ErrorMessage);
                        Field.AttachedType = ComplexDataType;
                    }

					if ( Field.DataTypeKind == DataTypeKind.StandAloneArray && ((ArrayDataType)Field.AttachedType).Origin == OriginType.DynamicallyDefined)
					{
						 Field.UserVisibleTypeName = TheFieldInfo.FieldTypeName;
					}
				}

                Field.Access = TheFieldInfo.FieldAccessMode;
                Field.Comment.CloneFrom(TheFieldInfo.FieldDesciption);

                Field.Address.UnlocatedAddress.Name = "." + Field.Name;

                if ( _NewFields == null )
                {
                    _NewFields = new List<string>();
                }

                if ( _NewFields.Contains(Field.OwnerType.ID) == false)
                {
                    _NewFields.Add(Field.OwnerType.ID);
                }
            }
        }

		/// <summary>
		/// Removed "field whose name in field list is NOT in TheDataInfoList"
		/// </summary>
        private void RemoveFields(FieldList fieldList, Dictionary<string, FieldInfo> fieldInfoList)
        {
            // Runs from the last index down, so that if disposing a field removes it from the
            // list, the positions still to be visited do not shift. Matched infos move to
            // ExsistingField, which keeps the add step from adding them again.
            for (int AFieldPos = fieldList.Count - 1; AFieldPos >= 0; AFieldPos--)
            {
                var Afield = fieldList[AFieldPos];
                FieldInfo FieldFound = null;
                if ( fieldInfoList.TryGetValue(Afield.Name,  out FieldFound) == true)
                {
                    FieldFound.FieldState = FieldInfo.FieldStateType.ExsistingField;
                }
                else
                {
                    Afield.Dispose();
                }
            }
        }

        /// <summary>
        /// For fields with the same name but at different position :
        /// Re-order single Fields : puts them with the same order as it is into data in the L5K
        /// </summary>
        private void UpdateFields(FieldList TheFieldList, Dictionary<string, FieldInfo> FieldInfoList)
        {
			// Iterates a snapshot, so that changes made to fields during the loop cannot disturb
			// the enumeration. Only infos that matched an existing field are applied, because
			// fields just added were fully set up by AddField. FieldOrder is changed only when it
			// differs.
			foreach (Field AfieldInList in TheFieldList.ToArraySnapshoot())
			{
				FieldInfo AfieldInfo = null;
				if (FieldInfoList.TryGetValue(AfieldInList.Name, out AfieldInfo) == true && AfieldInfo.FieldState != FieldInfo.FieldStateType.NewField)
				{
					if (AfieldInList.FieldOrder != AfieldInfo.FieldOrder)
					{
						AfieldInList.FieldOrder = AfieldInfo.FieldOrder;
					}

					DataTypeKind DataTypeKind;
					DataTypeBase ComplexDataType;

					// When the recorded type name does not resolve, the field keeps its previous
					// type, access and comment; only its order, set above, has changed.
					if (ResolveDataType(AfieldInfo.FieldTypeName, null, out DataTypeKind, out ComplexDataType) == true)
					{
						if (DataTypeKind <= DataTypeKind.NotDefined)
						{
							AfieldInList.DataTypeKind = DataTypeKind;
							AfieldInList.UserVisibleTypeName = AfieldInfo.FieldTypeName;

							switch (DataTypeKind)
							{
								case DataTypeKind.StandAloneString:
									AfieldInList.StringLength = L5XFile.DefaultStringLength;
									break;

								case DataTypeKind.StandAloneString16Char:
									AfieldInList.DataTypeKind = DataTypeKind.StandAloneString;
									AfieldInList.StringLength = L5XFile.String16Length;
									AfieldInList.UserVisibleTypeName = "STRING";
									break;

								case DataTypeKind.StandAloneString32Char:
									AfieldInList.DataTypeKind = DataTypeKind.StandAloneString;
									AfieldInList.StringLength = L5XFile.String32Length;
									AfieldInList.UserVisibleTypeName = "STRING";
									break;
							}
						}
						else
						{
							AfieldInList.AttachedType = ComplexDataType;

							if (AfieldInList.DataTypeKind == DataTypeKind.StandAloneArray && ((ArrayDataType)AfieldInList.AttachedType).Origin == OriginType.DynamicallyDefined)
							{
								AfieldInList.UserVisibleTypeName =  AfieldInfo.FieldTypeName;
							}
						}


						AfieldInList.Access = AfieldInfo.FieldAccessMode;
						AfieldInList.Comment.CloneFrom(AfieldInfo.FieldDesciption);
					}
				}
			}
        }

        /// <summary>
        /// Builds input and output FieldInfo lists from Parameters and numbers each list
        /// separately: two inputs and one output give input orders 0 and 1 and output order 0. For
        /// version 16, EnableIn and EnableOut take order 0 in their lists and shift the others by
        /// one. Any Usage other than "Input" goes to the output list, as in
        /// LoadAddOnInstructionDataType.
        /// </summary>
        private void UpdateAddOnInstructionDataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            // consider data un source file and update into the memory (if needed) for fields only found into the source
            Dictionary<string, FieldInfo> TheInFieldList = new Dictionary<string, FieldInfo>();
            Dictionary<string, FieldInfo> TheOutFieldList = new Dictionary<string, FieldInfo>();

            uint InFieldOrder = 0;
            uint OutFieldOrder = 0;

            // Hidden pins for new version
			if (_RsLogixVersion == 16)
			{
				FieldInfo EnableInInfo = new FieldInfo("EnableIn", "BOOL");
				EnableInInfo.FieldOrder = InFieldOrder++;
				TheInFieldList.Add(EnableInInfo.FieldName, EnableInInfo);

				FieldInfo EnableOutInfo = new FieldInfo("EnableOut", "BOOL");
				EnableOutInfo.FieldOrder = OutFieldOrder++;
				TheOutFieldList.Add(EnableOutInfo.FieldName, EnableOutInfo);
			}

            // Access to parameters list 
            foreach ( XmlNode AParameter in TheFutureDataType.SourceLocation.SelectSingleNode("Parameters").ChildNodes)
            {
                // Read current node parameters
                string ParameterName = AParameter.Attributes["Name"].Value;
                string ParameterTypeName = AParameter.Attributes["DataType"].Value;
                string Usage = AParameter.Attributes["Usage"].Value;

                FieldInfo AFieldInfo = new FieldInfo(ParameterName, ParameterTypeName);
                SetDescriptionTo(AParameter, AFieldInfo.FieldDesciption);
                AFieldInfo.FieldAccessMode = GetAccessMode(AParameter);

                // act as if we parse variable parts
				if (Usage == "Input")
				{
                    AFieldInfo.FieldOrder = InFieldOrder++;
                    TheInFieldList.Add(AFieldInfo.FieldName, AFieldInfo);
                }
                else
				{
                    AFieldInfo.FieldOrder = OutFieldOrder++;
                    TheOutFieldList.Add(AFieldInfo.FieldName, AFieldInfo);
                }
            }

            UpdateFunctionBlockDataType(TheExistingDataType, TheInFieldList, TheOutFieldList);

            TheInFieldList.Clear();
            TheOutFieldList.Clear();
            TheInFieldList = null;
            TheOutFieldList = null;
        }

        /// <summary>
        /// Same three-step reconciliation as UpdateStructureDataType, applied separately to the
        /// input and output field lists after the existing type has been converted to a function
        /// block where needed.
        /// </summary>
        private void UpdateFunctionBlockDataType(ExistingDataType TheExistingDataType, Dictionary<string, FieldInfo> TheInFieldList, Dictionary<string, FieldInfo> TheOutFieldList)
        {
            FunctionBlockDataType TheFunctionBlock;
            if (TheExistingDataType.TheDataType.Kind != ComplexDataTypeKind.FunctionBlock)
            {
                TheFunctionBlock = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.FunctionBlock) as FunctionBlockDataType;
                TheExistingDataType.TheDataType = TheFunctionBlock;
            }
            else
            {
                TheFunctionBlock = TheExistingDataType.TheDataType as FunctionBlockDataType;
            }

            // suppress from the list fields whose name does not appears into source file
            RemoveFields(TheFunctionBlock.InputFields, TheInFieldList);
            RemoveFields(TheFunctionBlock.OutputFields, TheOutFieldList);

            // Add fields into DUT to match source content
            foreach (FieldInfo AfieldInfo in TheInFieldList.Values)
            {
                if ( AfieldInfo.FieldState == FieldInfo.FieldStateType.NewField)
                {
                    AddField(TheFunctionBlock.InputFields, AfieldInfo);
                }
            }

            foreach (FieldInfo AfieldInfo in TheOutFieldList.Values)
            {
                if ( AfieldInfo.FieldState == FieldInfo.FieldStateType.NewField)
                {
                    AddField(TheFunctionBlock.OutputFields, AfieldInfo);
                }
            }

            UpdateFields(TheFunctionBlock.InputFields, TheInFieldList);
            UpdateFields(TheFunctionBlock.OutputFields, TheOutFieldList);
        }

        /// <summary>
        /// Update pass for symbols. Module symbols are walked down the module tree from the root,
        /// then program tags are handled, then controller tags. Each is created when no existing
        /// symbol matches, or updated in place and marked HasBeenUpdated. Aliases deferred during
        /// these passes are loaded afterwards. Finally, symbols whose type gained fields have their
        /// sub-addresses rebuilt.
        /// </summary>
        protected override bool UpdateSymbols( object SourceContent )
        {
			L5XFile TheL5XFile = (L5XFile)SourceContent;

			// Alias symbols are updated later when target symbol
			_AliasSymbolList = new Dictionary<string, FutureSymbol>();

			// Controller synbols own to modules
			UpdateModuleSymbolsByGroup(ModuleSymbolsRootGroupName);

			UpdateProgramSymbols(TheL5XFile);

			UpdateTagsSymbols(TheL5XFile);

			// Aliases are created only after all base symbols exist, because LoadAliasSymbol looks
			// up its target symbol by name on the link.
			foreach ( FutureSymbol ASymbol in _AliasSymbolList.Values)
			{
				if (ASymbol.Done == false)
				{
					LoadAliasSymbol(_AliasSymbolList, ASymbol, null);
				}
			}
			
            // Update alias' sub content
            if ( _NewFields != null && _NewFields.Count  > 0 )
            {
                // _NewFields holds owner type IDs recorded by AddField. Every existing symbol
                // attached to one of those types has its sub-symbol addresses recomputed, so the
                // new members get addresses.
                foreach ( string ASymboleName in _NewFields)
                {
                    foreach ( ExistingSymbolListItem TheOwningSymbol in _ExistingSymbols.Values.Where(v => v.TheSymbol.AttachedType != null && v.TheSymbol.AttachedType.ID == ASymboleName).ToList() )
                    {
                        // Sub-addresses are rebuilt from the symbol's own address.
                        if ( TheOwningSymbol.TheSymbol.ManageSubElements == true )
                        {
                            UpdateSubSymbolAddress(TheOwningSymbol.TheSymbol);
                        }
                    }
                }
                _NewFields.Clear();
                _NewFields = null;
            }

			_AliasSymbolList.Clear();
			_AliasSymbolList = null;

            return true;
        }

        private void UpdateModuleSymbolsByGroup(string TheGroupName)
        {
            // Processes the future symbols whose module has TheGroupName as its parent, creating
            // or updating each in its module's group. The root is its own parent, so the first
            // call with the root name covers the root's own symbols and its direct children. It
            // then recurses once per distinct child module name, excluding TheGroupName itself,
            // which keeps the root from recursing into itself. With root Local and child Rack1,
            // Local's call handles both, then calls itself for Rack1.
            foreach ( FutureSymbol ASymbol in _FutureSymbols.Values.Where(f=>f.Module != null && f.Module.ModuleParentName == TheGroupName).ToList() )
            {
                SymbolsGroup AGroup = GetSymbolsGroup(_AssociatedLink, _CreatesGroups, ASymbol.Module);

                ExistingSymbolListItem TheExistingSymbol;
                // Module symbols are matched to existing symbols by SymbolName, which
                // CollectFutureSymbols has already made IEC-compatible.
                if ( _ExistingSymbols.TryGetValue(ASymbol.SymbolName, out TheExistingSymbol) == false)
                {
                    LoadASymbol(ASymbol, AGroup);
                }
                else
                {
                    UpdateASymbol(ASymbol, TheExistingSymbol, AGroup);
                    TheExistingSymbol.HasBeenUpdated = true;
                }

            }

            // This recurses once per child module, with that module as the parent, so that child
            // modules' symbols are processed after their parent's.
            foreach ( string AModuleName in _FutureSymbols.Values.Where(f=>f.Module != null && f.Module.ModuleParentName == TheGroupName && f.Module.ModuleName != TheGroupName).Select(f=>f.Module.ModuleName).Distinct().ToList() )
            {
                UpdateModuleSymbolsByGroup(AModuleName);
            }
        }

        private void UpdateProgramSymbols(L5XFile TheL5XFile)
        {
            // Update existing symbols and create new one
            foreach ( FutureSymbol ASymbol in _FutureSymbols.Values.Where(f=>f.Module != null && f.Module.ModuleParentName == null).ToList() )
            {
                // Program tags are the future symbols whose module has a null parent name. Their
                // group is looked up by program name; CollectFutureSymbols created or reused it.
                // New aliases that carry a SymbolDefinition are deferred to _AliasSymbolList, and
                // other new tags are created at once.
                SymbolsGroup AGroup = _AssociatedLink.GetSymbolsGroupByName(ASymbol.Module.ModuleName);

                ExistingSymbolListItem TheExistingSymbol;
                if ( _ExistingSymbols.TryGetValue(ASymbol.SymbolName, out TheExistingSymbol) == false)
                {
                    if ( ASymbol.SymbolDefinition != null && ASymbol.IsAlias == true )
                    {
                        _AliasSymbolList.Add(ASymbol.SymbolName , ASymbol);
                    }
                    else
                    {
                        LoadASymbol(ASymbol, AGroup);
                    }
                }
                else
                {
                    UpdateASymbol(ASymbol, TheExistingSymbol, AGroup);
                    TheExistingSymbol.HasBeenUpdated = true;
                }
            }
        }

        private void UpdateTagsSymbols(L5XFile TheL5XFile)
        {
            // Update existing symbols and create new one
            foreach ( FutureSymbol ASymbol in _FutureSymbols.Values.Where(f=>f.Module == null).ToList() )
            {
                ExistingSymbolListItem TheExistingSymbol;
                // Controller tags have no module and are matched by ResolvingKey rather than
                // SymbolName. They stay outside any group, and updating one with a null group
                // takes it out of any group it was in.
                if ( _ExistingSymbols.TryGetValue(ASymbol.ResolvingKey, out TheExistingSymbol) == false)
                {
                    if ( ASymbol.SymbolDefinition != null && ASymbol.IsAlias == true )
                    {
                        _AliasSymbolList.Add(ASymbol.SymbolName , ASymbol);
                    }
                    else
                    {
                        LoadASymbol(ASymbol, null);
                    }
                }
                else
                {
                    UpdateASymbol(ASymbol, TheExistingSymbol, null);
                    TheExistingSymbol.HasBeenUpdated = true;
                }
            }
        }

        /// <summary>
        /// Refreshes an existing symbol from its FutureSymbol. For an alias, the target is looked
        /// up in _FutureSymbols under DataTypeName, prefixed "GroupName." when a group name is set,
        /// and the target's type name is resolved; a target that is itself an alias is followed
        /// recursively first. When nothing resolves, the symbol is left untouched.
        /// </summary>
        private void UpdateASymbol(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol, SymbolsGroup TheSymbolsGroup)
        {
			bool IsFound = false;
            DataTypeKind DataTypeKind = DataTypeKind.Unknown;
            DataTypeBase ComplexDataType = null;

            // If Alias : the alias tag (TheFutureSymbol) could be a bare alias or an alias with address decorators, effecting the data type
            // If Alias : The Symbol (ref symbol) is never an alias, or it cannot be
            if (TheFutureSymbol.IsAlias == true)
            {
                FutureSymbol ReferenceToSymbol;
				string ReferenceToSymbolName = TheFutureSymbol.DataTypeName;

				// The name could be decorated by the controller scope routine
				if (string.IsNullOrEmpty(TheFutureSymbol.GroupName) == false )
				{
					ReferenceToSymbolName = TheFutureSymbol.GroupName + "." + ReferenceToSymbolName;
				}

				if (_FutureSymbols.TryGetValue(ReferenceToSymbolName , out ReferenceToSymbol) == true)
                {
					if (ReferenceToSymbol.IsAlias == true)
					{
						UpdateASymbol(ReferenceToSymbol, TheExistingSymbol, TheSymbolsGroup);
					}

					IsFound = ResolveDataType(ReferenceToSymbol.DataTypeName, null, out DataTypeKind, out ComplexDataType);
                }
            }
            else
            {
                IsFound = ResolveDataType(TheFutureSymbol.DataTypeName, null, out DataTypeKind, out ComplexDataType);
            }

            // if symbol not resolved, we could decide to delete it (far to be obvious according to symbol tagging strategy)
            if (IsFound == true)
            {
                // DataType as changed
                if (ComplexDataType != TheExistingSymbol.TheSymbol.AttachedType )
                {
                    // A different attached type is assigned directly, including a change between a
                    // complex type and none. Only when the attached type is unchanged is the
                    // elementary kind compared, and a change to StandAloneString resets the length
                    // to the default.
                    TheExistingSymbol.TheSymbol.AttachedType = ComplexDataType;
                }
                else
                {
                    // simple data type as changed
                    if (DataTypeKind != TheExistingSymbol.TheSymbol.DataTypeKind)
                    {
                        TheExistingSymbol.TheSymbol.DataTypeKind = DataTypeKind;
                        // update string size, if needed
                        if (DataTypeKind == DataTypeKind.StandAloneString)
                        {
                            TheExistingSymbol.TheSymbol.StringLength = L5XFile.DefaultStringLength;
                        }
                    }
                }

                // Update Access mode, if needed
                if ( TheExistingSymbol.TheSymbol.Access != TheFutureSymbol.AccessMode)
                {
                    TheExistingSymbol.TheSymbol.Access = TheFutureSymbol.AccessMode;
                }

                // Update comments if needed
                if (TheFutureSymbol.Description != null)
                {
                    // Comments follow the source. An empty description set clears all languages;
                    // otherwise each source language is set and every language not in the source
                    // is removed, as in UpdateDescriptionTo.
                    if (TheFutureSymbol.Description.Count == 0)
                    {
                        if ( TheExistingSymbol.TheSymbol.Comment.Count > 0)
                        {
                            TheExistingSymbol.TheSymbol.Comment.DeleteAll();
                        }
                    }
                    else
                    {
                        List<string> lang = new List<string>();

                        // add all others language from XML file to MLString
                        foreach (KeyValuePair<string, string> ADescription in  TheFutureSymbol.Description)
                        {
                            TheExistingSymbol.TheSymbol.Comment.SetString(ADescription.Value, ADescription.Key);
                            lang.Add(ADescription.Key);
                        }

                        // remove all languages not found into XML file
                        foreach (string ALanguage in TheExistingSymbol.TheSymbol.Comment.Languages)
                        {
                            if (lang.Contains(ALanguage) == false)
                            {
                                TheExistingSymbol.TheSymbol.Comment.RemoveLanguage(ALanguage);
                            }
                        }

                        lang.Clear();
                        lang = null;
                    }
                }
                else
                {
                    // no data into source file
                    if (TheExistingSymbol.TheSymbol.Comment.Count > 0)
                    {
                        // A null Description, which GetDescription returns when the tag has no
                        // Description node, also clears the comment.
                        TheExistingSymbol.TheSymbol.Comment.DeleteAll();
                    }
                }

                // update the symbol owner if needed
                if ( TheSymbolsGroup != TheExistingSymbol.TheSymbol.GroupOwner )
                {
                    // The symbol moves to the group the caller chose, so group membership follows
                    // the current module or program layout.
                    TheExistingSymbol.TheSymbol.GroupOwner = TheSymbolsGroup;
                }
            }
		}

        /// <summary>
		/// Called just after the symbols has been cleaned
		/// </summary>
		protected override bool AfterCleaningSymbols( )
        {
            // removed empty groups to avoid to create them even if not needed
            foreach(SymbolsGroup AGroup in _ExistingSymbolGroups.Values)
            {
                // Disposes every previously existing group that has no symbols at the end of the
                // update, then clears and releases the dictionary, which a second call therefore
                // cannot use.
                if ( AGroup.Symbols.Count == 0)
                {
                    AGroup.Dispose();
                }
            }

            _ExistingSymbolGroups.Clear();
            _ExistingSymbolGroups = null;

            return true;
        }
    }
}
