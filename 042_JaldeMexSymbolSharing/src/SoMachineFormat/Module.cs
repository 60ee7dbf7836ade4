/*
 * Reads a CODESYS symbol configuration XML document into the link's data types and symbols, and
 * refreshes an already loaded link from a newer one; writing back is not supported. OnOpenDocument
 * loads the XML and binds the "s" prefix, the settings step sets the tool name and version bounds,
 * and the link-information step checks the header version and picks the simple-type collector.
 * Collection fills the inherited _DataTypesToProcess map with entries keyed by document ID, plus
 * synthetic "T_" entries for inline pointer and array text. Loading or updating builds a model
 * type for each unprocessed entry, resolving dependencies on demand through ResolveDataType, then
 * walks NodeList into groups and symbols.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.SoMachineFormat
{
    /// <summary>
    /// A module is the entry point for reading an external format of a file
    /// A module generally knows how to read and write only on exchange format type
    /// The diffifult part is to know and understand the Format without documentation !
    /// </summary>
    public class Module : ModuleCommonBase
    {

        /// <summary>
        /// This Delegate is created because CODESYS v3.30 and greater does not publish types in the same way
        /// We hedge per version the Collect method in order to call the ad hoc collect for the ad hoc Version
        /// </summary>
        /// <param name="TheRootNode"></param>
        /// <returns></returns>
        private delegate bool CollectSimpleDataTypesAction(XmlNode TheRootNode);

        /// <summary>
        /// Chosen in OnFillLinkInformationInfoFromSource from the parsed version level and called
        /// by CollectSourceDataTypes, so that step must run first; the field stays null until then.
        /// Both targets read TypeSimple nodes and differ in how they treat aliased types and where
        /// they take the simple kind from.
        /// </summary>
        private CollectSimpleDataTypesAction _CollectSimpleDataTypes;

        /// <summary>
        /// The namespace manager for the StrictDocument
        /// </summary>
        private XmlNamespaceManager _NameSpaceManager;

        /// <summary>
        /// Raw text of Header/Version, kept so the version errors can quote it.
        /// </summary>
        private string _CODESYSTextualVersion;

        /// <summary>
        /// Numeric form of the header version: major*10000 + minor*100 + patch, so "3.5.6" gives
        /// 30506. It is 0 when the text is blank or the major part is not an integer, and it
        /// decides both the compatibility check and which simple-type collector runs; the Reference
        /// branches also test it.
        /// </summary>
        private int _XMLProjectContentVersionLevel;

        /// <summary>
        /// Lowest accepted version level, set by OnGetSpecificModulesettings and compared with
        /// _XMLProjectContentVersionLevel in OnFillLinkInformationInfoFromSource.
        /// </summary>
        private int _MinimunCODESYSVersionSupported;

        /// <summary>
        /// Highest accepted version level; a level above it is reported as too recent, but the
        /// link-information step still picks a collector.
        /// </summary>
        private int _MaximunCODESYSVersionSupported;

        /// <summary>
        /// THe Name of the SoMachine tool provided form the PCE file
        /// </summary>
        private string _EngineeringToolName;

        /// <summary>
        /// A local collection of intermediate DataTypes
        /// It is used to store intermediate definitions specific to CODESYS format
        /// This collection do not have to be reset between load and update as the definitions are supposed to be stable
        /// </summary>
        private Dictionary<string, SourceDataTypeElement> _CollectedGeneratedDataTypes;

        /// <summary>
        /// Initializes a new instance of the <see cref="Module"/> class.
        /// </summary>
        public Module()
        {
            // Inherited switches set before any document is read: data type names are flagged for
            // uniqueness, symbol names are not, and all intermediate versions are requested.
            _NeedAllIntermediateVersions = true;
            _EnsureUniqueSymbolNames = false;
            _EnsureUniqueDataTypeNames = true;
        }

        /// <summary>
        /// Call Back to accept opening of a File which format is known by the Module
        /// </summary>
        protected override SubscribeResult OnOpenDocument( Stream FromStream, out object TheSourceDocument)
        {
            //Create and fill the document
            TheSourceDocument = new XmlDocument();
            ((XmlDocument)TheSourceDocument).Load(FromStream);
            // Built on the loaded document's NameTable; every XPath query in this class uses the
            // "s" prefix bound on the next line, so the collect, load and update steps depend on
            // this manager. OnCloseDocument drops it again.
            _NameSpaceManager = new XmlNamespaceManager(((XmlDocument)TheSourceDocument).NameTable);
            _NameSpaceManager.AddNamespace("s", "http://www.3s-software.com/schemas/Symbolconfiguration.xsd");

            //Look for 3S proprietary format
            if (((XmlDocument)TheSourceDocument).DocumentElement.Name == "Symbolconfiguration")
            {
                // The whole stream is parsed before this test, so input that is not XML makes Load
                // throw instead of reaching CantSupportFormat. Only the root element name is
                // checked here; the children are read in later steps.
                return SubscribeResult.SuccessCanExportAndCanUpdate;
            }
            else
            {
                return SubscribeResult.CantSupportFormat;
            }
        }

        /// <summary>
        /// Call Back to accept closing of a File which format is known by the Module
        /// </summary>
        protected override void OnDispose()
        {

        }

        /// <summary>
        /// Call Back to accept closing of a File which format is known by the Module
        /// </summary>
        protected override void OnClose()
        {

        }

        /// <summary>
        /// Call Back to get link specific settings values from an External document
        /// </summary>
        /// <param name="TheSettings"></param>
        protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
            XmlAttribute TheAttribute;

            //Installation tool name
            XmlNode Settings = TheSettings.DocumentElement.SelectSingleNode("Tool");
            // Tool is optional; without it, or without its Alias attribute, _EngineeringToolName
            // keeps its previous value, null on a fresh instance, and the Name attribute is not
            // consulted.
            if (Settings != null)
            {
                TheAttribute = Settings.Attributes["Alias"];
                if (TheAttribute != null)
                {
                    // Aliases "1" to "4" select fixed tool names; any other alias value falls back
                    // to the Tool node's Name attribute, and if that is missing too the field
                    // stays unchanged.
                    switch (TheAttribute.Value)
                    {
                        case "1":
                            _EngineeringToolName = "SoMachine Motion";
                            break;

                        case "2":
                            _EngineeringToolName = "SoMachine";
                            break;

                        case "3":
                            _EngineeringToolName = "CODESYS";
                            break;

                        case "4":
                            _EngineeringToolName = "Machine Expert";
                            break;

                        default:
                            TheAttribute = Settings.Attributes["Name"];
                            if (TheAttribute != null)
                                _EngineeringToolName = TheAttribute.Value;
                            break;
                    }
                }
            }

            // Each bound is parsed on its own, so a valid MaxVersion is kept even when MinVersion
            // falls back.
            Settings = TheSettings.DocumentElement.SelectSingleNode("Compatibility");

            if (Settings != null)
            {
                TheAttribute = Settings.Attributes["MinVersion"];
                if (TheAttribute != null)
                {
                    // When Compatibility is present but MinVersion is missing or not an integer,
                    // the minimum falls back to 30503 (3.5.3); MaxVersion falls back to Int32.MaxValue,
                    // which lets any newer level through. Without a Compatibility node neither
                    // field is set here and both keep their previous value, 0 on a fresh instance.
                    if (!int.TryParse(TheAttribute.Value, out _MinimunCODESYSVersionSupported))
                        _MinimunCODESYSVersionSupported = 30503;
                }
                else
                    _MinimunCODESYSVersionSupported = 30503;

                TheAttribute = Settings.Attributes["MaxVersion"];
                if (TheAttribute != null)
                {
                    if (!int.TryParse(TheAttribute.Value, out _MaximunCODESYSVersionSupported))
                        _MaximunCODESYSVersionSupported = Int32.MaxValue;
                }
                else
                    _MaximunCODESYSVersionSupported = Int32.MaxValue;
            }

        }

        /// <summary>
        /// Call Back to close a file loading
        /// </summary>
        /// <param name="SourceContent"></param>
        /// <param name="ProcessResult"></param>
        protected override void OnCloseDocument(object SourceContent, SubscribeResult ProcessResult)
        {
            //Do some clean up stuff
            if (_NameSpaceManager != null)
                _NameSpaceManager = null;
        }

        /// <summary>
        /// Build the CODESYS type ID corresponding to an IEC type name
        /// </summary>
        /// <param name="IECTypeName"></param>
        /// <returns></returns>
        private string MakeCODESYSIDFromTypeIECName(string IECTypeName)
        {
            // Synthetic IDs for inline type text (pointer targets, array texts and array members)
            // are built here, e.g. "ARRAY [0..9] OF INT" becomes "T_" followed by
            // MakeItemNameIECCompatibleName's result. A lookup in _DataTypesToProcess with such an
            // ID only hits a document entry whose name attribute has exactly this form; otherwise
            // the helpers create an intermediate entry under it.
            return "T_" + Utilities.MakeItemNameIECCompatibleName(IECTypeName);
        }

        /// <summary>
        /// Convert a based IEC literal (16#, 8#, 2#) to its decimal representation
        /// </summary>
        /// <param name="TextValue"></param>
        /// <param name="ForBaseType"></param>
        /// <param name="Supported"></param>
        /// <returns></returns>
        private string EnsureValueAsDecimalRepresentation(string TextValue, DataTypeKind ForBaseType, out bool Supported)
        {
            // TheResult keeps the untouched input, so text without a '#' is returned as given, and
            // a based literal whose kind has no case below comes back in its original form, e.g.
            // "16#FF" for Float32.
            string TheResult = TextValue;
            Supported = true;
            bool IsBasedValue = false;
            // Requiring an index above 0 ignores a '#' in first position; LastIndexOf means only
            // the final prefix counts, e.g. in "INT#16#FF" the base comes from "16#".
            int TheIndex = TextValue.LastIndexOf('#');
            if (TheIndex > 0)
            {
                int TheBase = 10;
                // Only the character just before '#' is looked at: "16#" ends in '6', "8#" in '8',
                // "2#" in '2'. Any other character, as in "INT#5", leaves IsBasedValue false.
                switch (TextValue[TheIndex - 1])
                {
                    case '6':
                        TheBase = 16;
                        IsBasedValue = true;
                        break;

                    case '8':
                        TheBase = 8;
                        IsBasedValue = true;
                        break;

                    case '2':
                        TheBase = 2;
                        IsBasedValue = true;
                        break;
                }
                // Keeps the digits after '#' and cuts them at the first space or ')', so "16#FF)"
                // and "16#FF .." both reduce to "FF"; no cut is made when the delimiter is the
                // first character.
                TextValue = TextValue.Substring(TheIndex + 1);
                TheIndex = TextValue.IndexOfAny(new char[] { ' ', ')' });
                if (TheIndex > 0)
                    TextValue = TextValue.Substring(0, TheIndex);
                // Based digits go through Convert.To*(text, base) and are printed in decimal, e.g.
                // "FF" in base 16 for Int16 gives "255" and "101" in base 2 gives "5". Invalid
                // digits or values out of range throw FormatException or OverflowException to the
                // caller. A typed literal that is not based, such as "INT#5", returns just the
                // tail "5".
                if (IsBasedValue)
                {
                    switch (ForBaseType)
                    {
                        case DataTypeKind.SInt8:
                        case DataTypeKind.Int16:
                            TheResult = Convert.ToInt16(TextValue, TheBase).ToString();
                            break;

                        case DataTypeKind.Int32:
                            TheResult = Convert.ToInt32(TextValue, TheBase).ToString();
                            break;

                        case DataTypeKind.Int64:
                            TheResult = Convert.ToInt64(TextValue, TheBase).ToString();
                            break;

                        case DataTypeKind.UInt8:
                        case DataTypeKind.UInt16:
                            TheResult = Convert.ToUInt16(TextValue, TheBase).ToString();
                            break;

                        case DataTypeKind.UInt32:
                            TheResult = Convert.ToUInt32(TextValue, TheBase).ToString();
                            break;

                        case DataTypeKind.UInt64:
                            TheResult = Convert.ToUInt64(TextValue, TheBase).ToString();
                            break;
                    }
                }
                else
                    TheResult = TextValue;
            }
            return TheResult;
        }

        /// <summary>
        /// Look for type information to fill link and linkdescription informations
        /// </summary>
        /// <returns></returns>
        protected override bool OnFillLinkInformationInfoFromSource(object SourceContent)
        {
            // Returns false when the version lies outside the configured range, but still fills
            // the link and assigns _CollectSimpleDataTypes, so the caller decides whether to go
            // on.
            bool TheResult = true;
            //Get the Specific Content informations
            XmlElement TheProjectRootElement = ((XmlDocument)SourceContent).DocumentElement;

            // Header and ProjectInfo are required: a missing element yields null from the indexer
            // and the chained access throws. The link name comes from devicename, the applicative
            // ID from name, the tool name from the settings, and the applicative version is left
            // empty.
            XmlNode TheNode = TheProjectRootElement["Header"]["ProjectInfo"];

            //Fill other basics informations
            ((ISymbolsLinkInformation)_AssociatedLink).Name = TheNode.Attributes["devicename"].Value;
            _AssociatedLink.Manufacturer = _AssociatedLinkFormat.Manufacturer;
            ((ISymbolsLinkInformation)_AssociatedLink).ApplicativeID = TheNode.Attributes["name"].Value;

            ((ISymbolsLinkInformation)_AssociatedLink).EngineeringTool = _EngineeringToolName;
            ((ISymbolsLinkInformation)_AssociatedLink).ApplicativeVersion = "";
            ((ISymbolsLinkInformation)_AssociatedLink).SymbolsLinkSourceApplicativeStatus = SymbolsLinkSourceApplicativeStatus.BuildMode;

            //Compatibility check... Version info
            TheNode = TheProjectRootElement["Header"]["Version"];
            // Header/Version must exist as well; its text is parsed below into a comparable level.
            _CODESYSTextualVersion = TheNode.InnerText;
            if (!String.IsNullOrWhiteSpace(_CODESYSTextualVersion))
            {
                string[] TheVersionValues = _CODESYSTextualVersion.Split('.');
                int TheValue;
                if (Int32.TryParse(TheVersionValues[0], out TheValue))
                {
                    _XMLProjectContentVersionLevel = TheValue * 10000;
                    if (Int32.TryParse(TheVersionValues[1], out TheValue))
                    {
                        _XMLProjectContentVersionLevel += TheValue * 100;
                        if (Int32.TryParse(TheVersionValues[2], out TheValue))
                            _XMLProjectContentVersionLevel += TheValue;
                    }
                }
                else
                    _XMLProjectContentVersionLevel = 0;
            }
            else
                _XMLProjectContentVersionLevel = 0;
            // Both bounds are inclusive, so a level equal to the minimum or maximum passes. Each
            // failure raises IncompatibleVersion and clears the result, yet processing continues
            // to the collector choice.
            if (_XMLProjectContentVersionLevel < _MinimunCODESYSVersionSupported)
            {
                TheResult = false;
                RaiseError(ErrorCodes.IncompatibleVersion, " Source version is too old :" + _CODESYSTextualVersion);
            }
            if (_XMLProjectContentVersionLevel > _MaximunCODESYSVersionSupported)
            {
                TheResult = false;
                RaiseError(ErrorCodes.IncompatibleVersion, " Source version is too recent :" + _CODESYSTextualVersion + ", load might generate errors");
            }
            // Documents below 30506 use the collector that reads every simple type from its
            // iecname; from 30506 on, aliased types are read through their aliased attributes.
            // E.g. "3.5.5" gives 30505 and the older collector, "3.5.6" gives 30506 and the newer
            // one. The choice is redone on every call, including through UpdateLinkInformation.
            if (_XMLProjectContentVersionLevel < 30506)
                _CollectSimpleDataTypes = new CollectSimpleDataTypesAction(CollectSimpleDataTypes_V3_3_0);
            else
                _CollectSimpleDataTypes = new CollectSimpleDataTypesAction(CollectSimpleDataTypes_V3_5_6);

            return TheResult;
        }

        /// <summary>
        /// Callback To Collect Simple dataTypes Information from this kind of systems
        /// In CODESYS types and symbols are extracted from 2 different sections, this kind of function is needed
        /// when the file structure allow to collect and create datatype already referenced by the symbols
        /// If this makes no sense to have this function the CollectSourceDataTypes Callback can be implemented,  
        /// if this make more sense to extract all types by another collect function, 
        /// this callback can be left blank.
        /// </summary>
        /// <param name="SourceContent"></param>
        /// <returns></returns>
        protected override bool CollectSourceDataTypes(object SourceContent)
        {
            // Fills _DataTypesToProcess with entries still to be loaded; no model type is built
            // here.
            bool TheResult = true;

            // TypeList must be a direct child of the root element, since the collectors call
            // SelectNodes on it.
            XmlNode TheRootNode = ((XmlDocument)SourceContent).DocumentElement["TypeList"];

            // The non-short-circuit & makes the simple-type collector run even when the
            // user-defined collection reports failure. User-defined and array entries go first, so
            // the pointer and array helpers called from the simple-type pass can find them in
            // _DataTypesToProcess. An ID present in two sections makes Dictionary.Add throw.
            TheResult = TheResult & CollectUserDefinedDataTypes(TheRootNode) & _CollectSimpleDataTypes(TheRootNode);

            return TheResult;
        }

        /// <summary>
        /// Collect basic Type definition from 3.5.6
        /// </summary>
        /// <param name="TheRootNode"></param>
        /// <returns></returns>
        private bool CollectSimpleDataTypes_V3_5_6(XmlNode TheRootNode)
        {
            bool TheResult = true;
            XmlNodeList TheFileTypes;
            SourceDataTypeElement TheNewEntryToParse;
            string TypeClass = null;
            string FirstPass = null;
            bool CanAcceptType;

            // Fresh scratch map for intermediate entries created by the pointer and array helpers
            // during this pass; it is merged into _DataTypesToProcess and emptied at the end.
            _CollectedGeneratedDataTypes = new Dictionary<string, SourceDataTypeElement>();
            //Start with types as we will need them before loading symbols
            TheFileTypes = TheRootNode.SelectNodes("s:TypeSimple", _NameSpaceManager);
            foreach (XmlNode TheNode in TheFileTypes)
            {
                CanAcceptType = true;
                TheNewEntryToParse = new SourceDataTypeElement();
                // The name attribute is the ID that symbols, fields and base types refer to
                // through their type attributes.
                TheNewEntryToParse.ID = TheNode.Attributes["name"].Value;

                TypeClass = null;
                // A node with aliasedtype is an alias: its Name stays unset until the branch
                // below, and any type class except Subrange is handled as "Alias". Without
                // aliasedtype, Name and UserName both take iecname.
                if(TheNode.Attributes["aliasedtype"] == null)
                {
                    TheNewEntryToParse.Name = TheNode.Attributes["iecname"].Value;
                    TypeClass = TheNode.Attributes["typeclass"].Value;
                    TheNewEntryToParse.UserName = TheNewEntryToParse.Name;
                }
                else
                {
                    TheNewEntryToParse.IsAlias = true;
                    TypeClass = TheNode.Attributes["typeclass"].Value;
                    if (TypeClass != "Subrange")
                        TypeClass = "Alias";
                }

                switch (TypeClass)
                {
                    // Bit maps to Bool8 but stays unprocessed; LoadSourceDataType's default branch
                    // later just marks it processed.
                    case "Bit":
                        TheNewEntryToParse.Kind = DataTypeKind.Bool8;
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    // At version level 30300 or below the entry is dropped entirely, so references
                    // to its ID resolve to null and the referring symbols or fields end up as
                    // ExtendedDataType.
                    case "Reference":
                        //Not supported in a CODESYS context : we left this code for future adaptations
                        if (_XMLProjectContentVersionLevel <= 30300)
                        {
                            CanAcceptType = false;
                            break;
                        }
                        CollectReferenceDefinition(ref TheNewEntryToParse, TheNode);
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    // The enumeration values are read later by ReadEnumeration from the stored
                    // node.
                    case "Enum":
                        TheNewEntryToParse.Kind = DataTypeKind.EnumerationType;
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    // The pointer text in Name, taken from iecname because a pointer node here
                    // never has aliasedtype, is parsed by CollectOfPointerDefinition, which also
                    // sets SourceLocation.
                    case "Pointer":
                        CollectOfPointerDefinition(ref TheNewEntryToParse, TheNode);
                        break;

                    // For an alias the range text comes from aliasediecname and is kept as
                    // ExpectedUserTypeName for ReadOnlineNamedBasicType; otherwise the iecname
                    // itself holds it, e.g. "INT(0..10)". Text without '(' throws
                    // InvalidOperationException, which aborts the whole collection pass.
                    case "Subrange":
                        TheNewEntryToParse.ExtendedKind = ExtendedDataTypeKind.OnlineNamedBasicDefinition;
                        string SubrangeText;
                        if(TheNewEntryToParse.IsAlias)
                        {
                            TheNewEntryToParse.Name = TheNode.Attributes["iecname"].Value;
                            SubrangeText = TheNode.Attributes["aliasediecname"].Value;
                            TheNewEntryToParse.UserName = TheNewEntryToParse.Name;
                            TheNewEntryToParse.ExtendedTypeDefinition = new OnlineTypeDefinition();
                            TheNewEntryToParse.ExtendedTypeDefinition.ExpectedUserTypeName = SubrangeText;
                        }
                        else
                            SubrangeText = TheNewEntryToParse.Name;

                        int TheIndexStart = SubrangeText.IndexOf('(');
                        if (TheIndexStart >= 0)
                            FirstPass = SubrangeText.Substring(0, TheIndexStart).Trim();
                        else
                            throw new InvalidOperationException();

                        // Name becomes an IEC-compatible identifier while UserName keeps the raw
                        // text; the OnlineNamedBasicDefinition kind set above routes loading to
                        // ReadOnlineNamedBasicType, which parses the bounds from that raw text.
                        TheNewEntryToParse.Name = Utilities.MakeItemNameIECCompatibleName( TheNewEntryToParse.Name );
                        TheNewEntryToParse.Kind = DataTypeKind.NamedBasicType;
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    // An alias keeps its own name and the aliased IEC text. The part before '(' is
                    // tried as a built-in type: "STRING(80)" gives "STRING", so the entry becomes
                    // a NamedBasicType for ReadNamedBasicType; when the conversion returns
                    // ExtendedDataType, AliasType is replaced by the aliasedtype ID and the entry
                    // stays opaque.
                    case "Alias":
                        TheNewEntryToParse.Name = TheNode.Attributes["iecname"].Value;
                        TheNewEntryToParse.AliasType = TheNode.Attributes["aliasediecname"].Value;
                        TheNewEntryToParse.UserName = TheNode.Attributes["iecname"].Value;

                        TheIndexStart = TheNewEntryToParse.AliasType.IndexOf('(');
                        if (TheIndexStart >= 0)
                            FirstPass = TheNewEntryToParse.AliasType.Substring(0, TheIndexStart).Trim();
                        else
                            FirstPass = TheNewEntryToParse.AliasType;
                        //First look for basic types
                        TheNewEntryToParse.Kind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(FirstPass, false);
                        if (TheNewEntryToParse.Kind == DataTypeKind.ExtendedDataType)
                            TheNewEntryToParse.AliasType = TheNode.Attributes["aliasedtype"].Value;
                        else
                            TheNewEntryToParse.Kind = DataTypeKind.NamedBasicType;
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    // Userdef entries are placeholders: ExtendedDataType and already processed, so
                    // no model type is built for them.
                    case "Userdef":
                        TheNewEntryToParse.Kind = DataTypeKind.ExtendedDataType;
                        TheNewEntryToParse.UserName = TheNode.Attributes["iecname"].Value;
                        TheNewEntryToParse.Processed = true;
                        break;


                    // Other classes map through ConvertCODESYSTypeClassToBrickDataType, where
                    // unknown classes become ExtendedDataType. String lengths come from the byte
                    // size: STRING with size 81 gives 80, WSTRING with size 162 gives 162/2 - 1 =
                    // 80.
                    default:
                        TheNewEntryToParse.Kind = ConvertCODESYSTypeClassToBrickDataType(TypeClass);
                        if (TheNewEntryToParse.Kind == DataTypeKind.String8)
                        {
                            TheNewEntryToParse.StringLength = Convert.ToInt32(TheNode.Attributes["size"].Value) - 1;
                        }
                        if (TheNewEntryToParse.Kind == DataTypeKind.UnicodeString)
                        {
                            TheNewEntryToParse.StringLength = Convert.ToInt32(TheNode.Attributes["size"].Value) / 2 - 1;
                        }
                        TheNewEntryToParse.Processed = true;
                        break;
                }
                //Previous function are supposed to add intermediate types to the list of type to process -> so after all of them we can collect the type entry
                if (CanAcceptType)
                    _DataTypesToProcess.Add(TheNewEntryToParse.ID, TheNewEntryToParse);
            }
            //Add itermediate datatypesources to main Type to process List
            foreach (SourceDataTypeElement TheElement in _CollectedGeneratedDataTypes.Values)
            {
                // An intermediate entry is only added when no entry with the same ID exists, so a
                // definition read from the document takes precedence.
                if (!_DataTypesToProcess.ContainsKey(TheElement.ID))
                    _DataTypesToProcess.Add(TheElement.ID, TheElement);
            }
            //Clear the now empty temporary collection
            _CollectedGeneratedDataTypes.Clear();
            return TheResult;
        }


        /// <summary>
        /// Collect Simple DataTypes for versions before CODESYS v3.5.6
        /// </summary>
        /// <param name="TheRootNode"></param>
        /// <returns></returns>
        private bool CollectSimpleDataTypes_V3_3_0(XmlNode TheRootNode)
        {
            // Same flow as CollectSimpleDataTypes_V3_5_6, but every node is read through iecname,
            // aliasedtype is ignored, and the default branch derives the kind from the IEC name
            // rather than from the typeclass.
            bool TheResult = true;
            XmlNodeList TheFileTypes;
            SourceDataTypeElement TheNewEntryToParse;
            string TypeClass = null;
            string FirstPass = null;
            bool CanAcceptType;

            _CollectedGeneratedDataTypes = new Dictionary<string, SourceDataTypeElement>();
            //Start with types as we will need them before loading symbols
            TheFileTypes = TheRootNode.SelectNodes("s:TypeSimple", _NameSpaceManager);
            foreach (XmlNode TheNode in TheFileTypes)
            {
                CanAcceptType = true;
                TheNewEntryToParse = new SourceDataTypeElement();
                TheNewEntryToParse.ID = TheNode.Attributes["name"].Value;
                TheNewEntryToParse.Name = TheNode.Attributes["iecname"].Value;

                TypeClass = TheNode.Attributes["typeclass"].Value;
                TheNewEntryToParse.UserName = TheNewEntryToParse.Name;
                
                switch (TypeClass)
                {
                    case "Bit":
                        TheNewEntryToParse.Kind = DataTypeKind.Bool8;
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    case "Reference":
                        //Not supported in a CODESYS context : we left this code for future adaptations
                        if (_XMLProjectContentVersionLevel <= 30300)
                        {
                            CanAcceptType = false;
                            break;
                        }
                        CollectReferenceDefinition(ref TheNewEntryToParse, TheNode);
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    case "Enum":
                        TheNewEntryToParse.Kind = DataTypeKind.EnumerationType;
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    case "Pointer":
                        CollectOfPointerDefinition(ref TheNewEntryToParse, TheNode);
                        break;

                    case "Subrange":
                        TheNewEntryToParse.ExtendedKind = ExtendedDataTypeKind.OnlineNamedBasicDefinition;
                        // Same parsing as the newer collector without alias handling: "INT(0..10)"
                        // must contain '(' or InvalidOperationException aborts the pass.
                        int TheIndexStart = TheNewEntryToParse.Name.IndexOf('(');
                        if (TheIndexStart >= 0)
                            FirstPass = TheNewEntryToParse.Name.Substring(0, TheIndexStart).Trim();
                        else
                            throw new InvalidOperationException();

                        TheNewEntryToParse.Name = Utilities.MakeItemNameIECCompatibleName(TheNewEntryToParse.Name);
                        TheNewEntryToParse.Kind = DataTypeKind.NamedBasicType;
                        TheNewEntryToParse.SourceLocation = TheNode;
                        break;

                    case "Userdef":
                        TheNewEntryToParse.Kind = DataTypeKind.ExtendedDataType;
                        TheNewEntryToParse.UserName = TheNode.Attributes["iecname"].Value;
                        TheNewEntryToParse.Processed = true;
                        break;


                    default:
                        // The kind comes from the IEC name up to '(': "STRING(80)" gives "STRING"
                        // and String8, while "DINT" is used whole. The entry is marked processed
                        // with whatever kind the conversion returns and gets no loaded type.
                        TheIndexStart = TheNewEntryToParse.Name.IndexOf('(');
                        if (TheIndexStart >= 0)
                        {
                            FirstPass = TheNewEntryToParse.Name.Substring(0, TheIndexStart).Trim();
                        }
                        else
                            FirstPass = TheNewEntryToParse.Name;
                        TheNewEntryToParse.Kind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(FirstPass, false);
                        // Length from the byte size as in the newer collector: STRING size 81
                        // gives 80, WSTRING size 162 gives 80.
                        if (TheNewEntryToParse.Kind == DataTypeKind.String8)
                        {
                            TheNewEntryToParse.StringLength = Convert.ToInt32(TheNode.Attributes["size"].Value) - 1;
                        }
                        if (TheNewEntryToParse.Kind == DataTypeKind.UnicodeString)
                        {
                            TheNewEntryToParse.StringLength = Convert.ToInt32(TheNode.Attributes["size"].Value) / 2 - 1;
                        }
                        TheNewEntryToParse.Processed = true;
                        break;
                }
                //Previous function are supposed to add intermediate types to the list of type to process -> so after all of them we can collect the type entry
                if (CanAcceptType)
                    _DataTypesToProcess.Add(TheNewEntryToParse.ID, TheNewEntryToParse);
            }
            //Add itermediate datatypesources to main Type to process List
            foreach (SourceDataTypeElement TheElement in _CollectedGeneratedDataTypes.Values)
            {
                if (!_DataTypesToProcess.ContainsKey(TheElement.ID))
                    _DataTypesToProcess.Add(TheElement.ID, TheElement);
            }
            //Clear the now empty temporary collection
            _CollectedGeneratedDataTypes.Clear();
            return TheResult;
        }

        /// <summary>
        /// Collect sources Definitions for a Pointer(TO) datatype
        /// </summary>
        /// <param name="TheEntry"></param>
        private void CollectOfPointerDefinition(ref SourceDataTypeElement TheNewEntryToParse, XmlNode TheNode)
        {
            // Substring(11) drops the leading "POINTER TO " (eleven characters with the space)
            // without checking it, and a Name shorter than that throws. The loop then strips
            // further prefixes case-insensitively, so "POINTER TO POINTER TO INT" reduces to
            // "INT".
            string TheBaseTypeName = TheNewEntryToParse.Name.Substring(11);

            while (TheBaseTypeName.ToUpper().StartsWith("POINTER TO"))
                TheBaseTypeName = TheBaseTypeName.Substring(11);

            CollectOfInlineDefinition(ref TheNewEntryToParse, TheBaseTypeName, TheNode);

            // Set after the inline parse, so any pointer depth collapses into this single flag on
            // the entry.
            TheNewEntryToParse.IsPointer = true;
        }

        /// <summary>
        /// Inline indentifider
        /// can start by ARRAY[ or POINTER TO or REFERENCE or a known type
        /// </summary>
        /// <param name="TheEntry"></param>
        /// <param name="IECBaseName"></param>
        /// <param name="AtOffset"></param>
        private void CollectOfInlineDefinition(ref SourceDataTypeElement TheNewEntryToParse, string IECBaseName, XmlNode TheNode)
        {
            // Only the exact prefix "ARRAY [" with a space selects the array path; anything else,
            // including "ARRAY[", is handled as a simple or named type.
            if (IECBaseName.StartsWith("ARRAY ["))
            {
                CollectOfPointerToArray(ref TheNewEntryToParse, IECBaseName);
            }
            else
                CollectOfPointerToSimpleType(ref TheNewEntryToParse, TheNode, IECBaseName);

            // Set on both paths so the entry keeps its TypeSimple node whichever branch ran.
            TheNewEntryToParse.SourceLocation = TheNode;
        }

        /// <summary>
        /// Collect sources Definitions for a Reference datatype
        /// </summary>
        /// <param name="TheEntry"></param>
        private void CollectReferenceDefinition(ref SourceDataTypeElement TheEntry, XmlNode TheNode)
        {
            // With a basetype attribute the referenced ID is stored and resolution is deferred to
            // ReadPointerToBeResolved during loading; the entry's Kind is left as it was. Without
            // basetype the reference becomes an opaque ExtendedDataType needing no further work.
            XmlAttribute TheTypeInformations = TheNode.Attributes["basetype"];
            if (TheTypeInformations != null)
            {
                TheEntry.PointedTypeID = TheTypeInformations.Value;
                TheEntry.NeedToResolvePointedType = true;
                return;
            }
            TheEntry.Kind = DataTypeKind.ExtendedDataType;
            TheEntry.Processed = true;
            return;
        }

        /// <summary>
        /// A Pointer as been detected before the base type name in the definition of the DataType name.
        /// So we then look first for this base type or an Array[]
        /// It can be a simple type, an enumeration, a string or a structure ...
        /// </summary>
        /// <param name="TheEntry"></param>
        private void CollectOfPointerToSimpleType(ref SourceDataTypeElement TheEntry, XmlNode TheNode, string IECBaseName)
        {
            // Text with '(' is either a string with a length or a parameterised type such as a
            // subrange; text without '(' goes to the plain-name handling at the end.
            if (IECBaseName.Contains("("))
            {
                if (IECBaseName.Contains("STRING(") || IECBaseName.Contains("WSTRING("))
                {
                    // The length is read from the entry's full Name after its first 11 characters:
                    // "POINTER TO STRING(80)" gives "STRING(80)", base "STRING", and Substring(7,
                    // 10 - 2 - 6) = "80". A length that is not an integer sets StringLength to 0
                    // and reports InvalidLoad, but the entry stays in the collection.
                    string ParamValue = TheEntry.Name.Substring(11);
                    int TheParamIndex = ParamValue.IndexOf("(");
                    IECBaseName = ParamValue.Substring(0, TheParamIndex);
                    TheEntry.Kind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(IECBaseName, false);
                    string SizeAsString = ParamValue.Substring(TheParamIndex + 1, ParamValue.Length - 2 - TheParamIndex);
                    int CalculatedStringLength;
                    if (Int32.TryParse(SizeAsString, out CalculatedStringLength))
                        TheEntry.StringLength = CalculatedStringLength;
                    else
                    {
                        TheEntry.StringLength = 0;
                        string TheMessage = TheEntry.Name + " has a bad String length definition :" + SizeAsString;
                        LogHelper.Error(TheMessage);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    }
                    return;
                }
                else
                {
                    // Other parenthesised text becomes a NamedBasicType to be resolved through a
                    // "T_" ID built from that text; an intermediate entry is only considered when
                    // no entry with that ID exists yet.
                    TheEntry.Kind = DataTypeKind.NamedBasicType;
                    TheEntry.NeedToResolvePointedType = true;
                    string PointedTypeID = MakeCODESYSIDFromTypeIECName(IECBaseName);
                    if (!_DataTypesToProcess.ContainsKey(PointedTypeID))
                    {
                        SourceDataTypeElement NewEntryToParse = new SourceDataTypeElement();
                        NewEntryToParse.ID = PointedTypeID;
                        NewEntryToParse.Name = Utilities.MakeItemNameIECCompatibleName(IECBaseName);
                        NewEntryToParse.UserName = IECBaseName;
                        NewEntryToParse.Kind = DataTypeKind.NamedBasicType;
                        NewEntryToParse.ExtendedKind = ExtendedDataTypeKind.OnlineNamedBasicDefinition;
                        if (NewEntryToParse.ID != PointedTypeID)
                        {
                            _CollectedGeneratedDataTypes.Add(NewEntryToParse.ID, NewEntryToParse);
                            TheEntry.PointedTypeID = PointedTypeID;
                        }
                        else
                            TheEntry.Kind = DataTypeKind.ExtendedDataType;
                    }
                    // Name is replaced by the bare type text and Processed stays false, so
                    // LoadSourceDataTypes reaches this entry and, since NeedToResolvePointedType
                    // is set, hands it to ReadPointerToBeResolved.
                    TheEntry.Name = IECBaseName;
                    TheEntry.Processed = false;
                    return;
                }
            }
            // Kinds ordered below ExtendedDataType are handled throughout this class as built-in
            // simple kinds; "POINTER TO DINT" ends here with DINT's kind and needs no further
            // loading.
            TheEntry.Kind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(IECBaseName, false);
            if (TheEntry.Kind < DataTypeKind.ExtendedDataType)
            {
                TheEntry.Name = IECBaseName;
                TheEntry.Processed = true;
            }
            else
            {
                TheEntry.Name = IECBaseName;
                // A user type is pointed to through its synthetic ID, e.g. "POINTER TO MyStruct"
                // points at "T_" plus the IEC-compatible name. When that ID equals the pointer
                // entry's own ID, resolving would land on the entry itself, so it becomes an
                // opaque ExtendedDataType instead.
                TheEntry.PointedTypeID = MakeCODESYSIDFromTypeIECName(IECBaseName);
                if (TheEntry.PointedTypeID != TheEntry.ID)
                    TheEntry.NeedToResolvePointedType = true;
                else
                {
                    TheEntry.Kind = DataTypeKind.ExtendedDataType;
                    TheEntry.NeedToResolvePointedType = false;
                }
            }
            return;
        }

        /// <summary>
        /// The current definition contains ARRAY[ ...
        /// So we need to collect the current type Simple READ COnly definition and the one of the array pointed itemtype
        /// </summary>
        /// <param name="TheEntry"></param>
        /// <param name="IECBaseName"></param>
        /// <returns></returns>
        private void CollectOfPointerToArray(ref SourceDataTypeElement TheEntry, string IECBaseName)
        {
            // The pointer entry is marked Array and always ends up pointing at the entry for the
            // whole array text; the branches below only decide whether that entry already exists.
            TheEntry.Kind = DataTypeKind.Array;
            string TheTargetIDForTheArray = MakeCODESYSIDFromTypeIECName(IECBaseName);

            //First look in existing types i'f it has aleady been processed
            SourceDataTypeElement TargetSourceDataTypeElement;
            // A document entry under the synthetic ID wins; the pointer just refers to it.
            if (_DataTypesToProcess.TryGetValue(TheTargetIDForTheArray, out TargetSourceDataTypeElement))
            {
                TheEntry.PointedTypeID = TheTargetIDForTheArray;
                TheEntry.NeedToResolvePointedType = true;
                return;
            }
            //Second lookin in colllected temporary types ...
            if (_CollectedGeneratedDataTypes.TryGetValue(TheTargetIDForTheArray, out TargetSourceDataTypeElement))
            {
                //nothing to do ...we have already the details of the pointed value
                TheEntry.PointedTypeID = TheTargetIDForTheArray;
            }
            else
            {
                //.. otherwise create it so that we know the intermediate this is usefull for an array of a pointer of another array 
                //(perdiculous, but possible)
                SourceDataTypeElement TheIntermediateEntry = new SourceDataTypeElement();
                // New intermediate for the array text, e.g. "ARRAY [0..9] OF INT", filled by
                // GetArrayPointedDefinitionForEntry, which may add entries for the member type. It
                // is added after that call, so member entries are registered before it.
                TheIntermediateEntry.ID = TheTargetIDForTheArray;
                TheIntermediateEntry.Name = Utilities.MakeItemNameIECCompatibleName(IECBaseName);
                TheIntermediateEntry.UserName = IECBaseName;
                TheIntermediateEntry.Kind = DataTypeKind.Array;
                GetArrayPointedDefinitionForEntry(ref TheIntermediateEntry, IECBaseName);
                _CollectedGeneratedDataTypes.Add(TheIntermediateEntry.ID, TheIntermediateEntry);

                // ExtendedKind is set only on this path, but NeedToResolvePointedType set below
                // makes LoadSourceDataType take the pointer-resolution branch regardless, copying
                // the array's kind and loaded type.
                TheEntry.ExtendedKind = ExtendedDataTypeKind.OnlineArrayDefinition;
                TheEntry.PointedTypeID = TheTargetIDForTheArray;
            }
            TheEntry.NeedToResolvePointedType = true;
        }

        /// <summary>
        /// Step by step are  definitions are often written. The department of this function is an Array definition
        /// This function can recusVely get the others definitions if they are not already available.
        /// Typical definition are : 
        ///for Simple known types : simple
        ///for OnlineTypes : Online or Array 
        ///For Known complex Types : should be already loaded and found but can be also found as not yet loaded so it will be loaded so that it can be resolved.
        /// </summary>
        /// <param name="TheCurrentLevelEntry"></param>
        /// <param name="IECBaseName"></param>
        private void GetArrayPointedDefinitionForEntry(ref SourceDataTypeElement TheCurrentLevelEntry, string IECBaseName)
        {
            // Handles four text shapes: ARRAY ... OF member, POINTER TO target, REFERENCE target,
            // or a plain name. Each shape yields an ID for the member or target, which is looked
            // up in _DataTypesToProcess, then in the scratch map, and created in the scratch map
            // only when both miss.
            string ArrayMemberIECName = IECBaseName;
            string TheArrayMemberIECNameIDc = null;
            bool IsArrayDefinition = IECBaseName.StartsWith("ARRAY");
            bool HasBeenAlteredByPointerOrRef = false;
            if (IsArrayDefinition)
            {
                // For "ARRAY [0..9] OF INT" the member text is "INT" and DimensionString is
                // "0..9"; "ARRAY [1..2, 0..3] OF REAL" keeps "1..2, 0..3" for ReadOnlineArray to
                // split. The first "OF " is used, so nested "ARRAY [0..1] OF ARRAY [0..2] OF INT"
                // yields member text "ARRAY [0..2] OF INT".
                int ofPosition = IECBaseName.IndexOf("OF ");
                ArrayMemberIECName = IECBaseName.Substring(ofPosition + 3);
                TheArrayMemberIECNameIDc = MakeCODESYSIDFromTypeIECName(ArrayMemberIECName);
                TheCurrentLevelEntry.Kind = DataTypeKind.Array;
                TheCurrentLevelEntry.ExtendedTypeDefinition = new OnlineTypeDefinition();
                TheCurrentLevelEntry.ExtendedTypeDefinition.ExpectedUserTypeName = ArrayMemberIECName;
                TheCurrentLevelEntry.ExtendedTypeDefinition.ExpectedID = TheArrayMemberIECNameIDc;
                TheCurrentLevelEntry.ExtendedKind = ExtendedDataTypeKind.OnlineArrayDefinition;
                TheCurrentLevelEntry.PointedTypeID = TheArrayMemberIECNameIDc;
                int Start = IECBaseName.IndexOf('[');
                int End = IECBaseName.IndexOf(']');
                TheCurrentLevelEntry.ExtendedTypeDefinition.DimensionString = IECBaseName.Substring(Start + 1, End - Start - 1);
            }
            else
            {
                // Pointer prefixes are stripped as in CollectOfPointerDefinition and this level is
                // flagged as pointer; the ID then refers to the final target text.
                HasBeenAlteredByPointerOrRef = IECBaseName.StartsWith("POINTER TO");
                if (HasBeenAlteredByPointerOrRef)
                {
                    IECBaseName = IECBaseName.Substring(11);
                    while (IECBaseName.ToUpper().StartsWith("POINTER TO"))
                        IECBaseName = IECBaseName.Substring(11);
                    TheArrayMemberIECNameIDc = MakeCODESYSIDFromTypeIECName(IECBaseName);
                    ArrayMemberIECName = IECBaseName;
                    TheCurrentLevelEntry.IsPointer = true;
                }
                else
                {
                    HasBeenAlteredByPointerOrRef = IECBaseName.StartsWith("REFERENCE");
                    if (HasBeenAlteredByPointerOrRef)
                    {
                        IECBaseName = IECBaseName.Substring(10);
                        TheArrayMemberIECNameIDc = MakeCODESYSIDFromTypeIECName(IECBaseName);
                        ArrayMemberIECName = IECBaseName;
                        TheCurrentLevelEntry.IsPointer = true;
                    }
                    else
                    {
                        TheArrayMemberIECNameIDc = MakeCODESYSIDFromTypeIECName(ArrayMemberIECName);
                        ArrayMemberIECName = IECBaseName;
                    }
                }
            }
            //Look if the type has already been loaded
            SourceDataTypeElement TheFoundType;
            // Lookup order: document entries first, then intermediates created earlier in this
            // pass; a new intermediate is built only when both miss.
            if (!_DataTypesToProcess.TryGetValue(TheArrayMemberIECNameIDc, out TheFoundType))
            {
                //Look in the local collection of further items
                if (!_CollectedGeneratedDataTypes.TryGetValue(TheArrayMemberIECNameIDc, out TheFoundType))
                {
                    //if it was not previously found by ID, so it has not been created, so we need to do it.
                    SourceDataTypeElement TheIntermediateEntry = new SourceDataTypeElement();
                    TheIntermediateEntry.ID = TheArrayMemberIECNameIDc;
                    TheIntermediateEntry.Name = Utilities.MakeItemNameIECCompatibleName(ArrayMemberIECName);
                    TheIntermediateEntry.UserName = ArrayMemberIECName;
                    // Spaces decide how the member text is parsed: none means a built-in name or a
                    // string with a length, exactly one means a named basic type, and more means
                    // another ARRAY, POINTER or REFERENCE text parsed recursively.
                    int TheIndexOfSpace = ArrayMemberIECName.IndexOf(" ");
                    int TheIndexOfLastSpace = ArrayMemberIECName.LastIndexOf(" ");
                    if (TheIndexOfLastSpace < 0)
                    {
                        if (ArrayMemberIECName.Contains("("))
                        {
                            if (ArrayMemberIECName.StartsWith("STRING"))
                            {
                                TheIntermediateEntry.Kind = DataTypeKind.String8;
                                // For "STRING(80)", ten characters long, Substring(7, 10 - 8)
                                // gives "80"; the length is stored on the current level entry, not
                                // on the new member entry.
                                TheCurrentLevelEntry.StringLength = Convert.ToInt32(ArrayMemberIECName.Substring(7, ArrayMemberIECName.Length - 8));
                            }
                            else
                            {
                                TheIntermediateEntry.Kind = DataTypeKind.UnicodeString;
                                TheCurrentLevelEntry.StringLength = Convert.ToInt32(ArrayMemberIECName.Substring(7, ArrayMemberIECName.Length - 8));
                            }
                        }
                        else
                            TheIntermediateEntry.Kind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(ArrayMemberIECName, false);
                        TheIntermediateEntry.Processed = true;
                    }
                    else
                    {
                        // Text with exactly one space becomes an online named basic definition,
                        // read later by ReadOnlineNamedBasicType from its UserName.
                        if (TheIndexOfSpace >= 0 && TheIndexOfSpace == TheIndexOfLastSpace)
                        {
                            TheIntermediateEntry.Kind = DataTypeKind.NamedBasicType;
                            TheIntermediateEntry.ExtendedKind = ExtendedDataTypeKind.OnlineNamedBasicDefinition;
                        }
                        else
                        {
                            // Recursion parses the member text itself, e.g. the inner "ARRAY
                            // [0..2] OF INT" of a nested array, registering that text's own member
                            // first.
                            GetArrayPointedDefinitionForEntry(ref TheIntermediateEntry, TheIntermediateEntry.UserName);
                            // When this level came from POINTER TO or REFERENCE, it takes over the
                            // target's kind and is marked for resolution, so loading later gives
                            // it the target's loaded type.
                            if (HasBeenAlteredByPointerOrRef)
                            {
                                TheCurrentLevelEntry.Kind = TheIntermediateEntry.Kind;
                                TheCurrentLevelEntry.NeedToResolvePointedType = true;
                            }
                        }
                    }
                    // Registered only after any recursion, so deeper intermediates are already in
                    // the scratch map.
                    _CollectedGeneratedDataTypes.Add(TheIntermediateEntry.ID, TheIntermediateEntry);
                }
                else
                {
                    if (HasBeenAlteredByPointerOrRef)
                    {
                        TheCurrentLevelEntry.Kind = TheFoundType.Kind;
                        TheCurrentLevelEntry.NeedToResolvePointedType = true;
                    }
                }
            }
            else
            {
                if (HasBeenAlteredByPointerOrRef)
                {
                    TheCurrentLevelEntry.Kind = TheFoundType.Kind;
                    TheCurrentLevelEntry.NeedToResolvePointedType = true;
                }
            }
            // Every path ends pointing at the member or target ID, which ReadOnlineArray and
            // ReadPointerToBeResolved look up.
            TheCurrentLevelEntry.PointedTypeID = TheArrayMemberIECNameIDc;
            return;
        }

        /// <summary>
        /// Convert a CODESYS type to a memory size usage
        /// </summary>
        /// <param name="TheDataTypeKind"></param>
        /// <returns></returns>
        private int MakeCODESYSDataTypeSize(DataTypeKind TheDataTypeKind)
        {
            // Byte sizes of simple kinds for the block-mode size checks, e.g. Int32 4, Date 4,
            // Float64 8. Strings return 0 because their callers add the length, and kinds without
            // a case, such as ExtendedDataType or Structure, also give 0.
            int TheKindSize = 0;
            switch (TheDataTypeKind)
            {
                case DataTypeKind.Bool16:
                case DataTypeKind.Char16:
                    TheKindSize = 2;
                    break;

                case DataTypeKind.Bool8:
                case DataTypeKind.Char8:
                case DataTypeKind.SInt8:
                case DataTypeKind.UInt8:
                    TheKindSize = 1;
                    break;

                case DataTypeKind.Int16:
                case DataTypeKind.UInt16:
                case DataTypeKind.Float16:
                    TheKindSize = 2;
                    break;

                case DataTypeKind.Int32:
                case DataTypeKind.UInt32:
                case DataTypeKind.Float32:
                    TheKindSize = 4;
                    break;

                case DataTypeKind.Int64:
                case DataTypeKind.UInt64:
                case DataTypeKind.Float64:
                    TheKindSize = 8;
                    break;

                case DataTypeKind.String8:
                case DataTypeKind.String16:
                    TheKindSize = 0;
                    break;

                case DataTypeKind.TimeOfDay:
                case DataTypeKind.Time:
                case DataTypeKind.DateAndTime:
                case DataTypeKind.Date:
                    TheKindSize = 4;
                    break;
            }
            return TheKindSize;
        }

        /// <summary>
        /// Convert a CODESYS IEC Type ID To the Brick CODESYSTypes
        /// </summary>
        /// <param name="TypeClass"></param>
        /// <returns></returns>
        private DataTypeKind ConvertCODESYSTypeClassToBrickDataType(string TypeClass)
        {
            // Maps the typeclass attribute; e.g. "DWord" and "UDInt" both give UInt32. An unlisted
            // class keeps ExtendedDataType, which the collectors store as an opaque, already
            // processed type.
            DataTypeKind TheType = DataTypeKind.ExtendedDataType;
            switch (TypeClass)
            {
                case "Bit":
                case "Bool":
                    TheType = DataTypeKind.Bool8;
                    break;

                case "Byte":
                case "USInt":
                    TheType = DataTypeKind.UInt8;
                    break;

                case "SInt":
                    TheType = DataTypeKind.SInt8;
                    break;

                case "Char":
                    TheType = DataTypeKind.Char8;
                    break;

                case "Word":
                case "UInt":
                    TheType = DataTypeKind.UInt16;
                    break;

                case "Int":
                    TheType = DataTypeKind.Int16;
                    break;

                case "DWord":
                case "UDInt":
                    TheType = DataTypeKind.UInt32;
                    break;

                case "DInt":
                    TheType = DataTypeKind.Int32;
                    break;

                case "LWord":
                case "ULInt":
                    TheType = DataTypeKind.UInt64;
                    break;

                case "LInt":
                    TheType = DataTypeKind.Int64;
                    break;

                case "Real":
                    TheType = DataTypeKind.Float32;
                    break;

                case "LReal":
                    TheType = DataTypeKind.Float64;
                    break;

                case "String":
                    TheType = DataTypeKind.String8;
                    break;

                case "WString":
                    TheType = DataTypeKind.UnicodeString;
                    break;

                case "Time":
                    TheType = DataTypeKind.Time;
                    break;

                case "Date":
                    TheType = DataTypeKind.Date;
                    break;

                case "DateAndTime":
                    TheType = DataTypeKind.DateAndTime;
                    break;

                case "TimeOfDay":
                    TheType = DataTypeKind.TimeOfDay;
                    break;
            }
            return TheType;
        }

        /// <summary>
        /// Convert from ACCESS CODESYS Expression to Symbol SHaring access mode
        /// </summary>
        /// <param name="AccessValue"></param>
        /// <returns></returns>
        AccessMode ResolveAccess(string AccessValue)
        {
            // Matching is exact and case-sensitive; any other value, including an empty one, gives
            // NotDefined.
            switch (AccessValue)
            {
                case "Read":
                    return AccessMode.ReadOnly;

                case "ReadWrite":
                    return AccessMode.ReadWrite;

                case "Write":
                    return AccessMode.WriteOnly;

            }
            return AccessMode.NotDefined;
        }

        /// <summary>
        /// This function is called to collect User Defined types from there sources to the ModulePattern Collection
        /// </summary>
        /// <param name="SourceContent"></param>
        /// <returns></returns>
        private bool CollectUserDefinedDataTypes(XmlNode TheRootNode)
        {
            //parse the userdefineddefinition
            XmlNodeList TheFileTypes;
            SourceDataTypeElement TheNewEntryToParse;
            XmlAttribute TheValueAttribute;

            
            // For TypeUserDef nodes, pouclass decides the kind when present: UNION is a structure
            // with IsUnion, and an unlisted pouclass becomes ExtendedDataType. Without pouclass a
            // typeclass of "Enum" gives an enumeration and anything else a structure. None are
            // marked processed, so each is read later from SourceLocation.
            TheFileTypes = TheRootNode.SelectNodes("s:TypeUserDef", _NameSpaceManager);
            foreach (XmlNode TheNode in TheFileTypes)
            {
                TheNewEntryToParse = new SourceDataTypeElement();
                TheNewEntryToParse.ID = TheNode.Attributes["name"].Value;
                TheNewEntryToParse.Name = TheNode.Attributes["iecname"].Value;
                TheNewEntryToParse.UserName = TheNewEntryToParse.Name;

                String TypeClass = TheNode.Attributes["typeclass"].Value;
                TheValueAttribute = TheNode.Attributes["pouclass"];
                if (TheValueAttribute != null)
                {
                    switch (TheValueAttribute.Value)
                    {
                        case "STRUCTURE":
                            TheNewEntryToParse.Kind = DataTypeKind.Structure;
                            break;

                        case "UNION":
                            TheNewEntryToParse.Kind = DataTypeKind.Structure;
                            TheNewEntryToParse.IsUnion = true;
                            break;

                        case "FUNCTION_BLOCK":
                            TheNewEntryToParse.Kind = DataTypeKind.FunctionBlockType;
                            break;

                        default:
                            TheNewEntryToParse.Kind = DataTypeKind.ExtendedDataType;
                            break;
                    }
                }
                else
                {
                    if (TypeClass == "Enum")
                        TheNewEntryToParse.Kind = DataTypeKind.EnumerationType;
                    else
                        TheNewEntryToParse.Kind = DataTypeKind.Structure;
                }
                TheNewEntryToParse.SourceLocation = TheNode;
                // A second node with the same name attribute makes Add throw, which ends the
                // collection.
                _DataTypesToProcess.Add(TheNewEntryToParse.ID, TheNewEntryToParse );
            }

            TheFileTypes = TheRootNode.SelectNodes("s:TypeArray", _NameSpaceManager);
            foreach (XmlNode TheNode in TheFileTypes)
            {
                TheNewEntryToParse = new SourceDataTypeElement();
                TheNewEntryToParse.ID = TheNode.Attributes["name"].Value;
                // The display Name drops the first two characters of the ID, e.g. "T_MyArray"
                // gives "MyArray", and an ID shorter than two characters throws. UserName keeps
                // the IEC array text.
                TheNewEntryToParse.Name = TheNode.Attributes["name"].Value.Substring(2);
                TheNewEntryToParse.UserName = TheNode.Attributes["iecname"].Value;
                TheNewEntryToParse.Kind = DataTypeKind.Array;
                TheNewEntryToParse.SourceLocation = TheNode;
                _DataTypesToProcess.Add(TheNewEntryToParse.ID, TheNewEntryToParse );
            }
            // Returns true whenever it completes; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// This function is called when the External Document know a collection of types.
        /// The implementation may How the TypeList and ask to load them or collect them
        /// </summary>
        protected override bool LoadSourceDataTypes(object SourceContent)
        {
            bool TheResult = true;

            // Entries already processed, including those loaded earlier through ResolveDataType
            // while another type was read, are skipped by the Processed test.
            foreach (SourceDataTypeElement TheDataType in _DataTypesToProcess.Values)
            {
                // A failing entry clears the result but the loop continues with the others.
                if (!TheDataType.Processed)
                    if (!LoadSourceDataType(TheDataType))
                        TheResult = false;
            }
            return TheResult;
        }

        /// <summary>
        /// This function is called to load a specific DataType described in a Source
        /// </summary>
        protected bool LoadSourceDataType(SourceDataTypeElement TheDataType)
        {
            bool TheResult = true;
            try
            {
                // Pending pointer resolution takes priority over ExtendedKind, so a pointer entry
                // tagged OnlineArrayDefinition is resolved rather than read as an array.
                if (TheDataType.NeedToResolvePointedType)
                    ReadPointerToBeResolved(TheDataType);
                else
                {
                    // Standard entries are dispatched on Kind; the two online kinds use
                    // definitions parsed from inline text instead of a source node.
                    switch (TheDataType.ExtendedKind)
                    {
                        case ExtendedDataTypeKind.StandardKind:
                            switch (TheDataType.Kind)
                            {
                                case DataTypeKind.Structure:
                                    ReadStructure(TheDataType);
                                    break;

                                case DataTypeKind.FunctionBlockType:
                                    ReadFunctionBlock(TheDataType);
                                    break;

                                case DataTypeKind.Array:
                                    ReadArray(TheDataType);
                                    break;

                                case DataTypeKind.EnumerationType:
                                    ReadEnumeration(TheDataType);
                                    break;

                                case DataTypeKind.NamedBasicType:
                                    ReadNamedBasicType(TheDataType);
                                    break;

                                // Simple kinds and opaque ExtendedDataType entries have no model
                                // type to build and are just marked processed.
                                default:
                                    TheDataType.Processed = true;
                                    break;
                            }
                            break;

                        case ExtendedDataTypeKind.OnlineArrayDefinition:
                            ReadOnlineArray(TheDataType);
                            break;

                        case ExtendedDataTypeKind.OnlineNamedBasicDefinition:
                            ReadOnlineNamedBasicType(TheDataType);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading is logged, recorded on the link and raised as
                // InvalidLoad, and the caller only sees false. Readers that set Processed first
                // leave the entry processed without a loaded type.
                String TheMessage = "DataType " + TheDataType.Name + " caused read error :" + ex.Message;
                LogHelper.Error(TheMessage, ex);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                TheResult = false;

            }
            return TheResult;
        }

        /// <summary>
        /// Allow to simplify the pointer priority 
        /// </summary>
        /// <param name="TheDataType"></param>
        private void ReadPointerToBeResolved(SourceDataTypeElement TheDataType)
        {
            // A null PointedTypeID leaves the kind as it is; in every case the entry is marked
            // resolved and processed at the end.
            if (TheDataType.PointedTypeID != null)
            {
                if (TheDataType.PointedTypeID != TheDataType.ID)
                {
                    // Only entries whose kind is still a placeholder (NamedBasicType,
                    // ExtendedDataType or Array) take the target's kind and loaded type; other
                    // kinds are kept. ResolveDataType may load the target first, and an unknown
                    // target leaves the kind unchanged.
                    switch (TheDataType.Kind)
                    {
                        case DataTypeKind.NamedBasicType:
                        case DataTypeKind.ExtendedDataType:
                        case DataTypeKind.Array:
                            SourceDataTypeElement PointedTypeInformations = ResolveDataType(TheDataType.PointedTypeID);
                            if (PointedTypeInformations != null)
                            {
                                TheDataType.Kind = PointedTypeInformations.Kind;
                                TheDataType.CorrespondingLoadedType = PointedTypeInformations.CorrespondingLoadedType;
                            }
                            break;
                    }
                }
                else
                    TheDataType.Kind = DataTypeKind.ExtendedDataType;
            }
            TheDataType.NeedToResolvePointedType = false;
            TheDataType.Processed = true;
        }

        /// <summary>
        /// Read structures and Unions definitions
        /// </summary>
        /// <param name="TheEntry"></param>
        private void ReadStructure(SourceDataTypeElement TheEntry)
        {
            // Processed is set before the fields are read, so a field whose type resolves back to
            // this structure finds it processed instead of recursing without end.
            TheEntry.Processed = true;
            StructureDataType NewStructure = new StructureDataType(_AssociatedLink, null, TheEntry.ID, TheEntry.Name);
            // nativesize is required; LoadFieldList compares the summed field sizes with this
            // value.
            NewStructure.ExternDataSize = Convert.ToInt32(TheEntry.SourceLocation.Attributes["nativesize"].Value);
            bool SizeIsCompat = true;
            LoadFieldList(TheEntry.SourceLocation, "s:UserDefElement", NewStructure.Fields, FieldListDirection.Unspecified, NewStructure, ref SizeIsCompat);
            // Unions are never block mode; a structure is block mode only when LoadFieldList found
            // every offset usable and the field sizes add up to nativesize.
            if (TheEntry.IsUnion)
                NewStructure.IsBlockMode = false;
            else
                NewStructure.IsBlockMode = SizeIsCompat;
            TheEntry.CorrespondingLoadedType = NewStructure;
        }

        /// <summary>
        /// Read a Function block Type
        /// </summary>
        /// <param name="TheEntry"></param>
        private void ReadFunctionBlock(SourceDataTypeElement TheEntry)
        {
            // Only VAR_INPUT, VAR_OUTPUT and VAR elements are read, since elements with any other
            // vartype are not selected, and VAR elements go into InOutFields. Processed comes
            // first for the same reason as in ReadStructure.
            TheEntry.Processed = true;
            FunctionBlockDataType NewFunctionBlock = new FunctionBlockDataType(_AssociatedLink, null, TheEntry.ID, TheEntry.Name);
            NewFunctionBlock.ExternDataSize = Convert.ToInt32(TheEntry.SourceLocation.Attributes["nativesize"].Value);
            bool SizeIsCompat = true;
            LoadFieldList(TheEntry.SourceLocation, "s:UserDefElement[@vartype='VAR_INPUT']", NewFunctionBlock.InputFields, FieldListDirection.In, NewFunctionBlock, ref SizeIsCompat);
            LoadFieldList(TheEntry.SourceLocation, "s:UserDefElement[@vartype='VAR_OUTPUT']", NewFunctionBlock.OutputFields, FieldListDirection.Out, NewFunctionBlock, ref SizeIsCompat);
            LoadFieldList(TheEntry.SourceLocation, "s:UserDefElement[@vartype='VAR']", NewFunctionBlock.InOutFields, FieldListDirection.InOut, NewFunctionBlock, ref SizeIsCompat);
            TheEntry.CorrespondingLoadedType = NewFunctionBlock;
        }

        /// <summary>
        /// Read a list of UserDefElement
        /// </summary>
        /// <param name="TheNode"></param>
        /// <param name="TheXpath"></param>
        /// <param name="Fields"></param>
        /// <param name="ForSpecificDirection"></param>
        /// <param name="TheParent"></param>
        /// <param name="SizeIsCompat"></param>
        private void LoadFieldList(XmlNode TheNode, string TheXpath, FieldList Fields, FieldListDirection ForSpecificDirection, DataTypeBase TheParent, ref bool SizeIsCompat)
        {
            // Fallback offset for fields whose byteoffset is missing or does not parse; it only
            // advances when the attribute is missing.
            uint ByteOffset = 0;
            int FinalSize = 0;
            bool ExtendedTypeWithNoConvention = false;
            var TheFieldNodes = TheNode.SelectNodes(TheXpath, _NameSpaceManager);
            foreach (XmlNode TheFieldNode in TheFieldNodes)
            {
                //In a CODESYS definition the name dmes not always comply witgh the brick standards just relax here
                //The name validations occurs throuh the field list clone operations.
                string TheFieldName = TheFieldNode.Attributes["iecname"].Value;
                Field NewField = new Field(Fields, null, TheFieldName);

                //Initial type setting
                SourceDataTypeElement FieldType = ResolveDataType(TheFieldNode.Attributes["type"].Value);
                // ResolveDataType may load the field's type on the spot; a null result means the
                // type attribute names no collected entry, and the field becomes ExtendedDataType.
                if (FieldType != null)
                {
                    // Sizes add up in FinalSize: simple kinds through MakeCODESYSDataTypeSize,
                    // complex kinds through the loaded type's ExternDataSize. E.g. a DINT and an
                    // INT field give 4 + 2 = 6, which matches nativesize 6 but not 8. A complex
                    // field without a loaded type marks the list as not size-compatible.
                    if (FieldType.Kind <= DataTypeKind.ExtendedDataType)
                    {
                        NewField.DataTypeKind = FieldType.Kind;
                        if (FieldType.Kind == DataTypeKind.String8 || FieldType.Kind == DataTypeKind.UnicodeString)
                        {
                            NewField.StringLength = FieldType.StringLength;
                            if(FieldType.Kind == DataTypeKind.String8)
                                FinalSize += NewField.StringLength * 2;
                            else
                                FinalSize += NewField.StringLength * 4;
                        }
                        else
                            FinalSize += MakeCODESYSDataTypeSize(NewField.DataTypeKind);
                        NewField.UserVisibleTypeName = FieldType.UserName;
                    }
                    else
                    {
                        NewField.AttachedType = FieldType.CorrespondingLoadedType;
                        if (NewField.AttachedType != null)
                            FinalSize += NewField.AttachedType.ExternDataSize;
                        else
                            ExtendedTypeWithNoConvention = true;
                    }
                    if (FieldType.IsPointer)
                        NewField.Address.Indirect = IndirectAccessMode.UsesPointer;
                }
                else
                    NewField.DataTypeKind = DataTypeKind.ExtendedDataType;

                //Set Offset values
                int TheOffset = 0;
                // A byteoffset of -1 is stored as 0 and rules out block mode; a value that does
                // not parse uses the running counter.
                XmlAttribute TheOffsetAttribute = TheFieldNode.Attributes["byteoffset"];
                if (TheOffsetAttribute != null)
                {
                    if(Int32.TryParse(TheOffsetAttribute.Value, out TheOffset))
                    {
                        if(TheOffset == -1)
                        {
                            TheOffset = 0;
                            SizeIsCompat = false;
                        }
                        NewField.Address.UnlocatedAddress.SetOffSetForInternalAddressing( (uint) TheOffset);

                    }else
                        NewField.Address.UnlocatedAddress.SetOffSetForInternalAddressing(ByteOffset);
                }
                else
                {
                    NewField.Address.UnlocatedAddress.SetOffSetForInternalAddressing(ByteOffset);
                    ByteOffset++;
                }

                // Field addresses are relative, a dot plus the field name; UpdateSubSymbolAddress
                // later builds full names for sub-symbols from their parent symbol.
                NewField.Address.UnlocatedAddress.Name = "." + NewField.Name;

                // When the resolved entry carries a range, its bounds are copied into the field's
                // range definition.
                if(FieldType != null && FieldType.AsRange)
                    new SimpleRange( NewField.RangeDefinition, RangeSetType.UnSigned, 1, null, FieldType.MinRange, null, FieldType.MaxRange, null);


                //Set comment
                XmlNode TheCommentNode = TheFieldNode.SelectSingleNode("s:Comment", _NameSpaceManager);
                // Comment text is unescaped from the inner XML and stored for the module's current
                // language.
                if (TheCommentNode != null)
                {
                    string TheComment = XmlUtiliies.UnEscapeFromXml(TheCommentNode.InnerXml);
                    NewField.Comment.AddString(TheComment, _Language);
                }
            }
            // Combines the caller's flag with this list's result, so across several calls one
            // incompatible list keeps it false; the total is compared with the owner's
            // ExternDataSize.
            SizeIsCompat = SizeIsCompat && !ExtendedTypeWithNoConvention && FinalSize == Fields.Owner.ExternDataSize;
           return;
        }

        /// <summary>
        /// Read an array
        /// </summary>
        /// <param name="TheEntry"></param>
        private void ReadArray(SourceDataTypeElement TheEntry)
        {
            // Marked processed first, as in ReadStructure, so a base type that refers back here
            // does not recurse.
            TheEntry.Processed = true;
            ArrayDataType NewArray = new ArrayDataType(_AssociatedLink, null, TheEntry.ID, TheEntry.Name);
            // nativesize is required; IsOnlineArrayDefinitionForPointer marks the array as
            // client-defined.
            NewArray.ExternDataSize = Convert.ToInt32(TheEntry.SourceLocation.Attributes["nativesize"].Value);
            if (TheEntry.IsOnlineArrayDefinitionForPointer)
                NewArray.Origin = OriginType.Client;
            //Initial type setting
            SourceDataTypeElement TheBaseType = ResolveDataType(TheEntry.SourceLocation.Attributes["basetype"].Value);
            // Simple element kinds are stored directly with their string length and visible name;
            // complex ones attach the loaded type, which is null if that type failed to load.
            if (TheBaseType != null)
            {
                if (TheBaseType.Kind <= DataTypeKind.ExtendedDataType)
                {
                    NewArray.DataTypeKind = TheBaseType.Kind;
                    if (TheBaseType.Kind == DataTypeKind.String8 || TheBaseType.Kind == DataTypeKind.UnicodeString)
                    {
                        NewArray.StringLength = TheBaseType.StringLength;
                    }
                    NewArray.UserVisibleTypeName = TheBaseType.UserName;
                }
                else
                    NewArray.AttachedType = TheBaseType.CorrespondingLoadedType;
            }
            else
                NewArray.DataTypeKind = DataTypeKind.ExtendedDataType;

            //treat the multdim
            var DimNodes = TheEntry.SourceLocation.SelectNodes("s:ArrayDim", _NameSpaceManager);
            // Each ArrayDim gives one dimension of length max - min + 1: 0..9 gives 10, 1..5 gives
            // 5. A bound that is not an integer, such as a named constant, reports InvalidLoad and
            // that dimension is skipped, with Dimensions.Count used as its index in the message.
            foreach (XmlNode DimNode in DimNodes)
            {
                int MinRange;
                if (int.TryParse(DimNode.Attributes["minrange"].Value, out MinRange))
                {
                    int MaxRange;
                    if (int.TryParse(DimNode.Attributes["maxrange"].Value, out MaxRange))
                        new ArrayDimension(NewArray, MinRange, MaxRange - MinRange + 1);
                    else
                    {
                        string TheMessage = "Array " + TheEntry.Name + " max bound is defined with an unkwnon constant for dimention " + NewArray.Dimensions.Count.ToString();
                        LogHelper.Error(TheMessage);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    }
                }
                else
                {
                    string TheMessage = "Array " + TheEntry.Name + " min bound is defined with an unkwnon constant for dimention " + NewArray.Dimensions.Count.ToString();
                    LogHelper.Error(TheMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
            }
            // Arrays read from TypeArray are block mode without any size check.
            NewArray.IsBlockMode = true;
            TheEntry.CorrespondingLoadedType = NewArray;
        }

        /// <summary>
        /// Read Array using OnlineDefinition
        /// </summary>
        /// <param name="TheEntry"></param>
        private void ReadOnlineArray(SourceDataTypeElement TheEntry)
        {
            // Built from the parsed inline definition rather than a source node: the element type
            // comes from PointedTypeID and the dimensions from DimensionString.
            TheEntry.Processed = true;
            ArrayDataType NewArray = new ArrayDataType(_AssociatedLink, null, TheEntry.ID, TheEntry.Name);
            NewArray.Origin = OriginType.Client;
            //Initial type setting
            SourceDataTypeElement TheBaseType = ResolveDataType(TheEntry.PointedTypeID);
            if (TheBaseType != null)
            {
                if (TheBaseType.Kind <= DataTypeKind.ExtendedDataType)
                {
                    NewArray.DataTypeKind = TheBaseType.Kind;
                    if (TheBaseType.Kind == DataTypeKind.String8 || TheBaseType.Kind == DataTypeKind.UnicodeString)
                    {
                        NewArray.StringLength = TheBaseType.StringLength;
                    }
                    NewArray.UserVisibleTypeName = TheBaseType.UserName;
                }
                else
                    NewArray.AttachedType = TheBaseType.CorrespondingLoadedType;
            }
            else
                NewArray.DataTypeKind = DataTypeKind.ExtendedDataType;

            //treat the multdim
            string[] TheDimensionValues = TheEntry.ExtendedTypeDefinition.DimensionString.Split(',');
            foreach (string TheStringResults in TheDimensionValues)
            {
                // Splitting "0..9" on '.' gives "0", "" and "9", so the bounds sit at indices 0
                // and 2 and the length is 9 - 0 + 1 = 10. For "1..2, 0..3" the second part " 0..3"
                // still parses, since int.TryParse accepts surrounding whitespace. A bound that
                // fails to parse counts as 0, and a part without ".." throws on index 2.
                string[] TheIntermediateStringResults = TheStringResults.Split('.');
                int MinRange;
                int.TryParse(TheIntermediateStringResults[0], out MinRange);
                int MaxRange;
                int.TryParse(TheIntermediateStringResults[2], out MaxRange);
                new ArrayDimension(NewArray, MinRange, MaxRange - MinRange + 1);
            }
            TheEntry.CorrespondingLoadedType = NewArray;
            TheEntry.NeedToResolvePointedType = false;
        }

        /// <summary>
        /// Read an enumeration
        /// </summary>
        /// <param name="TheEntry"></param>
        private void ReadEnumeration(SourceDataTypeElement TheEntry)
        {
            // Unlike structures and arrays, Processed is only set after all values are read.
            EnumerationDataType NewEnum = new EnumerationDataType(_AssociatedLink, null, TheEntry.ID, TheEntry.Name);

            //If there is no base of type ... we give int by default
            XmlAttribute TheBaseOfTypeAttribute = TheEntry.SourceLocation.Attributes["basetype"];
            // The base kind must be strictly below ExtendedDataType; a missing basetype, an
            // unknown ID or a complex base falls back to Int16, which then governs the value
            // conversion.
            if (TheBaseOfTypeAttribute != null)
            {
                SourceDataTypeElement TheBaseType = ResolveDataType(TheBaseOfTypeAttribute.Value);
                if (TheBaseType != null)
                {
                    if (TheBaseType.Kind < DataTypeKind.ExtendedDataType)
                        NewEnum.BaseOfType = TheBaseType.Kind;
                    else
                        NewEnum.BaseOfType = DataTypeKind.Int16;
                }
                else
                    NewEnum.BaseOfType = DataTypeKind.Int16;
            }
            else
                NewEnum.BaseOfType = DataTypeKind.Int16;

            //Proceed to the read of every values
            var TheUserlDefValues = TheEntry.SourceLocation.SelectNodes("s:UserDefElement", _NameSpaceManager);
            foreach (XmlNode TheUserlDefValue in TheUserlDefValues)
            {
                string TheName = TheUserlDefValue.Attributes["iecname"].Value;
                string TheValue = TheUserlDefValue.Attributes["enumvalue"].Value;
                bool TheCanUseValue;
                // Exceptions from this conversion are not covered by the handlers below; they
                // reach LoadSourceDataType's catch.
                TheValue = EnsureValueAsDecimalRepresentation(TheValue, NewEnum.BaseOfType, out TheCanUseValue);
                if (!TheCanUseValue)
                {
                    string TheMessage = "Ennumeration " + TheEntry.Name + " definition is not supported for :" + TheValue;
                    LogHelper.Error(TheMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    continue;
                }
                ValueOfEnumerationDataType TheEnumValue;
                // Each value is handled on its own: a failing value is logged, recorded and raised
                // as InvalidLoad, then skipped, and the loop goes on with the next one.
                try
                {
                    object TheObjectValue;
                    TheObjectValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(TheValue, NewEnum.BaseOfType);
                    TheEnumValue = new ValueOfEnumerationDataType(TheName, TheObjectValue);
                    XmlNode TheCommentNode = TheUserlDefValue.SelectSingleNode("s:Comment", _NameSpaceManager);
                    if (TheCommentNode != null)
                    {
                        string TheComment = XmlUtiliies.UnEscapeFromXml(TheCommentNode.InnerXml);
                        TheEnumValue.Description.AddString(TheComment, _Language);
                    }
                    NewEnum.Values.Add(TheEnumValue);
                }
                catch (FormatException ex)
                {
                    string TheMessage = "Ennumeration " + TheEntry.Name + " contains a value that is not supported :" + TheValue;
                    LogHelper.Error(TheMessage + " " + ex);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
                catch (OverflowException ex)
                {
                    string TheMessage = "Ennumeration " + TheEntry.Name + " contains a value that is not compatible with the data type :" + TheValue;
                    LogHelper.Error(TheMessage + " " + ex);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
                catch (ArgumentException ex)
                {
                    string TheMessage = "Ennumeration " + TheEntry.Name + " contains a duplicated value or name :" + TheValue;
                    LogHelper.Error(TheMessage + " " + ex);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
                catch (Exception ex)
                {
                    string TheMessage = "Ennumeration " + TheEntry.Name + " definition is not supported for :" + TheValue;
                    LogHelper.Error(TheMessage + " | " + ex.Message + " ; " + ex.StackTrace);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
            }
            TheEntry.Processed = true;
            TheEntry.CorrespondingLoadedType = NewEnum;

            // nativesize is optional for enumerations; Convert.ToInt16 limits it to the Int16
            // range.
            XmlAttribute TheItemSize = TheEntry.SourceLocation.Attributes["nativesize"];
            if (TheItemSize != null)
            {
                NewEnum.ExternDataSize = Convert.ToInt16(TheItemSize.Value);
            }
        }

        /// <summary>
        /// Read a type as defined by the online protocol
        /// </summary>
        /// <param name="TheEntry"></param>
        private void ReadOnlineNamedBasicType(SourceDataTypeElement TheEntry)
        {
            // Parses range text such as "INT(0..100)": the part before '(' names the base kind,
            // the part inside the parentheses holds the bounds.
            NamedBasicDataType NewNamedBasicType = new NamedBasicDataType(_AssociatedLink, null, TheEntry.ID, TheEntry.Name);
            NewNamedBasicType.Origin = OriginType.Client;

            // Aliases keep the aliased range text in ExpectedUserTypeName; other entries keep it
            // in UserName.
            string TheSynthetisedValue;
            if (TheEntry.IsAlias)
                TheSynthetisedValue = TheEntry.ExtendedTypeDefinition.ExpectedUserTypeName;
            else
                TheSynthetisedValue = TheEntry.UserName;
            //Get Type name and it's definition
            int TheValueIndex = TheSynthetisedValue.IndexOf('(');
            // Text without '(' makes IndexOf return -1 and Substring throw; LoadSourceDataType's
            // catch reports it.
            string FirstPass = TheSynthetisedValue.Substring(0, TheValueIndex).Trim();
            string SecondPass = TheSynthetisedValue.Substring(TheValueIndex).Trim();
            NewNamedBasicType.UserVisibleTypeName = TheEntry.UserName;

            //Obtain miimum and  maximum representations using the old CODESYS standard
            SecondPass = SecondPass.Substring(1, SecondPass.Length - 2);
            // Once the outer parentheses are removed, "(0..100)" becomes "0..100", which splits at
            // ".." into "0" and "100"; for an INT base "(16#0..16#FF)" gives "16#0" and "16#FF",
            // converted below to "0" and "255".
            TheValueIndex = SecondPass.IndexOf("..");
            string StringMinValue = SecondPass.Substring(0, TheValueIndex);
            string StringMaxValue = SecondPass.Substring(TheValueIndex + 2);

            //set type conversion base
            DataTypeKind TheBaseKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(FirstPass, false);
            // An unknown base kind leaves the type opaque with size 0 and no range.
            if (TheBaseKind != DataTypeKind.UndefinedKind)
            {
                NewNamedBasicType.OverridenType = TheBaseKind;
                //convert based on NewNamedBasicType.OverridenType
                bool TheFirstCanUse;
                // Range errors are reported for this type and leave it without a range, but the
                // type is still created and registered.
                StringMinValue = EnsureValueAsDecimalRepresentation(StringMinValue, NewNamedBasicType.OverridenType, out TheFirstCanUse);
                bool TheSecondCanUse;
                StringMaxValue = EnsureValueAsDecimalRepresentation(StringMaxValue, NewNamedBasicType.OverridenType, out TheSecondCanUse);
                if (TheFirstCanUse & TheSecondCanUse)
                {
                    try
                    {
                        object TheMinValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMinValue, TheBaseKind);
                        object TheMaxValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMaxValue, TheBaseKind);
                        new SimpleRange(NewNamedBasicType.RangeDefinition, RangeSetType.UnSigned, 1, null, TheMinValue, null, TheMaxValue, null);
                    }
                    catch (FormatException ex)
                    {
                        string TheMessage = "DataType " + TheEntry.Name + " contains a range value that is not supported";
                        LogHelper.Error(TheMessage + " " + ex);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    }
                    catch (OverflowException ex)
                    {
                        string TheMessage = "DataType " + TheEntry.Name + " contains a value that is not compatible with the data type";
                        LogHelper.Error(TheMessage + " " + ex);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    }
                    catch (InvalidOperationException ex)
                    {
                        string TheMessage = "DataType " + TheEntry.Name + " contains an invalid range definition";
                        LogHelper.Error(TheMessage + " " + ex);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    }
                    catch
                    {
                        string TheMessage = "DataType " + TheEntry.Name + " definition is not supported";
                        LogHelper.Error(TheMessage);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    }
                }
                else
                {
                    string TheMessage = "DataType " + TheEntry.Name + " definition is not supported for :";
                    LogHelper.Error(TheMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
                // Size follows the base kind, e.g. 2 when the base kind is Int16.
                NewNamedBasicType.ExternDataSize = MakeCODESYSDataTypeSize(NewNamedBasicType.OverridenType);
            }
            else
            {
                NewNamedBasicType.OverridenType = DataTypeKind.ExtendedDataType;
                NewNamedBasicType.ExternDataSize = 0;
            }
            TheEntry.Processed = true;
            TheEntry.CorrespondingLoadedType = NewNamedBasicType;
        }

        /// <summary>
        /// Read type as defined in types datas
        /// </summary>
        /// <param name="TheEntry"></param>
        private void ReadNamedBasicType(SourceDataTypeElement TheEntry)
        {
            // Aliases re-derive the base kind from AliasType, cut at '(' when at least one
            // character precedes it; non-aliases parse their iecname.
            NamedBasicDataType NewNamedBasicType = new NamedBasicDataType(_AssociatedLink, null, TheEntry.ID, TheEntry.Name);
            if (TheEntry.IsAlias)
            {
                int TheFirstLocalIndex = TheEntry.AliasType.IndexOf('(');
                if (TheFirstLocalIndex > 0)
                    TheEntry.AliasType = TheEntry.AliasType.Substring(0, TheFirstLocalIndex);
                NewNamedBasicType.OverridenType = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(TheEntry.AliasType, false);
                // For strings the size attribute is used as is: STRING size 81 gives StringLength
                // 81 and ExternDataSize 81, WSTRING size 162 gives StringLength 81 and
                // ExternDataSize 162.
                if (NewNamedBasicType.OverridenType == DataTypeKind.String8)
                {
                    NewNamedBasicType.StringLength = Convert.ToInt32(TheEntry.SourceLocation.Attributes["size"].Value);
                    NewNamedBasicType.ExternDataSize = NewNamedBasicType.StringLength;
                }
                else if (NewNamedBasicType.OverridenType == DataTypeKind.UnicodeString)
                {
                    NewNamedBasicType.StringLength = Convert.ToInt32(TheEntry.SourceLocation.Attributes["size"].Value) / 2;
                    NewNamedBasicType.ExternDataSize = NewNamedBasicType.StringLength * 2;
                }
                else
                    NewNamedBasicType.ExternDataSize = MakeCODESYSDataTypeSize(NewNamedBasicType.OverridenType);
                NewNamedBasicType.UserVisibleTypeName = TheEntry.UserName;
            }
            else
            {
                //Get Type name and it's definition
                string TheSynthetisedValue = TheEntry.SourceLocation.Attributes["iecname"].Value;
                // The part before '(' is both the visible type name and the source of the base
                // kind; text without '(' throws and is reported by LoadSourceDataType.
                int TheValueIndex = TheSynthetisedValue.IndexOf('(');
                string FirstPass = TheSynthetisedValue.Substring(0, TheValueIndex).Trim();
                string SecondPass = TheSynthetisedValue.Substring(TheValueIndex).Trim();
                NewNamedBasicType.UserVisibleTypeName = FirstPass;

                //set type conversion base
                string ThirdPass = SecondPass.Substring(SecondPass.Length - 1);
                TheValueIndex = ThirdPass.IndexOf("..");
                string StringMinValue = ThirdPass.Substring(0, TheValueIndex);
                string StringMaxValue = ThirdPass.Substring(TheValueIndex + 2);
                DataTypeKind TheBaseKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(FirstPass, false);
                if (TheBaseKind != DataTypeKind.UndefinedKind)
                {
                    NewNamedBasicType.OverridenType = TheBaseKind;
                    //convert based on NewNamedBasicType.OverridenType
                    bool TheFirstCanUse;
                    StringMinValue = EnsureValueAsDecimalRepresentation(StringMinValue, NewNamedBasicType.OverridenType, out TheFirstCanUse);
                    bool TheSecondCanUse;
                    StringMaxValue = EnsureValueAsDecimalRepresentation(StringMaxValue, NewNamedBasicType.OverridenType, out TheSecondCanUse);
                    if (TheFirstCanUse & TheSecondCanUse)
                    {
                        try
                        {
                            object TheMinValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMinValue, TheBaseKind);
                            object TheMaxValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMaxValue, TheBaseKind);
                            new SimpleRange(NewNamedBasicType.RangeDefinition, RangeSetType.UnSigned, 1, null, TheMinValue, null, TheMaxValue, null);
                        }
                        catch (FormatException ex)
                        {
                            string TheMessage = "NamedBasicType " + TheEntry.Name + " contains a range value that is not supported";
                            LogHelper.Error(TheMessage + " " + ex);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                        }
                        catch (OverflowException ex)
                        {
                            string TheMessage = "NamedBasicType " + TheEntry.Name + " contains a value that is not compatible with the data type";
                            LogHelper.Error(TheMessage + " " + ex);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                        }
                        catch (InvalidOperationException ex)
                        {
                            string TheMessage = "NamedBasicType " + TheEntry.Name + " contains an invalid range definition";
                            LogHelper.Error(TheMessage + " " + ex);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                        }
                        catch
                        {
                            string TheMessage = "NamedBasicType " + TheEntry.Name + " definition is not supported";
                            LogHelper.Error(TheMessage);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                        }
                    }
                    else
                    {
                        string TheMessage = "NamedBasicType " + TheEntry.Name + " definition is not supported for :";
                        LogHelper.Error(TheMessage);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                    }

                    NewNamedBasicType.ExternDataSize = MakeCODESYSDataTypeSize(NewNamedBasicType.OverridenType);
                }
                else
                {
                    NewNamedBasicType.OverridenType = DataTypeKind.ExtendedDataType;
                    NewNamedBasicType.ExternDataSize = 0;
                }
            }
            TheEntry.Processed = true;
            TheEntry.CorrespondingLoadedType = NewNamedBasicType;
        }

        /// <summary>
        /// Cal this function when you need to resolve a dependency to another data type
        /// This function can launch loading of a datatype so can be recurciuve
        /// </summary>
        /// <param name="TypeName"></param>
        /// <returns></returns>
        private SourceDataTypeElement ResolveDataType(string TypeName)
        {
            // Returns the collected entry for an ID, processing it first when needed: during an
            // update through UpdateSourceDataType, otherwise through LoadSourceDataType. This
            // makes loading recursive, e.g. a structure field of type B loads B before the
            // structure finishes. Null means only that the ID was never collected; an entry whose
            // loading failed is still returned.
            SourceDataTypeElement TheDataTypeSourceElement;
            if (_DataTypesToProcess.TryGetValue(TypeName, out TheDataTypeSourceElement))
            {
                if (!TheDataTypeSourceElement.Processed)
                {
                    if (_IsInUpdate)
                        UpdateSourceDataType(TheDataTypeSourceElement);
                    else
                        LoadSourceDataType(TheDataTypeSourceElement);
                }
            }
            return TheDataTypeSourceElement;
        }

        /// <summary>
        /// This function is called to read Symbols
        /// First we must read the Variable List
        /// THen the symbols
        /// </summary>
        /// <param name="TheSourceDocument"></param>
        protected override bool LoadSourceSymbols(object SourceContent)
        {
            // Symbols live under NodeList; a missing or empty NodeList loads nothing and succeeds.
            var TheRootNode = ((XmlDocument)SourceContent).DocumentElement["NodeList"];
            if (TheRootNode == null)
                return true;
            if (TheRootNode.ChildNodes.Count == 0)
                return true;
            // A single root is flattened: its children go straight under the link with the root
            // name only as address prefix, so root "App" and node "x" give address "App.x"; an
            // empty root name adds no prefix.
            if (TheRootNode.ChildNodes.Count == 1)
            {
                var TheRoot = TheRootNode.ChildNodes[0];
                string AddressPath = TheRoot.Attributes["name"].Value;
                string RootPath = "";
                if (!String.IsNullOrEmpty(AddressPath))
                    RootPath = AddressPath + ".";
                foreach (XmlNode TheChildNode in TheRoot.SelectNodes("s:Node", _NameSpaceManager))
                {
                    LoadANode(TheChildNode, null, RootPath);
                }
            }
            else
            {
                // Several roots each become a top-level group, named "UnnamedNamespace" when the
                // name is empty. All groups are created before any child is loaded, then each
                // group is looked up by ID and filled.
                SymbolsGroup TargetGroup = null;
                //Create first a group for every root
                foreach (XmlNode TheRoot in TheRootNode.ChildNodes)
                {
                    string TheGroupName = TheRoot.Attributes["name"].Value;
                    if (String.IsNullOrEmpty(TheGroupName))
                        TheGroupName = "UnnamedNamespace";
                    new SymbolsGroup(_AssociatedLink, (SymbolsGroup)null, TheGroupName, TheGroupName);
                }
                foreach (XmlNode TheRoot in TheRootNode.ChildNodes)
                {
                    TargetGroup = null;
                    string TheGroupName = TheRoot.Attributes["name"].Value;
                    string AddressPath = "";
                    // An unnamed root keeps an empty address prefix, so its symbols are addressed
                    // by their own names.
                    if (String.IsNullOrEmpty(TheGroupName))
                        TheGroupName = "UnnamedNamespace";
                    else
                        AddressPath = TheGroupName + ".";
                    TargetGroup = _AssociatedLink.Symbols.GetSymbolsGroupByID(TheGroupName);
                    foreach (XmlNode TheChildNode in TheRoot.SelectNodes("s:Node", _NameSpaceManager))
                    {
                        LoadANode(TheChildNode, TargetGroup, AddressPath);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Load a symbol group or a specific symbol
        /// </summary>
        /// <param name="TheNode"></param>
        /// <param name="GroupOwner"></param>
        /// <param name="AddressRootPath"></param>
        /// <returns></returns>
        private bool LoadANode(XmlNode TheBaseNode, SymbolsGroup GroupOwner, string AddressRootPath)
        {
            // A node without a type attribute is a group whose ID chains the owner's ID and its
            // own name with a dot; with prefix "App." a group "GVL" passes "App.GVL." to its
            // children.
            if (TheBaseNode.Attributes["type"] == null)
            {
                string TheName = TheBaseNode.Attributes["name"].Value;
                string TheGroupId = "";
                if (GroupOwner != null)
                    TheGroupId = GroupOwner.ID + ".";
                SymbolsGroup TheNode = new SymbolsGroup(_AssociatedLink, GroupOwner, TheGroupId + TheName, TheName); ;
                foreach (XmlNode TheChildNode in TheBaseNode.SelectNodes("s:Node", _NameSpaceManager))
                {
                    LoadANode(TheChildNode, TheNode, AddressRootPath + TheName + ".");
                }
            }
            else
                LoadASymbol(TheBaseNode, GroupOwner, AddressRootPath);
            // Returns true on every path; errors inside surface as exceptions.
            return true;
        }

        /// <summary>
        /// Load a symbol
        /// </summary>
        /// <param name="TheNode"></param>
        /// <param name="GroupOwner"></param>
        /// <param name="AddressRootPath"></param>
        private void LoadASymbol(XmlNode TheNode, SymbolsGroup GroupOwner, string AddressRootPath)
        {
            XmlAttribute Name = TheNode.Attributes["name"];
            string TheTrueSymbolName = Name.Value;
            string TheTrueSymbolTypeName = TheNode.Attributes["type"].Value;
            // An unknown type ID gets a throwaway ExtendedDataType entry so the symbol is still
            // created, showing the raw type text as its type name.
            SourceDataTypeElement TheType = ResolveDataType(TheTrueSymbolTypeName);
            if (TheType == null)
            {
                TheType = new SourceDataTypeElement();
                TheType.Kind = DataTypeKind.ExtendedDataType;
            }

            Symbol TheSymbol;
            // Three outcomes: a simple kind gives a kind-typed symbol with visible name and string
            // length, a loaded complex type gives a symbol bound to it, and a complex entry
            // without a loaded type gives an ExtendedDataType symbol named after the raw type
            // text.
            if (TheType.Kind <= DataTypeKind.ExtendedDataType || TheType.CorrespondingLoadedType != null)
            {
                if (TheType.Kind <= DataTypeKind.ExtendedDataType)
                {
                    TheSymbol = new Symbol(_AssociatedLink, GroupOwner, TheType.Kind, TheTrueSymbolName);
                    TheSymbol.UserVisibleTypeName = TheType.UserName;
                    if (TheType.Kind == DataTypeKind.String8 || TheType.Kind == DataTypeKind.UnicodeString)
                    {
                        TheSymbol.StringLength = TheType.StringLength;
                    }
                }
                else
                    TheSymbol = new Symbol(_AssociatedLink, GroupOwner, TheType.CorrespondingLoadedType, TheTrueSymbolName);
            }
            else
            {
                TheSymbol = new Symbol(_AssociatedLink, GroupOwner, DataTypeKind.ExtendedDataType, TheTrueSymbolName);
                TheSymbol.UserVisibleTypeName = TheTrueSymbolTypeName;
            }
            // The access attribute is required; if it is missing, reading its Value throws.
            TheSymbol.Access = ResolveAccess(TheNode.Attributes["access"].Value);
            // A directaddress attribute makes the symbol DMA mapped with that text as network
            // address; without it the symbol is memory mapped.
            Name = TheNode.Attributes["directaddress"];
            if (Name != null)
            {
                TheSymbol.Address.LocatedType = LocatingType.DmaMapped;
                TheSymbol.Address.NetworkAddress = Name.Value;
            }
            else
                TheSymbol.Address.LocatedType = LocatingType.MemoryMapped;
            // AddressRootPath already ends with a dot or is empty, so "App.GVL." and "x" give
            // "App.GVL.x".
            TheSymbol.Address.UnlocatedAddress.Name = AddressRootPath + TheSymbol.Name;

            if (TheType.IsPointer)
                TheSymbol.Address.Indirect = IndirectAccessMode.UsesPointer;

            if (TheType.AsRange)
                new SimpleRange(TheSymbol.RangeDefinition, RangeSetType.UnSigned, 1, null, TheType.MinRange, null, TheType.MaxRange, null);

            XmlNode TheCommentNode = TheNode["Comment"];
            if (TheCommentNode != null)
            {
                string TheComment = XmlUtiliies.UnEscapeFromXml(TheCommentNode.InnerXml);
                TheSymbol.Comment.AddString(TheComment, _Language);
            }
            // Sub-symbols built from the type's fields get their full addresses and offsets here.
            if (TheSymbol.ManageSubElements)
                UpdateSubSymbolAddress(TheSymbol);
        }

        /// <summary>
        /// Set real addresses to the symbols that are subsymbols
        /// </summary>
        /// <param name="TheSymbol"></param>
        private void UpdateSubSymbolAddress(SymbolBase TheSymbolBase)
        {
            // Walks the sub-symbol tree depth first. Array elements share their parent's address
            // name; every other sub-symbol is treated as a FieldSubSymbol and gets the parent name
            // plus its own, e.g. "App.GVL.st.a", plus the offset and indirection of its field.
            foreach (SubSymbol TheSubSymbol in TheSymbolBase.SubSymbols)
            {
                if (TheSubSymbol is ArraySubSymbol)
                    TheSubSymbol.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name;
                else
                {
                    TheSubSymbol.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name + "." + TheSubSymbol.Name;
                    TheSubSymbol.Address.UnlocatedAddress.SetOffSetForInternalAddressing((TheSubSymbol as FieldSubSymbol).AttachedToField.Address.UnlocatedAddress.GetOffSetForInternalAddressing());
                    TheSubSymbol.Address.Indirect = (TheSubSymbol as FieldSubSymbol).AttachedToField.Address.Indirect;
                }
                if (TheSubSymbol.ManageSubElements)
                    UpdateSubSymbolAddress(TheSubSymbol);
            }
        }

        /// <summary>
        /// In the case where we can not "publish" we have to inplement this function
        /// </summary>
        /// <param name="DestinationContent"></param>
        /// <returns></returns>
        protected override bool OnPublish(Stream DestinationContent)
        {
            // Writing this format is not supported; returning false reports that to the caller.
            return false;
        }

#region Support for incremental updates
        /// <summary>
        /// Update the link informations from the source document
        /// </summary>
        /// <param name="TheDocumant"></param>
        protected override bool UpdateLinkInformation(object TheSourceDocumant)
        {
            // Rereads the header, repeats the version check and picks the collector again from the
            // new document.
            return OnFillLinkInformationInfoFromSource(TheSourceDocumant);
        }

        /// <summary>
        /// THis is specifc to the network format, so the procedure is to Read all symbols as we would do for a link informations fill
        /// </summary>
        /// <param name="TheSourceDocument"></param>
        /// <returns></returns>
        protected override bool CollectFutureSymbols(object TheSourceDocument)
        {
            // Records the top-level entries the update will walk, keyed by name in _FutureSymbols;
            // a duplicate key makes Add throw.
            var TheRootNode = ((XmlDocument)TheSourceDocument).DocumentElement["NodeList"];
            if (TheRootNode == null)
                return true;
            if (TheRootNode.ChildNodes.Count == 0)
                return true;
            // With one root its children are the entries and the root name becomes their address
            // path, passed without a trailing dot because UpdateANode and UpdateASymbol add the
            // dot themselves.
            if (TheRootNode.ChildNodes.Count == 1)
            {
                var TheRoot = TheRootNode.ChildNodes[0];
                string TheRootGroupName = TheRoot.Attributes["name"].Value;

                foreach (XmlNode TheChildNode in TheRoot.SelectNodes("s:Node", _NameSpaceManager))
                {
                    FutureSymbol TheNewFutureSymbol = new FutureSymbol();
                    TheNewFutureSymbol.SourceLocation = TheChildNode;
                    TheNewFutureSymbol.AddressPath = TheRootGroupName;
                    TheNewFutureSymbol.ResolvingKey = TheChildNode.Attributes["name"].Value;
                    _FutureSymbols.Add(TheNewFutureSymbol.ResolvingKey, TheNewFutureSymbol);
                }
            }
            else
            {
                // With several roots, each s:Node directly under NodeList is one entry with an
                // empty address path, and an empty name is keyed as "UnnamedNamespace".
                foreach (XmlNode TheRoot in TheRootNode.SelectNodes("s:Node", _NameSpaceManager))
                {
                    string TheGroupName = TheRoot.Attributes["name"].Value;
                    if (String.IsNullOrEmpty(TheGroupName))
                        TheGroupName = "UnnamedNamespace";
                    FutureSymbol TheNewFutureSymbol = new FutureSymbol();
                    TheNewFutureSymbol.SourceLocation = TheRoot;
                    TheNewFutureSymbol.AddressPath = "";
                    TheNewFutureSymbol.ResolvingKey = TheGroupName;
                    _FutureSymbols.Add(TheNewFutureSymbol.ResolvingKey, TheNewFutureSymbol);
                }
            }
            return true;
        }

        /// <summary>
        /// This is specifc to the network format, so the procedure is to Read all symbols as we would do for a link informations fill
        /// </summary>
        /// <param name="TheSourceDocument"></param>
        protected override bool UpdateDataTypes(object SourceContent)
        {
            // Same pass as LoadSourceDataTypes but through UpdateSourceDataType, which has no
            // catch of its own, so an exception leaves this method.
            bool TheResult = true;
            foreach (SourceDataTypeElement TheDataType in _DataTypesToProcess.Values)
            {
                if (!TheDataType.Processed)
                    TheResult &= UpdateSourceDataType(TheDataType);
            }
            return TheResult;
        }

        private bool UpdateSourceDataType(SourceDataTypeElement TheDataType)
        {
            bool TheResult = true;
            // Pointer entries are resolved as during loading. Other entries reuse the existing
            // model type with the same ID through the Update readers, or are read as new types
            // when no such type exists. Returns true on every path.
            if (TheDataType.NeedToResolvePointedType)
                ReadPointerToBeResolved(TheDataType);
            else
            {
                ExistingDataType FindExisting;
                if (_ExistingDataTypes.TryGetValue(TheDataType.ID, out FindExisting))
                {
                    switch (TheDataType.ExtendedKind)
                    {
                        case ExtendedDataTypeKind.StandardKind:
                            switch (TheDataType.Kind)
                            {
                                case DataTypeKind.Structure:
                                    UpdateStructure(TheDataType, FindExisting);
                                    break;

                                case DataTypeKind.FunctionBlockType:
                                    UpdateFunctionBlock(TheDataType, FindExisting);
                                    break;

                                case DataTypeKind.Array:
                                    UpdateArray(TheDataType, FindExisting);
                                    break;

                                case DataTypeKind.EnumerationType:
                                    UpdateEnnumeration(TheDataType, FindExisting);
                                    break;

                                case DataTypeKind.NamedBasicType:
                                    UpdateNamedBasicType(TheDataType, FindExisting);
                                    break;

                                default:
                                    TheDataType.Processed = true;
                                    break;
                            }
                            break;

                        case ExtendedDataTypeKind.OnlineArrayDefinition:
                            UpdateOnlineArray(TheDataType, FindExisting);
                            break;

                        case ExtendedDataTypeKind.OnlineNamedBasicDefinition:
                            UpdateOnlineNamedBasicType(TheDataType, FindExisting);
                            break;
                    }
                }
                else
                {
                    switch (TheDataType.ExtendedKind)
                    {
                        case ExtendedDataTypeKind.StandardKind:
                            switch (TheDataType.Kind)
                            {
                                case DataTypeKind.Structure:
                                    ReadStructure(TheDataType);
                                    break;

                                case DataTypeKind.FunctionBlockType:
                                    ReadFunctionBlock(TheDataType);
                                    break;

                                case DataTypeKind.Array:
                                    ReadArray(TheDataType);
                                    break;

                                case DataTypeKind.EnumerationType:
                                    ReadEnumeration(TheDataType);
                                    break;

                                case DataTypeKind.NamedBasicType:
                                    ReadNamedBasicType(TheDataType);
                                    break;

                                default:
                                    TheDataType.Processed = true;
                                    break;
                            }
                            break;

                        case ExtendedDataTypeKind.OnlineArrayDefinition:
                            ReadOnlineArray(TheDataType);
                            break;

                        case ExtendedDataTypeKind.OnlineNamedBasicDefinition:
                            ReadOnlineNamedBasicType(TheDataType);
                            break;
                    }
                }
            }
            return TheResult;
        }



        /// <summary>
        /// Update a structure type corresponding to the specidifc source type
        /// </summary>
        /// <param name="TheDataTypeNewDefinition"></param>
        /// <param name="TheExistingDataType"></param>
        void UpdateStructure(SourceDataTypeElement TheDataTypeNewDefinition, ExistingDataType TheExistingDataType)
        {
            // When the existing type's kind differs, it is swapped for a structure and the record
            // keeps the replacement, before any field is touched.
            if (TheDataTypeNewDefinition.Kind != DataTypeBase.ConvertAsDataTypeKind(TheExistingDataType.TheDataType.Kind))
                TheExistingDataType.TheDataType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Structure) as StructureDataType;
            StructureDataType TheStructure = TheExistingDataType.TheDataType as StructureDataType;
            // Processed and the loaded type are set before the fields are updated, so a field
            // referring back to this structure resolves to it without recursion.
            TheDataTypeNewDefinition.Processed = true;
            TheDataTypeNewDefinition.CorrespondingLoadedType = TheStructure;
            TheStructure.ExternDataSize = Convert.ToInt32(TheDataTypeNewDefinition.SourceLocation.Attributes["nativesize"].Value);
            bool SizeIsCompat = true;
            UpdateFieldList(TheDataTypeNewDefinition.SourceLocation, "s:UserDefElement", TheStructure.Fields, FieldListDirection.Unspecified, TheStructure, ref SizeIsCompat);
            if (TheDataTypeNewDefinition.IsUnion)
                TheStructure.IsBlockMode = false;
            else
                TheStructure.IsBlockMode = SizeIsCompat;

            // Marks the existing type as matched in this update.
            TheExistingDataType.HasBeenUpdated = true;
        }

        /// <summary>
        /// Updates a function block definition
        /// </summary>
        /// <param name="TheDataTypeNewDefinition"></param>
        /// <param name="TheExistingDataType"></param>
        void UpdateFunctionBlock(SourceDataTypeElement TheDataTypeNewDefinition, ExistingDataType TheExistingDataType)
        {
            // Same kind swap as UpdateStructure; the three vartype lists are refreshed while
            // ExternDataSize keeps its loaded value.
            if (TheDataTypeNewDefinition.Kind != DataTypeBase.ConvertAsDataTypeKind(TheExistingDataType.TheDataType.Kind))
                TheExistingDataType.TheDataType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.FunctionBlock) as FunctionBlockDataType;

            FunctionBlockDataType TheFunctionBlock = TheExistingDataType.TheDataType as FunctionBlockDataType;
            TheDataTypeNewDefinition.Processed = true;
            TheDataTypeNewDefinition.CorrespondingLoadedType = TheFunctionBlock;
            bool SizeIsCompat = true;
            UpdateFieldList(TheDataTypeNewDefinition.SourceLocation, "s:UserDefElement[@vartype='VAR_INPUT']", TheFunctionBlock.InputFields, FieldListDirection.In, TheFunctionBlock, ref SizeIsCompat);
            UpdateFieldList(TheDataTypeNewDefinition.SourceLocation, "s:UserDefElement[@vartype='VAR_OUTPUT']", TheFunctionBlock.OutputFields, FieldListDirection.Out, TheFunctionBlock, ref SizeIsCompat);
            UpdateFieldList(TheDataTypeNewDefinition.SourceLocation, "s:UserDefElement[@vartype='VAR']", TheFunctionBlock.InOutFields, FieldListDirection.InOut, TheFunctionBlock, ref SizeIsCompat);
            TheExistingDataType.HasBeenUpdated = true;
        }

        /// <summary>
        /// Update a Field list according to the Soure 
        /// </summary>
        /// <param name="TheNode"></param>
        /// <param name="TheXpath"></param>
        /// <param name="Fields"></param>
        /// <param name="ForSpecificDirection"></param>
        /// <param name="TheParent"></param>
        private void UpdateFieldList(XmlNode TheNode, string TheXpath, FieldList Fields, FieldListDirection ForSpecificDirection, DataTypeBase TheParent, ref bool SizeIsCompat)
        {
            //Each of the field have to be found in the ne datatype then in the effective list
            FieldSettingList FutureFieldList = new FieldSettingList();
            // Counts selected nodes, so each field's order is its position among the matching
            // elements, starting at 0.
            uint ByteOffset = 0;
            var TheFieldNodes = TheNode.SelectNodes(TheXpath, _NameSpaceManager);
            foreach (XmlNode TheFieldNode in TheFieldNodes)
            {
                //Here We can set relaxed rules as the unicity is checked by the field list setter
                FieldSetting TheSetting = new FieldSetting();
                TheSetting.FutureFieldInfo = TheFieldNode;
                // Fields are matched to existing ones by iecname, so a renamed field is removed
                // below and created again as new.
                TheSetting.ID = TheFieldNode.Attributes["iecname"].Value;
                TheSetting.Order = ByteOffset;
                XmlNode CommentNode = TheFieldNode["Comment"];
                if (CommentNode != null)
                    TheSetting.Comment = XmlUtiliies.UnEscapeFromXml(CommentNode.InnerXml);
                ByteOffset++;
                TheSetting.ExistingField = Fields.FindFieldByName(TheSetting.ID);
                FutureFieldList.Add(TheSetting);
            }
            //Remove the one that do not exist anyloner in the new field lsit
            ArrayList FieldsToRemove = new ArrayList();
            // Fields to drop are gathered first and removed in a second loop, so the field list is
            // not changed while it is enumerated.
            foreach (Field TheItem in Fields)
            {
                if (!FutureFieldList.AFieldExistWithID(TheItem.Name))
                    FieldsToRemove.Add(TheItem);
            }
            foreach (Field TheItem in FieldsToRemove)
            {
                Fields.Remove(TheItem);
            }

            // If SortAndCheck rejects the new list, every field is removed and the size flag is
            // left unchanged.
            if (!FutureFieldList.SortAndCheck())
            {
                Fields.Clear();
                return;
            }
            int FinalSize = 0;
            //we have no errors so we can process the items one by one
            foreach (FieldSetting TheSetting in FutureFieldList)
            {
                Field TheTargetField = TheSetting.ExistingField;
                string TheName = TheSetting.ID;
                // New fields get an unused ID derived from the parent ID plus "_F"; kept fields
                // only receive their new order.
                if (TheTargetField == null)
                    TheTargetField = new Field(Fields, TheSetting.Order, Field.GetUnusedID(_AssociatedLink, TheParent.ID + "_F"), TheName);
                else
                    TheTargetField.FieldOrder = TheSetting.Order;

                //Get Overriden type if needed
                SourceDataTypeElement FieldType = ResolveDataType(TheSetting.FutureFieldInfo.Attributes["type"].Value);
                if (FieldType != null)
                {
                    if (FieldType.Kind <= DataTypeKind.ExtendedDataType)
                    {
                        TheTargetField.DataTypeKind = FieldType.Kind;
                        if (FieldType.Kind == DataTypeKind.String8 || FieldType.Kind == DataTypeKind.UnicodeString)
                        {
                            TheTargetField.StringLength = FieldType.StringLength;
                            if( FieldType.Kind == DataTypeKind.String8 )
                                FinalSize += TheTargetField.StringLength*2;
                            else
                                FinalSize += TheTargetField.StringLength*4;
                        }
                        else
                            FinalSize += MakeCODESYSDataTypeSize(TheTargetField.DataTypeKind);
                        TheTargetField.UserVisibleTypeName = FieldType.UserName;
                    }
                    else
                    {
                        TheTargetField.AttachedType = FieldType.CorrespondingLoadedType;
                        if (TheTargetField.AttachedType != null)
                            FinalSize += TheTargetField.AttachedType.ExternDataSize;
                    }
                    if (FieldType.IsPointer)
                        TheTargetField.Address.Indirect = IndirectAccessMode.UsesPointer;
                }
                else
                    TheTargetField.DataTypeKind = DataTypeKind.ExtendedDataType;
                TheTargetField.Address.UnlocatedAddress.Name = "." + TheTargetField.Name;

                // Ranges follow the resolved entry: the first range is created or its bounds
                // updated, and a field without a range has its range definition cleared.
                if (FieldType != null && FieldType.AsRange)
                {
                    if (TheTargetField.RangeDefinition.Count == 0)
                        new SimpleRange(TheTargetField.RangeDefinition, RangeSetType.UnSigned, 1, null, FieldType.MinRange, null, FieldType.MaxRange, null);
                    else
                        (TheTargetField.RangeDefinition[0] as SimpleRange).SetBothLowerAndUpperValues(FieldType.MinRange, FieldType.MaxRange);
                }
                else if(TheTargetField.RangeDefinition != null)
                    TheTargetField.RangeDefinition.Clear();
                // Indirection is set explicitly both ways, so a field that stops being a pointer
                // loses UsesPointer.
                if (FieldType != null && FieldType.IsPointer)
                    TheTargetField.Address.Indirect = IndirectAccessMode.UsesPointer;
                else
                    TheTargetField.Address.Indirect = IndirectAccessMode.NoIndirection;

                // The comment is replaced by the single-language text, or deleted when the element
                // has none.
                if (TheSetting.Comment != null)
                    TheTargetField.Comment.SetMonolanguageString(TheSetting.Comment, _Language);
                else
                    TheTargetField.Comment.DeleteAll();
            }
            // Unlike LoadFieldList, a complex field without a loaded type just adds nothing to
            // FinalSize, and byte offsets are not read here.
            SizeIsCompat = SizeIsCompat && FinalSize == Fields.Owner.ExternDataSize;
            //And this is done
            return;
        }


        /// <summary>
        /// Update an existing array with the given new definition
        /// </summary>
        /// <param name="TheEntry"></param>
        /// <param name="TheExistingDataType"></param>
        private void UpdateArray(SourceDataTypeElement TheDataTypeNewDefinition, ExistingDataType TheExistingDataType)
        {
            if (TheDataTypeNewDefinition.Kind != DataTypeBase.ConvertAsDataTypeKind(TheExistingDataType.TheDataType.Kind))
                TheExistingDataType.TheDataType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Array) as ArrayDataType;
            ArrayDataType TheArray = TheExistingDataType.TheDataType as ArrayDataType;
            // Origin is reset on each update: client for online arrays behind a pointer,
            // manufacturer otherwise.
            if (TheDataTypeNewDefinition.IsOnlineArrayDefinitionForPointer)
                TheArray.Origin = OriginType.Client;
            else
                TheArray.Origin = OriginType.Manufacturer;

            //Get Overriden type if needed
            SourceDataTypeElement TheBaseType = ResolveDataType(TheDataTypeNewDefinition.SourceLocation.Attributes["basetype"].Value);
            if (TheBaseType != null)
            {
                if (TheBaseType.Kind <= DataTypeKind.ExtendedDataType)
                {
                    TheArray.DataTypeKind = TheBaseType.Kind;
                    if (TheBaseType.Kind == DataTypeKind.String8 || TheBaseType.Kind == DataTypeKind.UnicodeString)
                    {
                        TheArray.StringLength = TheBaseType.StringLength;
                    }
                    TheArray.UserVisibleTypeName = TheBaseType.UserName;
                }
                else
                    TheArray.AttachedType = TheBaseType.CorrespondingLoadedType;
            }
            else
                TheArray.DataTypeKind = DataTypeKind.ExtendedDataType;
            // Element type and block mode are refreshed; nativesize and dimensions keep their
            // loaded values.
            TheArray.IsBlockMode = true;

            //No need to update dimentions, they are already  
            TheDataTypeNewDefinition.Processed = true;
            TheDataTypeNewDefinition.CorrespondingLoadedType = TheArray;
            TheExistingDataType.HasBeenUpdated = true;
        }

        /// <summary>
        /// Update an existing enumeration  with thre new definition
        /// </summary>
        /// <param name="TheEntry"></param>
        /// <param name="TheExistingDataType"></param>
        private void UpdateEnnumeration(SourceDataTypeElement TheDataTypeNewDefinition, ExistingDataType TheExistingDataType)
        {
            if (TheDataTypeNewDefinition.Kind != DataTypeBase.ConvertAsDataTypeKind(TheExistingDataType.TheDataType.Kind))
                TheExistingDataType.TheDataType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Enumeration) as EnumerationDataType;

            EnumerationDataType TheEnumeration = TheExistingDataType.TheDataType as EnumerationDataType;


            // Same base-kind rule as ReadEnumeration: strictly below ExtendedDataType, otherwise
            // Int16.
            XmlAttribute TheBaseOfTypeAttribute = TheDataTypeNewDefinition.SourceLocation.Attributes["basetype"];
            if (TheBaseOfTypeAttribute != null)
            {
                SourceDataTypeElement TheBaseType = ResolveDataType(TheBaseOfTypeAttribute.Value);
                if (TheBaseType != null)
                {
                    if (TheBaseType.Kind < DataTypeKind.ExtendedDataType)
                        TheEnumeration.BaseOfType = TheBaseType.Kind;
                    else
                        TheEnumeration.BaseOfType = DataTypeKind.Int16;
                }
                else
                    TheEnumeration.BaseOfType = DataTypeKind.Int16;
            }
            else
                TheEnumeration.BaseOfType = DataTypeKind.Int16;

            UpdateEnumerationValuesList(TheDataTypeNewDefinition.SourceLocation, TheEnumeration);

            TheDataTypeNewDefinition.Processed = true;
            TheDataTypeNewDefinition.CorrespondingLoadedType = TheEnumeration;
            TheExistingDataType.HasBeenUpdated = true;
        }

        /// <summary>
        /// This fucntion was added in order to make sure the enumeration value are sorted and that there are no missing values or missing comments
        /// </summary>
        /// <param name="EnnumerationDataTypeDefinitionNode"></param>
        public void UpdateEnumerationValuesList(XmlNode EnnumerationDataTypeDefinitionNode, EnumerationDataType TheEnumeration)
        {
            // Rebuilds the value list from the document; with no UserDefElement nodes the
            // enumeration is emptied.
            XmlNodeList TheUserlDefValues = EnnumerationDataTypeDefinitionNode.SelectNodes("s:UserDefElement", _NameSpaceManager);
            if (TheUserlDefValues.Count == 0)
            {
                TheEnumeration.Values.Clear();
                return;
            }
            ArrayList TheFutureValueList = new ArrayList(TheUserlDefValues.Count);
            foreach (XmlNode TheUserlDefValue in TheUserlDefValues)
            {
                string TheName = TheUserlDefValue.Attributes["iecname"].Value;
                string TheValue = TheUserlDefValue.Attributes["enumvalue"].Value;
                bool TheCanUseValue;
                // Exceptions from this conversion sit outside the try below and reach the caller.
                TheValue = EnsureValueAsDecimalRepresentation(TheValue, TheEnumeration.BaseOfType, out TheCanUseValue);
                try
                {
                    // Values whose conversion is not usable are skipped, and a failure inside the
                    // try is logged and the value skipped, so the rebuilt list holds only members
                    // that converted.
                    if (TheCanUseValue)
                    {
                        object TheObjectValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(TheValue, TheEnumeration.BaseOfType);
                        ValueOfEnumerationDataType TheEnumMemberValue = new ValueOfEnumerationDataType(TheName, TheObjectValue);
                        XmlNode TheCommentNode = TheUserlDefValue["Comment"];
                        if (TheCommentNode != null)
                        {
                            string TheComment = XmlUtiliies.UnEscapeFromXml(TheCommentNode.InnerXml);
                            TheEnumMemberValue.Description.SetMonolanguageString(TheComment, _Language);
                        }
                        else
                            TheEnumMemberValue.Description.DeleteAll();
                        TheFutureValueList.Add(TheEnumMemberValue);
                    }
                }
                catch (FormatException ex)
                {
                    string TheMessage = "Ennumeration " + TheEnumeration.Name + " contains a value that is not supported :" + TheValue;
                    LogHelper.Error(TheMessage + " " + ex);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
                catch (OverflowException ex)
                {
                    string TheMessage = "Ennumeration " + TheEnumeration.Name + " contains a value that is not compatible with the data type :" + TheValue;
                    LogHelper.Error(TheMessage + " " + ex);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
                catch
                {
                    string TheMessage = "Ennumeration " + TheEnumeration.Name + " definition is not supported for :" + TheValue;
                    LogHelper.Error(TheMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                    RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                }
            }
            //Set again values in good order (We do not have to care about removals as we have never aloowed value change)
            TheFutureValueList.Sort();
            // ArrayList.Sort orders the members through their own comparison before UpdateFrom
            // applies the list.
            TheEnumeration.Values.UpdateFrom(TheFutureValueList);

        }

        /// <summary>
        /// Update an existing datatype as disovered into the pattern
        /// </summary>
        /// <param name="existingDataType"></param>
        /// <param name="FoundEntry"></param>
        /// <returns></returns>
        private void UpdateNamedBasicType(SourceDataTypeElement TheDataTypeNewDefinition, ExistingDataType TheExistingDataType)
        {

            if (TheDataTypeNewDefinition.Kind != DataTypeBase.ConvertAsDataTypeKind(TheExistingDataType.TheDataType.Kind))
                TheExistingDataType.TheDataType = TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.NamedBasicType) as NamedBasicDataType;

            NamedBasicDataType TheNamedBasicType = TheExistingDataType.TheDataType as NamedBasicDataType;

            // Alias path: the base kind comes from AliasType cut at '('; STRING size 81 gives
            // StringLength 81 and WSTRING size 162 gives 81. ExternDataSize comes from
            // MakeCODESYSDataTypeSize, which returns 0 for string kinds.
            if (TheDataTypeNewDefinition.IsAlias)
            {
                int TheFirstLocalIndex = TheDataTypeNewDefinition.AliasType.IndexOf('(');
                if (TheFirstLocalIndex > 0)
                    TheDataTypeNewDefinition.AliasType = TheDataTypeNewDefinition.AliasType.Substring(0, TheFirstLocalIndex);
                TheNamedBasicType.OverridenType = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(TheDataTypeNewDefinition.AliasType, false);
                if (TheNamedBasicType.OverridenType == DataTypeKind.String8)
                {
                    TheNamedBasicType.StringLength = Convert.ToInt32(TheDataTypeNewDefinition.SourceLocation.Attributes["size"].Value);
                }
                if (TheNamedBasicType.OverridenType == DataTypeKind.UnicodeString)
                {
                    TheNamedBasicType.StringLength = Convert.ToInt32(TheDataTypeNewDefinition.SourceLocation.Attributes["size"].Value) / 2;
                }
                TheNamedBasicType.UserVisibleTypeName = TheDataTypeNewDefinition.UserName;
                TheNamedBasicType.ExternDataSize = MakeCODESYSDataTypeSize(TheNamedBasicType.OverridenType);
            }
            else
            {
                //Get Type name and it's definition
                string TheSynthetisedValue = TheDataTypeNewDefinition.SourceLocation.Attributes["iecname"].Value;
                int TheValueIndex = TheSynthetisedValue.IndexOf('(');
                string FirstPass = TheSynthetisedValue.Substring(0, TheValueIndex).Trim();
                string SecondPass = TheSynthetisedValue.Substring(TheValueIndex).Trim();
                TheNamedBasicType.UserVisibleTypeName = FirstPass;

                if (TheDataTypeNewDefinition.Kind != DataTypeKind.UndefinedKind)
                {
                    //set type conversion base
                    string ThirdPass = SecondPass.Substring(SecondPass.Length - 1);
                    TheValueIndex = ThirdPass.IndexOf("..");
                    string StringMinValue = ThirdPass.Substring(0, TheValueIndex);
                    string StringMaxValue = ThirdPass.Substring(TheValueIndex + 2);
                    DataTypeKind TheBaseKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(FirstPass, false);
                    if (TheBaseKind != DataTypeKind.UndefinedKind)
                    {
                        TheNamedBasicType.OverridenType = TheBaseKind;
                        //convert based on NewNamedBasicType.OverridenType
                        bool TheFirstCanUse;
                        StringMinValue = EnsureValueAsDecimalRepresentation(StringMinValue, TheNamedBasicType.OverridenType, out TheFirstCanUse);
                        bool TheSecondCanUse;
                        StringMaxValue = EnsureValueAsDecimalRepresentation(StringMaxValue, TheNamedBasicType.OverridenType, out TheSecondCanUse);
                        if (TheFirstCanUse & TheSecondCanUse)
                        {
                            try
                            {
                                object TheMinValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMinValue, TheBaseKind);
                                object TheMaxValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMaxValue, TheBaseKind);
                                // An existing first range is updated in place, otherwise a new one
                                // is created; each error path below clears the ranges.
                                SimpleRange TheRange = TheNamedBasicType.RangeDefinition[0] as SimpleRange;
                                if (TheRange != null)
                                    TheRange.SetBothLowerAndUpperValues(TheMinValue, TheMaxValue);
                                else
                                    new SimpleRange(TheNamedBasicType.RangeDefinition, RangeSetType.UnSigned, 1, null, TheMinValue, null, TheMaxValue, null);
                            }
                            catch (FormatException ex)
                            {
                                string TheMessage = "DataType " + TheNamedBasicType.Name + " contains a range value that is not supported";
                                LogHelper.Error(TheMessage + " " + ex);
                                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                                RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                                TheNamedBasicType.RangeDefinition.Clear();
                            }
                            catch (OverflowException ex)
                            {
                                string TheMessage = "DataType " + TheNamedBasicType.Name + " contains a value that is not compatible with the data type";
                                LogHelper.Error(TheMessage + " " + ex);
                                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                                RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                                TheNamedBasicType.RangeDefinition.Clear();
                            }
                            catch (InvalidOperationException ex)
                            {
                                string TheMessage = "DataType " + TheNamedBasicType.Name + " contains an invalid range definition";
                                LogHelper.Error(TheMessage + " " + ex);
                                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                                RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                                TheNamedBasicType.RangeDefinition.Clear();
                            }
                            catch
                            {
                                string TheMessage = "DataType " + TheNamedBasicType.Name + " definition is not supported";
                                LogHelper.Error(TheMessage);
                                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                                RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                                TheNamedBasicType.RangeDefinition.Clear();
                            }
                        }
                        else
                        {
                            string TheMessage = "DataType " + TheNamedBasicType.Name + " definition is not supported for :";
                            LogHelper.Error(TheMessage);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                            TheNamedBasicType.RangeDefinition.Clear();
                        }
                    }
                    else
                    {
                        TheNamedBasicType.OverridenType = DataTypeKind.ExtendedDataType;
                        TheNamedBasicType.ExternDataSize = 0;
                    }
                }
                else
                    TheNamedBasicType.OverridenType = DataTypeKind.ExtendedDataType;
                // Recomputed after either branch; ExtendedDataType has no case in
                // MakeCODESYSDataTypeSize, so an opaque type gets 0.
                TheNamedBasicType.ExternDataSize = MakeCODESYSDataTypeSize(TheNamedBasicType.OverridenType);
            }
            TheDataTypeNewDefinition.Processed = true;
            TheDataTypeNewDefinition.CorrespondingLoadedType = TheNamedBasicType;
            TheExistingDataType.HasBeenUpdated = true;
        }

        /// <summary>
        /// Update and online named basic type using the new definition
        /// </summary>
        /// <param name="TheDataTypeNewDefinition"></param>
        /// <param name="TheExistingDataType"></param>
        private void UpdateOnlineNamedBasicType(SourceDataTypeElement TheDataTypeNewDefinition, ExistingDataType TheExistingDataType)
        {
            // Only aliases are parsed again from ExpectedUserTypeName; for other entries the
            // existing type is linked as is, keeping its kind and range.
            if (TheDataTypeNewDefinition.IsAlias)
            {
                NamedBasicDataType TheNamedBasicType = TheExistingDataType.TheDataType as NamedBasicDataType;
                string TheSynthetisedValue = TheDataTypeNewDefinition.ExtendedTypeDefinition.ExpectedUserTypeName;

                int TheValueIndex = TheSynthetisedValue.IndexOf('(');
                string FirstPass = TheSynthetisedValue.Substring(0, TheValueIndex).Trim();
                string SecondPass = TheSynthetisedValue.Substring(TheValueIndex).Trim();
                // Same parsing as ReadOnlineNamedBasicType: "INT(0..100)" gives base "INT" and
                // bounds "0" and "100".
                string ThirdPass = SecondPass.Substring(1, SecondPass.Length - 2);
                TheValueIndex = ThirdPass.IndexOf("..");
                string StringMinValue = ThirdPass.Substring(0, TheValueIndex);
                string StringMaxValue = ThirdPass.Substring(TheValueIndex + 2);

                DataTypeKind TheBaseKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(FirstPass, false);
                if (TheBaseKind != DataTypeKind.UndefinedKind)
                {
                    TheNamedBasicType.OverridenType = TheBaseKind;
                    //convert based on NewNamedBasicType.OverridenType
                    bool TheFirstCanUse;
                    StringMinValue = EnsureValueAsDecimalRepresentation(StringMinValue, TheNamedBasicType.OverridenType, out TheFirstCanUse);
                    bool TheSecondCanUse;
                    StringMaxValue = EnsureValueAsDecimalRepresentation(StringMaxValue, TheNamedBasicType.OverridenType, out TheSecondCanUse);
                    if (TheFirstCanUse & TheSecondCanUse)
                    {
                        try
                        {
                            object TheMinValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMinValue, TheBaseKind);
                            object TheMaxValue = JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType(StringMaxValue, TheBaseKind);
                            SimpleRange TheRange = TheNamedBasicType.RangeDefinition[0] as SimpleRange;
                            if (TheRange != null)
                                TheRange.SetBothLowerAndUpperValues(TheMinValue, TheMaxValue);
                            else
                                new SimpleRange(TheNamedBasicType.RangeDefinition, RangeSetType.UnSigned, 1, null, TheMinValue, null, TheMaxValue, null);
                        }
                        catch (FormatException ex)
                        {
                            string TheMessage = "DataType " + TheNamedBasicType.Name + " contains a range value that is not supported";
                            LogHelper.Error(TheMessage + " " + ex);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                            TheNamedBasicType.RangeDefinition.Clear();
                        }
                        catch (OverflowException ex)
                        {
                            string TheMessage = "DataType " + TheNamedBasicType.Name + " contains a value that is not compatible with the data type";
                            LogHelper.Error(TheMessage + " " + ex);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                            TheNamedBasicType.RangeDefinition.Clear();
                        }
                        catch (InvalidOperationException ex)
                        {
                            string TheMessage = "DataType " + TheNamedBasicType.Name + " contains an invalid range definition";
                            LogHelper.Error(TheMessage + " " + ex);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                            TheNamedBasicType.RangeDefinition.Clear();
                        }
                        catch
                        {
                            string TheMessage = "DataType " + TheNamedBasicType.Name + " definition is not supported";
                            LogHelper.Error(TheMessage);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                            RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                            TheNamedBasicType.RangeDefinition.Clear();
                        }
                    }
                    else
                    {
                        string TheMessage = "DataType " + TheNamedBasicType.Name + " definition is not supported for :";
                        LogHelper.Error(TheMessage);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ImportError, TheMessage);
                        RaiseError(ErrorCodes.InvalidLoad, TheMessage);
                        TheNamedBasicType.RangeDefinition.Clear();
                    }

                    TheNamedBasicType.ExternDataSize = MakeCODESYSDataTypeSize(TheNamedBasicType.OverridenType);
                }
                else
                {
                    TheNamedBasicType.OverridenType = DataTypeKind.ExtendedDataType;
                    TheNamedBasicType.ExternDataSize = 0;
                }
            }
            TheDataTypeNewDefinition.Processed = true;
            TheDataTypeNewDefinition.CorrespondingLoadedType = TheExistingDataType.TheDataType;
            TheExistingDataType.HasBeenUpdated = true;
        }

        /// <summary>
        /// Update an array detected online
        /// </summary>
        /// <param name="TheDataTypeNewDefinition"></param>
        /// <param name="TheExistingDataType"></param>
        private void UpdateOnlineArray(SourceDataTypeElement TheDataTypeNewDefinition, ExistingDataType TheExistingDataType)
        {
            // Online arrays are not parsed again; the existing type is linked unchanged.
            TheDataTypeNewDefinition.Processed = true;
            TheDataTypeNewDefinition.CorrespondingLoadedType = TheExistingDataType.TheDataType;
            TheExistingDataType.HasBeenUpdated = true;
        }

        /// <summary>
        /// This function is called when the file structure allow to update already referenced symbol infoirmations.
        /// </summary>
        protected override bool UpdateSymbols(object SourceContent)
        {
            // Walks each recorded top-level entry with no owning group. The try wraps the whole
            // loop, so the first exception stops it and returns false.
            bool TheResult = true;
            try
            {
                foreach (FutureSymbol TheFutureSymbol in _FutureSymbols.Values)
                {
                    TheResult &= UpdateANode(TheFutureSymbol.SourceLocation, null, TheFutureSymbol.AddressPath);
                }
            }
            catch (Exception)
            {
                TheResult = false;
            }
            return TheResult;
        }

        /// <summary>
        /// Updates a Group or a symbol
        /// </summary>
        /// <param name="TheBaseNode"></param>
        /// <param name="GroupOwner"></param>
        /// <param name="AddressRootPath"></param>
        /// <returns></returns>
        private bool UpdateANode(XmlNode TheBaseNode, SymbolsGroup GroupOwner, string AddressRootPath)
        {
            // Groups are matched against existing symbols by full name; the address paths here
            // carry no trailing dot, e.g. with path "App" a top-level group "GVL" has full name
            // "GVL" and address "App.GVL".
            bool TheResult = true;
            if (TheBaseNode.Attributes["type"] == null)
            {
                string NodeNameRaw = TheBaseNode.Attributes["name"].Value;
                string FullRawName;
                string AddressDataName;
                // Inside a group both the owner's FullName and the path are extended with a dot,
                // so "GVL" and "App.GVL" become "GVL.Sub" and "App.GVL.Sub".
                if (GroupOwner != null)
                {
                    FullRawName = GroupOwner.FullName + "." + NodeNameRaw;
                    AddressDataName = AddressRootPath + "." + NodeNameRaw;
                }
                else
                {
                    // An unnamed top-level group is matched as "UnnamedNamespace" and gives its
                    // children an empty address path.
                    if (String.IsNullOrEmpty(NodeNameRaw))
                    {
                        NodeNameRaw = "UnnamedNamespace";
                        FullRawName = NodeNameRaw;
                        AddressDataName = "";
                    }
                    else
                    {
                        FullRawName = NodeNameRaw;
                        if (String.IsNullOrEmpty(AddressRootPath))
                            AddressDataName = NodeNameRaw;
                        else
                            AddressDataName = AddressRootPath + "." + NodeNameRaw;

                    }
                }

                ExistingSymbolListItem TheExistingSymbolListItem;
                if (_ExistingSymbols.TryGetValue(FullRawName, out TheExistingSymbolListItem))
                {
                    SymbolsGroup TheExistingGroup = TheExistingSymbolListItem.TheSymbol as SymbolsGroup;
                    // An existing item under this name that is not a group is not turned into one;
                    // the error is reported and false is returned.
                    if (TheExistingGroup == null)
                    {
                        ManageReadInteruptedOnReadError("Can't update " + TheExistingSymbolListItem.TheSymbol.Name, ErrorCodes.FailedUpdade, DataExchangeErrorCode.OverwritingError);
                        return false;
                    }
                    // Marks the group as still present, then updates its children inside it.
                    TheExistingSymbolListItem.HasBeenUpdated = true;
                    foreach (XmlNode TheChildNode in TheBaseNode.SelectNodes("s:Node", _NameSpaceManager))
                    {
                        TheResult &= UpdateANode(TheChildNode, TheExistingGroup, AddressDataName);
                    }
                }
                else
                {
                    // Groups not yet known are loaded as new, with the trailing dot that LoadANode
                    // expects added to the path.
                    LoadANode(TheBaseNode, GroupOwner, String.IsNullOrEmpty(AddressRootPath) ? "" : AddressRootPath + ".");
                }
            }
            else
                UpdateASymbol(TheBaseNode, GroupOwner, AddressRootPath);
            return TheResult;
        }

        /// <summary>
        /// Update a symbol
        /// </summary>
        /// <param name="TheNode"></param>
        /// <param name="GroupOwner"></param>
        /// <param name="AddressRootPath"></param>
        private void UpdateASymbol(XmlNode TheNode, SymbolsGroup GroupOwner, string AddressRootPath)
        {
            // Existing symbols are keyed by full name: the owner's FullName, a dot, then the node
            // name.
            string TheSymbolNameRaw = TheNode.Attributes["name"].Value;
            if (GroupOwner != null)
                TheSymbolNameRaw = GroupOwner.FullName + "." + TheSymbolNameRaw;
            try
            {
                ExistingSymbolListItem TheExistingSymbolListItem;
                if (!_ExistingSymbols.TryGetValue(TheSymbolNameRaw, out TheExistingSymbolListItem))
                {
                    // Unknown symbols are created as during loading; the path gets the trailing
                    // dot that LoadASymbol expects.
                    LoadASymbol(TheNode, GroupOwner, String.IsNullOrEmpty(AddressRootPath) ? "" : AddressRootPath + ".");
                }
                else
                {
                    TheExistingSymbolListItem.HasBeenUpdated = true;
                    string TheTrueSymbolTypeName = TheNode.Attributes["type"].Value;
                    // The existing item is cast to Symbol; when it is not one the result is null,
                    // later access throws, and the catch below reports an overwriting error.
                    Symbol TheExistingSymbol = TheExistingSymbolListItem.TheSymbol as Symbol;
                    SourceDataTypeElement TheType = ResolveDataType(TheTrueSymbolTypeName);
                    if (TheType != null)
                    {
                        // Same three outcomes as in LoadASymbol, applied to the existing symbol.
                        if (TheType.Kind <= DataTypeKind.ExtendedDataType || TheType.CorrespondingLoadedType != null)
                        {
                            if (TheType.Kind <= DataTypeKind.ExtendedDataType)
                            {
                                TheExistingSymbol.DataTypeKind = TheType.Kind;
                                TheExistingSymbol.UserVisibleTypeName = TheType.UserName;
                                if (TheType.Kind == DataTypeKind.String8 || TheType.Kind == DataTypeKind.UnicodeString)
                                {
                                    TheExistingSymbol.StringLength = TheType.StringLength;
                                }
                            }
                            else
                                TheExistingSymbol.AttachedType = TheType.CorrespondingLoadedType;
                        }
                        else
                        {
                            TheExistingSymbol.DataTypeKind = DataTypeKind.ExtendedDataType;
                            TheExistingSymbol.UserVisibleTypeName = TheTrueSymbolTypeName;
                        }
                        TheExistingSymbol.Access = ResolveAccess(TheNode.Attributes["access"].Value);
                        XmlAttribute Name = TheNode.Attributes["directaddress"];
                        if (Name != null)
                        {
                            TheExistingSymbol.Address.LocatedType = LocatingType.DmaMapped;
                            TheExistingSymbol.Address.NetworkAddress = Name.Value;
                        }
                        else
                            TheExistingSymbol.Address.LocatedType = LocatingType.MemoryMapped;
                        // Here the path carries no trailing dot, so "App.GVL" and "x" give
                        // "App.GVL.x".
                        TheExistingSymbol.Address.UnlocatedAddress.Name = AddressRootPath + "." + TheExistingSymbol.Name;

                        if (TheType.AsRange)
                        {
                            if (TheExistingSymbol.RangeDefinition.Count == 0)
                                new SimpleRange(TheExistingSymbol.RangeDefinition, RangeSetType.UnSigned, 1, null, TheType.MinRange, null, TheType.MaxRange, null);
                            else
                                (TheExistingSymbol.RangeDefinition[0] as SimpleRange).SetBothLowerAndUpperValues( TheType.MinRange, TheType.MaxRange);
                        }
                        else if(TheExistingSymbol.RangeDefinition != null)
                            TheExistingSymbol.RangeDefinition.Clear();

                        XmlNode TheCommentNode = TheNode["Comment"];
                        if (TheCommentNode != null)
                        {
                            string TheComment = XmlUtiliies.UnEscapeFromXml(TheCommentNode.InnerXml);
                            TheExistingSymbol.Comment.SetMonolanguageString(TheComment, _Language);
                        }
                        else
                            TheExistingSymbol.Comment.DeleteAll();

                        //set the type of addressing
                        if (TheExistingSymbol.ManageSubElements)
                            UpdateSubSymbolAddress(TheExistingSymbol);
                    }
                    else
                    {
                        // A type ID that was never collected leaves the symbol opaque with an
                        // empty, non-internal address and reports MissingDataType; the caller goes
                        // on with other symbols.
                        TheExistingSymbol.DataTypeKind = DataTypeKind.ExtendedDataType;
                        TheExistingSymbol.AttachedType = null;
                        TheExistingSymbol.Address.LocatedType = LocatingType.MemoryMapped;
                        TheExistingSymbol.Address.UnlocatedAddress.InternalAddressing = false;
                        TheExistingSymbol.Address.UnlocatedAddress.Name = "";
                        ManageReadInteruptedOnReadError("Can't update Symbol " + TheExistingSymbol.FullName + " Data Type missing", ErrorCodes.InvalidLoad, DataExchangeErrorCode.MissingDataType);
                       
                    }
                }
            }
            catch (Exception)
            {
                // Any other failure for this symbol is reported as an overwriting error and not
                // rethrown, so the caller keeps going.
                ManageReadInteruptedOnReadError("Can't update Symbol " + TheSymbolNameRaw, ErrorCodes.FailedUpdade, DataExchangeErrorCode.OverwritingError);
            }
        }

        #endregion
    }
}
