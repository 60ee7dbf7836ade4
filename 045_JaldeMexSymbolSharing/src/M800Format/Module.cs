/*
 * Reads a symbol source delivered as CSV, turns it into an XmlDocument with the Fenlevio
 * converter, and builds data types and symbols from it; it also writes the link's data types and
 * tags out as a structured text export. Collection records every ArrayDataTypes/DataType and
 * StructureDataTypes/DataType node in _DataTypesToProcess without building anything. Each type is
 * then built on demand, when a structure member or a symbol names it, so types must be collected
 * before symbols are loaded. Publishing fills _PublishedUserDefinedDataTypeList while writing
 * DATATYPE blocks and consults it when writing tags, so that tags only name types that were
 * actually written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing.M800Format
{
    /// <summary>
    /// Module for this source format, built on the shared base that drives opening, collecting,
    /// loading, updating and publishing.
    /// </summary>
    public class Module : ModuleCommonBase
    {
        /// <summary>
        /// Starts at the highest supported version and asks the base to keep all intermediate
        /// versions.
        /// </summary>
        public Module()
        {
            _NeedAllIntermediateVersions = true;
            _RsLogixVersion = MaximumSupportedVersion;
        }

        #region Opening and closing

        /// <summary>
        /// Success depends only on whether the converter produced a document. If it left the
        /// reference null, TheSourceDocument stays null and the result is Error.
        /// </summary>
        protected override SubscribeResult OnOpenDocument(Stream FromStream, out Object TheSourceDocument)
        {
            global::M800Format.FenlevioCSVtoXML RockToXML = new global::M800Format.FenlevioCSVtoXML();
            SubscribeResult AResult = SubscribeResult.Error;
            XmlDocument TheXMLSourceDocument = null;
            TheSourceDocument = null;

            RockToXML.ConvertFenlevioCSV(FromStream, ref TheXMLSourceDocument, true);
            if (TheXMLSourceDocument != null)
            {
                TheSourceDocument = TheXMLSourceDocument;
                AResult = SubscribeResult.Success;
            }
            return AResult;
        }

        protected override void OnDispose()
        {
        }
        protected override void OnClose()
        {
        }
        #endregion

        #region Module settings
        protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
        }
        #endregion

        #region Elements creation
        /// <summary>
        /// Exact, case-sensitive match on the source type name, so "dint" is not recognised. Every
        /// name not listed, including structure names and array syntax such as "DINT[0-9]", returns
        /// default(DataTypeKind), which the callers use to mean "not a basic type". Several names
        /// share a kind: BOOL, BYTE and USINT all give Bit8Field, and ANY_ELEMENTARY gives
        /// Bit64Field.
        /// </summary>
        private DataTypeKind UserTypeToSymbolTypeKind(string SymbolTypeName)
        {
            DataTypeKind ABaseType = default(DataTypeKind);

            switch (SymbolTypeName)
            {
                case "SINT":
                    ABaseType = DataTypeKind.Int8;
                    break;

                case "BOOL":
                case "BYTE":
                case "USINT":
                    ABaseType = DataTypeKind.Bit8Field;
                    break;

                case "INT":
                    ABaseType = DataTypeKind.Int16;
                    break;

                case "UINT":
                case "WORD":
                    ABaseType = DataTypeKind.Bit16Field;
                    break;

                case "DINT":
                    ABaseType = DataTypeKind.Int32;
                    break;

                case "UDINT":
                case "DWORD":
                    ABaseType = DataTypeKind.Bit32Field;
                    break;

                case "LINT":
                    ABaseType = DataTypeKind.Int64;
                    break;

                case "LWORD":
                case "ULINT":
                    ABaseType = DataTypeKind.Bit64Field;
                    break;

                case "STRING":
                    ABaseType = DataTypeKind.GenericString;
                    break;

                case "DATE":
                    ABaseType = DataTypeKind.DateType;
                    break;

                case "TIME":
                    ABaseType = DataTypeKind.TimeOfDayType;
                    break;

                case "REAL":
                    ABaseType = DataTypeKind.Float32;
                    break;

                case "LREAL":
                    ABaseType = DataTypeKind.Float64;
                    break;

                case "ANY_ELEMENTARY":
                    ABaseType = DataTypeKind.Bit64Field;
                    break;


            }

            return ABaseType;
        }

        /// <summary>
        /// Covers only seven kinds. Any other kind, for example Bit8Field, Bit16Field or Float64,
        /// yields an empty string, which the publishing code treats as "no type name".
        /// </summary>
        private string SymbolTypeKindToUserType(DataTypeKind SymbolTypeKind)
        {
            string ABaseType = "";

            switch (SymbolTypeKind)
            {
                case DataTypeKind.BooleanType: // Bool
                    ABaseType = "BOOL";
                    break;

                case DataTypeKind.Int8:
                    ABaseType = "SINT";
                    break;

                case DataTypeKind.Int16: // Int
                    ABaseType = "INT";
                    break;

                case DataTypeKind.Int32:
                    ABaseType = "DINT";
                    break;

                case DataTypeKind.Int64:
                    ABaseType = "LINT";
                    break;

                case DataTypeKind.Float32: // Float
                    ABaseType = "REAL";
                    break;

                case DataTypeKind.GenericString:
                    ABaseType = "STRING";
                    break;
            }
            return ABaseType;
        }
        #endregion

        #region Fenlevio Converting

        /// <summary>
        /// Exact text match. Any other text, including null, falls to the default branch and gives
        /// None.
        /// </summary>
        internal static AccessMode UserAccessToAccessMode(string FenlevioAccess)
        {
            AccessMode AM = AccessMode.None;

            switch (FenlevioAccess)
            {
                case "None":
                    AM = AccessMode.None;
                    break;

                case "Read Only":
                    AM = AccessMode.ReadOnly;
                    break;

                case "Read/Write":
                    AM = AccessMode.ReadWrite;
                    break;

                default:
                    AM = AccessMode.None;
                    break;
            }

            return AM;
        }

        /// <summary>
        /// Matches the exact enum value only. A combination of flags that equals none of the listed
        /// members falls to the default branch and is written as "None".
        /// </summary>
        internal static string AccessModeToUserAccess(AccessMode AccessMode)
        {
            string UserAccess = "";

            switch (AccessMode)
            {
                case AccessMode.None:
                    UserAccess = "None";
                    break;

                case AccessMode.ReadOnly:
                    UserAccess = "Read Only";
                    break;

                case default(AccessMode):
                case AccessMode.ReadWrite:
                case AccessMode.DecoratedReadWrite:
                    UserAccess = "Read/Write";
                    break;

                default:
                    UserAccess = "None";
                    break;
            }

            return UserAccess;
        }
        #endregion

        #region Link Info

        /// <summary>
        /// The dynamic argument is assigned to an XmlDocument, so it must hold one. No link
        /// information is filled in, and the result is always true.
        /// </summary>
        protected override bool OnFillLinkInformationInfoFromSource(dynamic SourceContent)
        {
            XmlDocument TheXmlMap = SourceContent;
            // nothing yet
            return true;
        }
        #endregion

        #region Data Type Management
        /// <summary>
        /// The result of the collection is ignored, so this reports success even when the source
        /// document is null.
        /// </summary>
        protected override bool CollectSourceDataTypes(dynamic SourceContent)
        {
            this.CollectPreDefinedDataTypes(SourceContent);

            return true;
        }

        /// <summary>
        /// Array definitions are recorded first, then structure definitions, all in the same
        /// dictionary keyed by their Name attribute. Dictionary.Add throws on a repeated name,
        /// including one name appearing in both sections. Missing Name or Signature attributes
        /// throw when their Value is read. The result is false only when no document was given.
        /// </summary>
        protected bool CollectPreDefinedDataTypes(dynamic SourceContent)
        {
            XmlDocument TheXmlMap = SourceContent;
            bool aResult = false;

            if (TheXmlMap != null)
            {
                foreach (XmlNode TheDataTypeNode in TheXmlMap.DocumentElement.SelectNodes("ArrayDataTypes/DataType"))
                {
                    SourceDataTypeElement TheSourceDataTypeElement = new SourceDataTypeElement();
                    TheSourceDataTypeElement.ResolvingKey = TheDataTypeNode.Attributes["Name"].Value;
                    TheSourceDataTypeElement.DataTypeOrigin = OriginOfDataType.PreDefinedArray;
                    TheSourceDataTypeElement.SourceLocation = TheDataTypeNode;
                    TheSourceDataTypeElement.Signature = TheDataTypeNode.Attributes["Signature"].Value;

                    // In case of update update the link, because the key is not global
                    if (this._IsInUpdate)
                    {
                        // During an update, the type already in the link with this ID is attached,
                        // so a member that refers to it can resolve before the type is reloaded.
                        TheSourceDataTypeElement.CorrespondingLoadedType = _AssociatedLink.GetDataTypeByID(TheSourceDataTypeElement.ResolvingKey);
                    }
                    _DataTypesToProcess.Add(TheSourceDataTypeElement.ResolvingKey, TheSourceDataTypeElement);
                }
                foreach (XmlNode TheDataTypeNode in TheXmlMap.DocumentElement.SelectNodes("StructureDataTypes/DataType"))
                {
                    SourceDataTypeElement TheSourceDataTypeElement = new SourceDataTypeElement();
                    TheSourceDataTypeElement.ResolvingKey = TheDataTypeNode.Attributes["Name"].Value;
                    TheSourceDataTypeElement.DataTypeOrigin = OriginOfDataType.PreDefinedStructure;
                    TheSourceDataTypeElement.SourceLocation = TheDataTypeNode;
                    TheSourceDataTypeElement.Signature = TheDataTypeNode.Attributes["Signature"].Value;

                    // In case of update update the link, because the key is not global
                    if (this._IsInUpdate)
                    {
                        TheSourceDataTypeElement.CorrespondingLoadedType = _AssociatedLink.GetDataTypeByID(TheSourceDataTypeElement.ResolvingKey);
                    }
                    _DataTypesToProcess.Add(TheSourceDataTypeElement.ResolvingKey, TheSourceDataTypeElement);
                }
                // Only clears the local reference; the caller's document is untouched.
                TheXmlMap = null;
                aResult = true;
            }
            return aResult;
        }

        /// <summary>
        /// No types are built here, only the optional groups; the types themselves are built lazily
        /// by ResolveDataType. When _CreatesGroups is false, preDefinedDataTypesGroup stays null
        /// and predefined arrays are created with no group.
        /// </summary>
        protected override bool LoadSourceDataTypes(object SourceContent)
        {
            bool aResult = true;
            
            if (_CreatesGroups)
            {
                // Groups creation of types
                preDefinedDataTypesGroup = new DataTypesGroup(_AssociatedLink, null, "M800PredefTypes", "Predefined");
                preDefinedDataTypesGroup.Origin = OriginType.Predefined;
                
                moduleDefinedDataTypeGroup = new DataTypesGroup(_AssociatedLink, null, "M800ModuleTypes", "ModuleDefined");
                moduleDefinedDataTypeGroup.Origin = OriginType.Predefined;
            }

            return aResult;
        }



        /// <summary>
        /// Done is set before building, so a reference back to this type during its own build does
        /// not start a second build. It stays true after a failure, so a type that failed is never
        /// retried.
        /// </summary>
        private bool LoadASourceDataType(SourceDataTypeElement TheFutureDataType)
        {
            bool aResult = true;
            TheFutureDataType.Done = true;
            try
            {
                switch (TheFutureDataType.DataTypeOrigin)
                {
                    case OriginOfDataType.PreDefinedStructure:
                        aResult = LoadAStructureDataType(TheFutureDataType);
                        break;

                    case OriginOfDataType.PreDefinedArray:
                        aResult = LoadASourcePreDefinedArrayDataType(TheFutureDataType);
                        break;

                    default:

                        aResult = false;
                        break;
                }

            }
            catch (Exception UnderlyingException)
            {
                // Only internal and engine exceptions are turned into a logged data error with a
                // false result; any other exception is rethrown unchanged.
                if (IsInternalException(UnderlyingException) || IsEngineException(UnderlyingException))
                {
                    string ErrorMessage = _ModuleName + " DataType " + TheFutureDataType.ResolvingKey + ": invalid data";
                    Logging.LogHelper.Error(ErrorMessage, UnderlyingException);
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SyntaxErrors, ErrorMessage);
                    RaiseError(ErrorCodes.InvalidOrEmptySymbolsFile, ErrorMessage);
                    aResult = false;
                }
                else
                {
                    throw;
                }
            }
            return aResult;
        }

        /// <summary>
        /// The loaded type is stored in CorrespondingLoadedType before the members are read, so a
        /// member that names this same structure resolves to the partly built type instead of
        /// recursing. A member whose type does not resolve is left out of the structure without an
        /// error here, since the resolvers log their own. The method always returns true.
        /// </summary>
        private bool LoadAStructureDataType(SourceDataTypeElement TheFutureDataType)
        {
            XmlNode TheStructureDataTypeNode = TheFutureDataType.SourceLocation as XmlNode;
            // The ID is the IEC-compatible form of the name, while the display name keeps the
            // source text.
            string ItemID = Utilities.MakeItemNameIECCompatibleName(TheFutureDataType.ResolvingKey);
            StructureDataType TheStructureDataType = new StructureDataType(_AssociatedLink, null, TheFutureDataType.ResolvingKey, ItemID);
            TheStructureDataType.Signature = TheFutureDataType.Signature;
            TheFutureDataType.CorrespondingLoadedType = TheStructureDataType;
            TheStructureDataType.Origin = OriginType.System;
            foreach (XmlNode TheElementNode in TheStructureDataTypeNode.SelectNodes("Members/Member"))
            {
                string FieldName = TheElementNode.Attributes["Name"].Value;
                string FieldType = TheElementNode.Attributes["Type"].Value;
                DataTypeKind ElementBaseDataTypeKind;
                DataTypeBase ElementDataType;
                if (ResolveDataType(FieldType, out ElementBaseDataTypeKind, out ElementDataType, 0))
                {
                    Field TheNewField = new Field(TheStructureDataType.Fields, null, FieldName);
                    // Relies on the enum order: kinds up to FieldSet are basic kinds stored
                    // directly on the field, and anything above means a loaded type must be
                    // attached.
                    if (ElementBaseDataTypeKind <= DataTypeKind.FieldSet)
                    {
                        TheNewField.DataTypeKind = ElementBaseDataTypeKind;
                        if (ElementBaseDataTypeKind == DataTypeKind.GenericString)
                        {
                            if (TheElementNode.Attributes["StringSize"] != null)
                            {
                                // Int32.Parse throws FormatException on a non-numeric StringSize.
                                TheNewField.StringLength = Int32.Parse(TheElementNode.Attributes["StringSize"].Value);
                            }
                            else
                            {
                                TheNewField.StringLength = M800File.DefaultStringLength;
                            }
                        }
                        TheNewField.UserVisibleTypeName = FieldType;
                    }
                    else
                    {
                        TheNewField.AttachedType = ElementDataType;
                        // The field's kind is read after AttachedType is assigned. Arrays created
                        // on the fly carry Origin Predefined, so a member typed "DINT[0-9]" keeps
                        // that text as its visible type name.
                        if (TheNewField.DataTypeKind == DataTypeKind.ArrayDataType && ElementDataType.Origin == OriginType.Predefined)
                        {
                            TheNewField.UserVisibleTypeName = FieldType;
                        }
                    }
                    TheNewField.Access = AccessMode.ReadWrite | AccessMode.DecoratedDataTree;
                    // The address is relative, for example ".Level". UpdateSubSymbolAddress later
                    // appends it to the parent's address, so a tag "Tank1" gives "Tank1.Level".
                    TheNewField.Address.UnlocatedAddress.Name = "." + TheNewField.Name;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike arrays written inline as "TYPE[min-max]", these take their sizes from Dimension
        /// child nodes and never set a start index.
        /// </summary>
        private bool LoadASourcePreDefinedArrayDataType(SourceDataTypeElement TheFutureDataType)
        {
            XmlNode TheArrayDataTypeNode = TheFutureDataType.SourceLocation as XmlNode;
            ArrayDataType TheArrayDataType = new ArrayDataType(_AssociatedLink, preDefinedDataTypesGroup, TheFutureDataType.ResolvingKey, null);
            TheArrayDataType.Signature = TheFutureDataType.Signature;
            TheFutureDataType.CorrespondingLoadedType = TheArrayDataType;
            TheArrayDataType.Origin = OriginType.System;

            string FieldType = TheArrayDataTypeNode.Attributes["Type"].Value;
            DataTypeKind ElementBaseDataTypeKind;
            DataTypeBase ElementDataType;
            if (ResolveDataType(FieldType, out ElementBaseDataTypeKind, out ElementDataType, 0))
            {
                if (ElementBaseDataTypeKind <= DataTypeKind.FieldSet)
                {
                    TheArrayDataType.DataTypeKind = ElementBaseDataTypeKind;
                    if (ElementBaseDataTypeKind == DataTypeKind.GenericString)
                    {
                        // No per-node size is read for STRING elements, so every predefined string
                        // array uses the default length.
                        TheArrayDataType.StringLength = M800File.DefaultStringLength;
                    }
                    TheArrayDataType.ElementUserVisibleTypeName = FieldType;
                }
                else
                {
                    TheArrayDataType.AttachedType = ElementDataType;
                }
                if (TheArrayDataType.Origin == OriginType.Predefined)
                {
                    TheArrayDataType.UserVisibleTypeName = FieldType;
                }
            }
            foreach (XmlNode TheDimensionNode in TheArrayDataTypeNode.SelectNodes("Dimension"))
            {
                ArrayDimension TheAxisDefinition = new ArrayDimension(TheArrayDataType);
                int DimensionValue;
                XmlAttribute TheDimAttribute = TheDimensionNode.Attributes["Value"];
                // A missing or non-numeric Value still adds the dimension to the array, but leaves
                // its Size unset.
                if (TheDimAttribute != null && Int32.TryParse(TheDimAttribute.Value, out DimensionValue))
                {
                    TheAxisDefinition.Size = DimensionValue;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks the name up as written and then in its IEC-compatible form. A name found in
        /// neither is not an error here; it returns false so that ResolveDataType can try the array
        /// syntax next. A name that is found but whose build left no loaded type is reported as a
        /// referencing issue.
        /// </summary>
        private bool ItsAComplexType(string TheDataTypeName, out DataTypeKind WithBaseOfType, out DataTypeBase WithAttachedDataType)
        {
            bool AResult = false;
            WithBaseOfType = default(DataTypeKind);
            WithAttachedDataType = null;

            SourceDataTypeElement TheSourceDataType;
            if (_DataTypesToProcess.TryGetValue(TheDataTypeName, out TheSourceDataType) || _DataTypesToProcess.TryGetValue(Utilities.MakeItemNameIECCompatibleName(TheDataTypeName), out TheSourceDataType))
            {
                if (TheSourceDataType.Done == false)
                {
                    LoadASourceDataType(TheSourceDataType);
                }
                if (TheSourceDataType.CorrespondingLoadedType != null)
                {
                    WithBaseOfType = DataTypeBase.ConvertAsDataTypeKind(TheSourceDataType.CorrespondingLoadedType.Kind);
                    WithAttachedDataType = TheSourceDataType.CorrespondingLoadedType;
                    AResult = true;
                }
                else
                {
                    string ErrorMessage = "DataType (" + TheDataTypeName + ") NotFound in " + _ConnectionInfo.IdentifierName;
                    LogHelper.Error(ErrorMessage);
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ReferencingIssues, ErrorMessage);
                    RaiseError(ErrorCodes.InvalidOrEmptySymbolsFile, ErrorMessage);
                }
            }
            return AResult;
        }


        /// <summary>
        /// Resolution of symbol types: this function will on the fly create array data types corresponding to user defined ones.
        /// </summary>
        private bool ItsAnArrayType(string TheDataTypeName, out DataTypeKind WithBaseOfType, out DataTypeBase WithAttachedDataType, int TheStringLength)
        {
            bool AResult = false;
            WithBaseOfType = default(DataTypeKind);
            WithAttachedDataType = null;
            string ElementTypeName = string.Empty;
            int pos = TheDataTypeName.IndexOf('[');
            SourceDataTypeElement TheSourceArrayDataType = null;
            // Requires a non-empty element name before '[' and a ']' after it. "[0-9]" fails
            // because pos is 0, and "DINT]0[" fails because ']' comes first.
            if (pos > 0 && TheDataTypeName.IndexOf(']') > pos)
            {
                ElementTypeName = TheDataTypeName.Substring(0, pos);
                WithBaseOfType = UserTypeToSymbolTypeKind(ElementTypeName);
                // The element is a basic kind, so the array needs no attached type.
                if (WithBaseOfType != default(DataTypeKind))
                {
                    TheSourceArrayDataType = GenerateOnTheFlyArray(TheDataTypeName, WithBaseOfType, null, TheStringLength);
                }
                else
                {
                    SourceDataTypeElement TheSourceElementDataType;
                    if (_DataTypesToProcess.TryGetValue(ElementTypeName, out TheSourceElementDataType) || _DataTypesToProcess.TryGetValue(Utilities.MakeItemNameIECCompatibleName(ElementTypeName), out TheSourceElementDataType))
                    {
                        if (TheSourceElementDataType.Done == false)
                        {
                            // A type already in the link is reused rather than rebuilt from the
                            // source, and is marked Done so it is not built again.
                            DataTypeBase LoadedElementType = _AssociatedLink.GetDataTypeByID(TheSourceElementDataType.ResolvingKey);
                            if(LoadedElementType != null)
                            {
                                TheSourceElementDataType.CorrespondingLoadedType = LoadedElementType;
                                TheSourceElementDataType.Done = true;
                            }
                            else
                                LoadASourceDataType(TheSourceElementDataType);
                        }
                        TheSourceArrayDataType = GenerateOnTheFlyArray(TheDataTypeName, WithBaseOfType, TheSourceElementDataType.CorrespondingLoadedType, TheStringLength);
                    }
                    else
                    {
                        // An element name that is neither basic nor collected yields FieldSet and
                        // false, and no error is logged for it.
                        WithBaseOfType = DataTypeKind.FieldSet;
                    }
                }
                if (TheSourceArrayDataType != null && TheSourceArrayDataType.CorrespondingLoadedType != null)
                {
                    WithBaseOfType = DataTypeBase.ConvertAsDataTypeKind(TheSourceArrayDataType.CorrespondingLoadedType.Kind);
                    WithAttachedDataType = TheSourceArrayDataType.CorrespondingLoadedType;
                    AResult = true;
                }
            }
            else
            {
                // Reached only for names without valid bracket syntax, which also failed the basic
                // and complex lookups. Names listed in _EncodedDataNames are logged but not
                // recorded as link errors.
                string ErrorMessage = "DataType (" + TheDataTypeName + ") NotFound in " + _ConnectionInfo.IdentifierName;
                LogHelper.Error(ErrorMessage);
                if (_EncodedDataNames == null || !_EncodedDataNames.Contains(TheDataTypeName))
                {
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ReferencingIssues, ErrorMessage);
                    RaiseError(ErrorCodes.InvalidOrEmptySymbolsFile, ErrorMessage);
                }
            }
            return AResult;
        }


        /// <summary>
        /// Tries three forms in turn: a basic name ("REAL" gives Float32 with no attached type), a
        /// collected structure or array ("Motor"), then inline array syntax ("Motor[1-4]"). A true
        /// result with a null attached type means a basic kind.
        /// </summary>
        private bool ResolveDataType(string TheDataTypeName, out DataTypeKind WithBaseOfType, out DataTypeBase WithAttachedDataType, int TheStringLength)
        {
            bool AResult = true;
            WithAttachedDataType = null;

            WithBaseOfType = UserTypeToSymbolTypeKind(TheDataTypeName);
            if (WithBaseOfType == default(DataTypeKind) && !ItsAComplexType(TheDataTypeName, out WithBaseOfType, out WithAttachedDataType))
            {
                if (!ItsAnArrayType(TheDataTypeName, out WithBaseOfType, out WithAttachedDataType, TheStringLength))
                {
                    AResult = false;
                }
            }
            return AResult;
        }

        /// <summary>
        /// Builds a new array type from text such as "DINT[0-9,1-3]". The part between the first
        /// '[' and the first ']' is split on ',' and each dimension on '-'. Every dimension must be
        /// written as min-max; one without a hyphen, as in "DINT[10]", makes DimVals[1] out of
        /// range and throws IndexOutOfRangeException.
        /// </summary>
        private SourceDataTypeElement GenerateOnTheFlyArray(string TheDataTypeName, DataTypeKind TheBaseOfType, DataTypeBase TheAttachedDataType, int TheStringLength)
        {
            SourceDataTypeElement ArrayDataTypeElt = new SourceDataTypeElement();
            int pos1 = TheDataTypeName.IndexOf('[') + 1;
            int pos2 = TheDataTypeName.IndexOf(']');
            string[] ArrayDimensions = TheDataTypeName.Substring(pos1, pos2 - pos1).Split(new char[] { ',' });
            string ItemIdentifier = null;
            // Only string arrays get an explicit identifier, and it embeds the length and the
            // bounds. STRING[1-5] with length 20 gives "ArrayOf_STRING20_1_5", so string arrays of
            // different lengths get different IDs.
            if (TheStringLength > 0)
            {
                ItemIdentifier = "ArrayOf_STRING" + TheStringLength.ToString();
                foreach (string Dimension in ArrayDimensions)
                {
                    string[] DimVals = Dimension.Split(new char[] { '-' });
                    ItemIdentifier += "_" + DimVals[0] + "_" + DimVals[1];
                }
            }
            ArrayDataType TheArrayDataType = new ArrayDataType(_AssociatedLink, null, TheDataTypeName, ItemIdentifier);
            ArrayDataTypeElt.CorrespondingLoadedType = TheArrayDataType;
            ArrayDataTypeElt.DataTypeOrigin = OriginOfDataType.UserDefined;
            TheArrayDataType.Origin = OriginType.Predefined;
            if (TheAttachedDataType != null)
            {
                TheArrayDataType.AttachedType = TheAttachedDataType;
            }
            else
            {
                TheArrayDataType.DataTypeKind = TheBaseOfType;
                if (TheBaseOfType == DataTypeKind.GenericString)
                {
                    TheArrayDataType.StringLength = TheStringLength;
                }
                if (0 < pos1)
                {
                    // Cuts the bracket part off, so "DINT[0-9]" shows its elements as "DINT".
                    TheDataTypeName = TheDataTypeName.Substring(0, pos1 - 1);
                }
                TheArrayDataType.ElementUserVisibleTypeName = TheDataTypeName;
            }

            // The array is already built, so it is marked Done and new, and lazy loading never
            // revisits it.
            ArrayDataTypeElt.Done = true;
            ArrayDataTypeElt.IsNew = true;
            ArrayDataTypeElt.ResolvingKey = TheArrayDataType.ID;

            // Keyed by the array's ID; Dictionary.Add throws if an entry with that ID already
            // exists.
            _DataTypesToProcess.Add(ArrayDataTypeElt.ResolvingKey, ArrayDataTypeElt);

            foreach (string Dimension in ArrayDimensions)
            {
                string[] DimVals = Dimension.Split(new char[] { '-' });
                ArrayDimension TheArrayDimension = new ArrayDimension(TheArrayDataType);
                Int32 DimMin, DimMax;
                // Because '-' is the separator, a negative bound cannot be written: "-1-3" gives
                // an empty first part, TryParse fails, and the dimension is left without bounds.
                if (Int32.TryParse(DimVals[0], out DimMin) && Int32.TryParse(DimVals[1], out DimMax))
                {
                    TheArrayDimension.StartIndex = DimMin;
                    // For "3-7" this gives StartIndex 3 and Size 5.
                    TheArrayDimension.Size = DimMax - DimMin + 1;   // We assume an inclusive range
                }
            }
            return ArrayDataTypeElt;
        }
        #endregion

        #region Symbols Management
        /// <summary>
        /// There is nothing to pre-collect, since LoadSourceSymbols reads the symbol nodes
        /// directly.
        /// </summary>
        protected override bool CollectSourceSymbolsToBeLoaded(Object SourceContent)
        {
            return true;
        }

        /// <summary>
        /// Loads the symbols listed in the source document.
        /// </summary>
        /// <param name="SourceContent">An XMLDocument in that case</param>
        /// <returns>true if success</returns>
        protected override bool LoadSourceSymbols(dynamic SourceContent)
        {
            // Every symbol is created at the root, with no group. A non-numeric StringSize makes
            // Int32.Parse throw; when the attribute is missing, the length stays 0.
            XmlDocument TheXmlMap = SourceContent;
            foreach (XmlNode TheSymbolNode in TheXmlMap.DocumentElement.SelectNodes("Symbols/Members/Member"))
            {
                int StringSize = 0;
                string TheName = TheSymbolNode.Attributes["Name"].Value;
                string SymbolTypeName = TheSymbolNode.Attributes["Type"].Value;
                if(TheSymbolNode.Attributes["StringSize"] != null)
                    StringSize = Int32.Parse(TheSymbolNode.Attributes["StringSize"].Value);
                LoadASymbol(TheName, SymbolTypeName, null, StringSize);
            }
            return true;
        }

        /// <summary>
        /// Tagname [dot index [.. dot index]] : any symbol type
        /// </summary>
        private void LoadASymbol(string TheName, string TheType, SymbolsGroup TheSymbolsGroup, int TheStringLength)
        {
            string ItemName = Utilities.MakeItemNameIECCompatibleName(TheName);
            Symbol TheSymbol;
            Dictionary<string, string> Comments = null;
            AccessMode TheAccess = AccessMode.ReadWrite | AccessMode.DecoratedDataTree;
            DataTypeBase AttachedDataType;
            DataTypeKind ElementBaseDataTypeKind;
            if (ResolveDataType(TheType, out ElementBaseDataTypeKind, out AttachedDataType, TheStringLength))
            {
                if (AttachedDataType != null)
                {
                    TheSymbol = new Symbol(_AssociatedLink, TheSymbolsGroup, AttachedDataType, ItemName);
                }
                else
                {
                    TheSymbol = new Symbol(_AssociatedLink, TheSymbolsGroup, ElementBaseDataTypeKind, ItemName);
                    if (ElementBaseDataTypeKind == DataTypeKind.GenericString)
                    {
                        TheSymbol.StringLength = TheStringLength;
                    }
                    TheSymbol.UserVisibleTypeName = TheType;
                }
                if(Comments != null)
                {
                    foreach(var comment in Comments)
                    {
                        TheSymbol.Comment.AddString(comment.Value, comment.Key);
                    }
                }
                TheSymbol.Access = TheAccess;

                // PrefixByProgram is false, so the address is exactly the source name, for example
                // "Speed".
                UpdateSymbolAddress(TheSymbol, TheName, false);

            }
            else
            {
                TheSymbol = new Symbol(_AssociatedLink, TheSymbolsGroup, DataTypeKind.FieldSet, ItemName);
            }
        }

        /// <summary>
        /// With the prefix and an owning group, group "Main" and name "Speed" give
        /// "Program:Main.Speed". Sub-symbol addresses are derived from this one, so it must be set
        /// before the recursion.
        /// </summary>
        private void UpdateSymbolAddress(Symbol TheSymbol, string M800SymbolName, bool PrefixByProgram)
        {
            string ANewSymbolicAddress = string.Empty;
            if (PrefixByProgram && TheSymbol.GroupOwner != null)
            {
                ANewSymbolicAddress = "Program:" + TheSymbol.GroupOwner.FullName + ".";
            }
            ANewSymbolicAddress += M800SymbolName;

            TheSymbol.Address.UnlocatedAddress.Name = ANewSymbolicAddress;

            if (TheSymbol.ManageSubElements)
            {
                UpdateSubSymbolAddress(TheSymbol);
            }
        }

        /// <summary>
        /// Only sub-symbols of a parent with an attached type are addressed, and nesting is
        /// followed by recursion. For a non-array parent, each element is cast to FieldSubSymbol
        /// and gets the parent's address followed by its field's relative address. Any other
        /// element type would throw InvalidCastException.
        /// </summary>
        private void UpdateSubSymbolAddress(SymbolBase TheSymbolBase)
        {
            foreach (SymbolBase AnElement in TheSymbolBase.SubSymbols)
            {
                if (TheSymbolBase.AttachedType != null)
                {
                    // For an array parent, the element address is the whole parent address.
                    if (TheSymbolBase.AttachedType.Kind == ComplexDataTypeKind.ArrayDataType)
                    {
                        AnElement.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name;
                    }
                    else
                    {
                        AnElement.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name + ((FieldSubSymbol)AnElement).AttachedToField.Address.UnlocatedAddress.Name;
                    }
                    if (AnElement.ManageSubElements)
                    {
                        UpdateSubSymbolAddress(AnElement);
                    }
                }
            }
        }
        #endregion

        #region Controller Properties
        /// <summary>
        /// The symbols tree root group name
        /// </summary>
        private string moduleSymbolsRootGroupName;
        public string _ModuleSymbolsRootGroupName
        {
            get { return moduleSymbolsRootGroupName; }
            // Also sets the shared root name on M800Module and registers a module entry under the
            // same name. Assigning the same value twice, or null, makes Dictionary.Add throw.
            set
            {
                moduleSymbolsRootGroupName = value;
                M800Module.RooteModuleName = value;
                _ModuleList.Add(value, new M800Module { ModuleName = value, ModuleParentName = value });
            }
        }
        #endregion

        #region Fenlevio Publishing

        private int _RsLogixVersion;

        public const string EditorRootModulesName = "Modules";
        Dictionary<string, SymbolsGroup> _ModuleSymbolsGroupList;
        Dictionary<string, M800Module> _ModuleList = new Dictionary<string, M800Module>();
        Dictionary<string, FutureSymbol> _ModuleSymbolsList;
        List<string> _EncodedDataNames;
        DataTypesGroup preDefinedDataTypesGroup;
        DataTypesGroup moduleDefinedDataTypeGroup;

        Dictionary<string, string> _IncludesDefinitionFiles;
        /// <summary>
        /// Used both as the header version and as the CONTROLLER Major value, so the two always
        /// agree.
        /// </summary>
        private const string _PublishRSLogicVersionLevel = "32";
        /// <summary>
        /// Exists only while PublishController runs; it holds the names of the types actually
        /// written, so that tags whose type was skipped are skipped too.
        /// </summary>
        List<string> _PublishedUserDefinedDataTypeList;

        /// <summary>
        /// Disposing the StreamWriter flushes the output and also closes DestinationContent.
        /// </summary>
        protected override bool OnPublish(Stream DestinationContent)
        {
            using (StreamWriter TheContentStream = new StreamWriter(DestinationContent))
            {
                PublishHeader(TheContentStream);
                this.PublishController(TheContentStream);
            }
            return true;
        }

        /// <summary>
        /// The header lines are written inside a (* ... *) comment block. Owner, Exported and
        /// IE_VER come from the link's manufacturer, last update date and applicative ID.
        /// </summary>
        private void PublishHeader(StreamWriter TheOutputStream)
        {
            TheOutputStream.WriteLine(@"(*********************************************");
            TheOutputStream.WriteLine("Import-Export ");
            TheOutputStream.WriteLine(@"Version   := RSLogix 5000 v" + _PublishRSLogicVersionLevel + ".00");
            TheOutputStream.WriteLine(@"Owner     := " + this._AssociatedLink.Manufacturer + "");

            TheOutputStream.WriteLine(@"Exported  := " + this._AssociatedLink.LastUpdateDate.ToString());
            TheOutputStream.WriteLine(@"**********************************************)");
            TheOutputStream.WriteLine("IE_VER := " + this._AssociatedLink.ApplicativeID + ";");
            TheOutputStream.WriteLine();
        }

        /// <summary>
        /// Data types are written before tags because PublishTags checks the list that
        /// PublishDataTypes fills. When the link has no name, "Published" is used as the controller
        /// name.
        /// </summary>
        private void PublishController(StreamWriter TheOutputStream)
        {
            if (!String.IsNullOrEmpty(_AssociatedLink.Name))
            {
                TheOutputStream.Write(@"CONTROLLER " + this._AssociatedLink.Name);
            }
            else
            {
                TheOutputStream.Write(@"CONTROLLER Published");
            }
            TheOutputStream.Write(" ( Major := " + _PublishRSLogicVersionLevel);
            TheOutputStream.WriteLine(" )");
            TheOutputStream.WriteLine();
            _PublishedUserDefinedDataTypeList = new List<string>();
            PublishDataTypes(TheOutputStream, this._ListOfDataTypes);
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
        /// Always writes the same local module at slot 0; no link data is used.
        /// </summary>
        private void PublishControllerModule(StreamWriter TheOutputStream)
        {
            TheOutputStream.WriteLine("MODULE Local (Parent := Local,");
            TheOutputStream.WriteLine("              Slot := 0)");
            TheOutputStream.WriteLine("END_MODULE");
            TheOutputStream.WriteLine();
        }

        /// <summary>
        /// Groups are walked recursively, and only types whose Origin is the default value are
        /// written. Of those, only named string types and structures produce output; arrays and
        /// other kinds produce nothing.
        /// </summary>
        private void PublishDataTypes(StreamWriter TheOutputStream, DataTypeList FromList)
        {
            foreach (DataTypeListItem TmpDataTypeItem in FromList)
            {
                DataTypesGroup AsGroup = TmpDataTypeItem as DataTypesGroup;
                if (AsGroup != null)
                {
                    PublishDataTypes(TheOutputStream, AsGroup.DataTypes);
                    continue;
                }
                DataTypeBase ADataType = TmpDataTypeItem as DataTypeBase;
                if (ADataType.Origin == default(OriginType))
                {
                    switch (ADataType.Kind)
                    {
                        case ComplexDataTypeKind.NamedGenericString:
                            PublishCustomStringType(TheOutputStream, ADataType as NamedBasicDataType);
                            break;

                        case ComplexDataTypeKind.StructureDataType:
                            PublishStructureType(TheOutputStream, ADataType as StructureDataType);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Written only when the named type overrides GenericString; a length of 82 gives "SINT
        /// DATA[82];".
        /// </summary>
        private void PublishCustomStringType(StreamWriter TheOutputStream, NamedBasicDataType TheStringType)
        {
            if (TheStringType.OverridenType == DataTypeKind.GenericString)
            {
                TheOutputStream.WriteLine(@"     DATATYPE " + TheStringType.Name + " (FamilyType := StringFamily)");
                TheOutputStream.WriteLine(@"          DINT LEN;");
                TheOutputStream.WriteLine(@"          SINT DATA[" + TheStringType.StringLength + "];");
                TheOutputStream.WriteLine(@"     END_DATATYPE");
                TheOutputStream.WriteLine();
                this._PublishedUserDefinedDataTypeList.Add(TheStringType.Name);
            }
        }

        /// <summary>
        /// The block is built in a string first, so it can be dropped whole. It is written only
        /// when every field got a type name and there is at least one field. A field typed with a
        /// dimensioned array, or with a basic kind that has no name, leaves NbOfComponent below the
        /// field count, and the structure, and so any tag of it, is not published.
        /// </summary>
        private void PublishStructureType(StreamWriter TheOutputStream, StructureDataType TheStructureType)
        {
            int NbOfComponent = 0;
            string AnExportedStructureType = "\tDATATYPE " + TheStructureType.Name + " (FamilyType := NoFamily)\n\r";
            foreach (Field FieldDefinition in TheStructureType.Fields)
            {
                string ComponentName = FieldDefinition.Name;
                string ItemTypeName = this.SymbolTypeKindToUserType(FieldDefinition.DataTypeKind);
                if (string.IsNullOrWhiteSpace(ItemTypeName) && FieldDefinition.AttachedType != null)
                {
                    // An attached array type with at least one dimension gives no name here, which
                    // keeps the structure from being written.
                    if (FieldDefinition.AttachedType.Kind != ComplexDataTypeKind.ArrayDataType || ((ArrayDataType)FieldDefinition.AttachedType).NumberOfDimensions <= 0)
                    {
                        ItemTypeName = FieldDefinition.AttachedType.Name;
                    }
                }
                if (!string.IsNullOrWhiteSpace(ItemTypeName))
                {
                    ++NbOfComponent;
                    AnExportedStructureType += "\t" + ItemTypeName + " " + ComponentName + ";\n\r";
                }
            }
            AnExportedStructureType += "\tEND_DATATYPE\n\r";
            if (NbOfComponent > 0 && NbOfComponent == TheStructureType.Fields.Count)
            {
                TheOutputStream.WriteLine(AnExportedStructureType);
                TheOutputStream.WriteLine();
                this._PublishedUserDefinedDataTypeList.Add(TheStructureType.Name);
            }
        }

        /// <summary>
        /// Only list items that are Symbol are considered; other items are skipped without looking
        /// inside them. FieldSet symbols and symbols whose Origin is not the default are skipped. A
        /// symbol of a user type is written only if that type's name was recorded while the types
        /// were published.
        /// </summary>
        private void PublishTags(StreamWriter TheOutputStream)
        {
            TheOutputStream.WriteLine("TAG");
            foreach (SymbolsListItem TmpListItem in this._ListOfSymbols)
            {
                Symbol ASymbol = TmpListItem as Symbol;
                if (ASymbol != null && ASymbol.DataTypeKind != DataTypeKind.FieldSet && ASymbol.Origin == default(OriginType))
                {
                    string TypeName;
                    if (ASymbol.DataTypeKind < DataTypeKind.FieldSet)
                    {
                        TypeName = SymbolTypeKindToUserType(ASymbol.DataTypeKind);
                    }
                    else
                    {
                        TypeName = ASymbol.AttachedType.Name;
                        if (!this._PublishedUserDefinedDataTypeList.Contains(TypeName))
                            continue;
                    }
                    TheOutputStream.Write("\t" + ASymbol.Name + " : " + TypeName);

                    // External access is written only when it differs from the enum's default
                    // value.
                    bool HasAccessAttribute = ASymbol.Access != default(AccessMode);

                    if (TmpListItem.Comment.Count > 0 || HasAccessAttribute)
                    {
                        TheOutputStream.Write(" (");
                        if (TmpListItem.Comment.Count > 0)
                        {
                            int commentCount = 1;
                            foreach (string TheLanguage in TmpListItem.Comment.Languages)
                            {
                                TheOutputStream.Write("Description:" + TheLanguage + " := " + TmpListItem.Comment.ToString(TheLanguage,false));
                                if (commentCount < TmpListItem.Comment.Count || HasAccessAttribute)
                                {
                                    TheOutputStream.WriteLine(@",");
                                    // The indent lines the next attribute up under the text after
                                    // " (". For "Speed" and "DINT", the tab is followed by 5 + 4 +
                                    // 5 = 14 spaces, the width of "Speed : DINT (".
                                    TheOutputStream.Write("\t" + new String(' ', ASymbol.Name.Length + TypeName.Length + 5));
                                }
                                ++commentCount;
                            }
                        }
                        if (HasAccessAttribute)
                        {
                            TheOutputStream.Write("ExternalAccess := " + AccessModeToUserAccess(ASymbol.Access));
                        }
                        TheOutputStream.Write(")");
                    }
                    if (ASymbol.DataTypeKind == DataTypeKind.GenericString)
                    {
                        TypeName = TypeName + "[" + ASymbol.StringLength + "]";
                        // A string tag is given an initial value with its length and that many 's'
                        // characters, for example " := [3,'sss']".
                        TheOutputStream.Write(" := [" + ASymbol.StringLength + ",'" + new String('s', ASymbol.StringLength) + "']");
                    }

                    TheOutputStream.WriteLine(";");

                }
            }
            TheOutputStream.WriteLine("END_TAG");
        }
        #endregion

        #region Update Specific Management
        /// <summary>
        /// Does the same as the first fill, so an update adds no link information either.
        /// </summary>
        protected override bool UpdateLinkInformation(dynamic TheSourceDocument)
        {
            return OnFillLinkInformationInfoFromSource(TheSourceDocument);
        }
        /// <summary>
        /// Returns false: this module collects no future symbols.
        /// </summary>
        protected override bool CollectFutureSymbols(object TheSourceDocument)
        {
            return false;
        }


        // At level DataType the table has been established not still loaded
        protected override bool UpdateDataTypes(Object SourceContent)
        {
            foreach (ExistingDataType TheExistingDataType in _ExistingDataTypes.Values)
            {
                SourceDataTypeElement TheSourceDataType;
                if (_DataTypesToProcess.TryGetValue(TheExistingDataType.TheDataType.ID, out TheSourceDataType))
                {
                    bool TestSigness;
                    if (TheExistingDataType.TheDataType.Signature != null)
                    {
                        TestSigness = TheExistingDataType.TheDataType.Signature.ToString() != TheSourceDataType.Signature;
                    }
                    else
                    {
                        TestSigness = TheSourceDataType.DataTypeOrigin == OriginOfDataType.UserDefined || TheSourceDataType.DataTypeOrigin == OriginOfDataType.AddOnInstructionDefined;
                    }
                    if (TestSigness)
                    {
                        TheSourceDataType.Done = false;
                        this.UpdateADataType(TheSourceDataType, TheExistingDataType);
                        TheExistingDataType.HasBeenUpdated = true;
                    }
                }

            }
            UpdateNewDataTypes();

            return true;
        }

        /// <summary>
        /// Builds only entries that are not Done, have UserDefined or AddOnInstructionDefined
        /// origin and are not already in the link. Predefined arrays and structures collected from
        /// the source are left to lazy loading.
        /// </summary>
        private void UpdateNewDataTypes()
        {
            bool ARes = true;

            foreach (SourceDataTypeElement TheFutureDataType in this._DataTypesToProcess.Values)
            {
                bool IsNewDataType = TheFutureDataType.DataTypeOrigin == OriginOfDataType.UserDefined || TheFutureDataType.DataTypeOrigin == OriginOfDataType.AddOnInstructionDefined;
                ExistingDataType TheExistingDataType;
                if (!TheFutureDataType.Done && IsNewDataType && !_ExistingDataTypes.TryGetValue(TheFutureDataType.ResolvingKey, out TheExistingDataType))
                {
                    ARes &= this.LoadASourceDataType(TheFutureDataType);
                }
            }
        }

        /// <summary>
        /// Leaves the existing type as it is and always reports success.
        /// </summary>
        private bool UpdateADataType(SourceDataTypeElement TheFutureDataType, ExistingDataType TheExistingDataType)
        {
            bool AResult = true;

            return AResult;
        }


        // Predefined content can (but Must not) be updated specific content
        protected override bool UpdateSymbols(Object SourceContent)
        {
            return true;
        }
        #endregion
    }
}
