using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.EVBERENPacDrive
{
    /// <summary>
    /// Implement SymbolSharing engine API to read PacDrive file.
    /// </summary>
    public class Module : ModuleCommonBase
    {
        /// <summary>
        /// Constructor. Initialize the disable features includeds.
        /// </summary>
        public Module()
        {
            // StructureDataType and ArrayStructureDataType must be added before its elements.
            // So we have to parse again to resolve addressing problem.
            _NeedAllIntermediateVersions = true;

            // EVBEREN PacDrive could have symbol duplicated at differents levels. However, the name is unique at a given level (mean inside the same group). The Group are differents
            // so the symbol full name will be also unique. Group Unique is then not required.
            _EnsureUniqueSymbolNames = false;

            // DataTypes of EVBEREN PacDrive doesn't have unique name. They are really different datatype definition with same name. So we have to keep all.
            _EnsureUniqueDataTypeNames = true;
        }

        /// <summary>
        /// Implement the OpenDocument method. This file is an XML file.
        /// The method doesn't check if this is an EVBEREN file. Thus need to be confort by the
        /// CheckIsValidSourceFilePath method.
        /// </summary>
        protected override SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument)
        {
            // Anything other than a readable XML document with root CoDeSysSymbolTable is reported
            // as not subscribed.
            SubscribeResult TheReturnCodeToBeSet = SubscribeResult.Is_Not_Subscribed;

            // Load the XML Document.
            TheSourceDocument = new XmlDocument();
            // Any load or parse exception is swallowed and leaves the not-subscribed result.
            try
            {
                ((XmlDocument) TheSourceDocument).Load(FromStream);

                // Verify if this is a SCU_Symbols
                if (((XmlDocument) TheSourceDocument).DocumentElement.Name == "CoDeSysSymbolTable")
                {
                    // Yes, this is a valid SCU_Symbol.
                    TheReturnCodeToBeSet = SubscribeResult.Supports_Import;
                }
            }
            catch
            {
            }

            return TheReturnCodeToBeSet;
        }

        protected override void OnDispose()
        {
            // Nothing to do.
        }

        protected override void OnClose()
        {
            // Nothing to do.
        }

        protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
            // Nothing to do.
        }

        private AccessMode ResolveAccess(string AccessValue)
        {
            // Access codes other than 114 and 98, including 110, map to read/write.
            switch (AccessValue)
            {
                // 114 is the access code for "read" access.
                case "114":
                    return AccessMode.ReadOnly;

                // 98 is the access code for "write" access.
                case "98":
                    return AccessMode.WriteOnly;

                // Default or 110 is the access code for "read/write" access.
                default:
                    return AccessMode.ReadWrite;
            }
        }

        private enum FieldType
        {
            StructureField,
            FB_In,
            FB_Out,

            /// <summary>
            /// Must address like structure fields, but can't be assimilated to the parent function block.
            /// </summary>
            FB_Var,
            Pointer,
            Unknown
        }

        private FieldType FlagsToFieldType(string FlagValue)
        {
            // Only exact strings match, so masked variants such as 65793 return Unknown.
            switch (FlagValue)
            {
                // Common structure field definition.
                case "259":
                    return FieldType.StructureField;

                // Function block variable (inside function block).
                case "256":
                    return FieldType.FB_Var;

                // Function block in variable, so "Executor" can set the value.
                case "257":
                    return FieldType.FB_In;

                // Function block out variable, so "Executor" read the value.
                case "258":
                    return FieldType.FB_Out;

                // This really could be a pointer not simple pointer are not supported.
                case "268435715":
                    return FieldType.Pointer;
                default:
                    return FieldType.Unknown;
            }
        }

        /// <summary>
        /// Extract the information into the XML document loaded into the source.
        /// This method will be called once we have loaded the document.
        /// </summary>
        /// <param name="SourceContent"> This parameter must be cast in XmlDocument.</param>
        protected override bool OnFillLinkInformationInfoFromSource(object SourceContent)
        {
            // Retrieve the main element part.
            XmlNode MainsElement = ((XmlDocument) SourceContent).DocumentElement.SelectSingleNode("SymbolHeader");

            ((ISymbolsLinkInformation) _AssociatedLink).Name = (_ConnectionInfo as EVBERENPacDriveFileConnection).ConnectionLinkName;
            // ApplicativeID comes from SymbolHeader/ProjectId, which must be present.
            _AssociatedLink.Manufacturer = "EVBEREN";
            ((ISymbolsLinkInformation) _AssociatedLink).ApplicativeID = MainsElement.SelectSingleNode("ProjectId").InnerText;
            return true;
        }

        /// <summary>
        /// EVBEREN PacDrive file is easy to parse. This method will list all elements to load.
        /// <para>Basically, we get into SymbolTypeList, and list element.</para>
        /// <para>TypeString define a string type, so we can store it directly.</para>
        /// <para>TypeSimple are simple types, stored directly.</para>
        /// <para>TypeUserDef, TypeArray, TypePointer are composite, we have to differ ).</para>
        /// </summary>
        /// <param name="SourceContent"> This parameter must be cast in XmlDocument.</param>
        protected override bool CollectSourceDataTypes(object SourceContent)
        {
            // Get into the "SymbolTypeList" into the source file.
            XmlNode TypeList = ((XmlDocument) SourceContent).DocumentElement.SelectSingleNode("SymbolTypeList");

            // This node contain the "TypeSimple"
            // TypeSimple must keep their own ID. They are already known by the common part, as they are defined in SIPfile.xsd (and Utilities.cs)
            // We store the type ID into the list.
            // When another type depend on that TypeID, it will be read in place.
            // If the TypeID depend on another type defined in the file, wee add that type after other type defined.
            // UserDef contains two part :
            // Name of the type
            // Variable located inside that type. It is our Datatypelist with Fields. When a simpleType is found, the kind is added. IF a UserDef is found, we have
            // to search the corresponding type. If not found. We have to create a new one.
            // Typestring is easy too. We store the size as string length.
            // Array have two sub node BaseType and Dimension. BaseType can be a TypeSimple, TypeString, TypeUserDef or TypePointer. Our action depend on that child.
            foreach (XmlNode ASourceData_TypeDefinition in TypeList.SelectNodes("TypeSimple"))
                if (!string.IsNullOrEmpty(ASourceData_TypeDefinition.InnerText))
                {
                    // Empty TypeSimple entries are skipped, so fields referring to their ID
                    // resolve as Undefined.
                    SourceDataTypeElement NewEntry = new SourceDataTypeElement();
                    NewEntry.ID = ASourceData_TypeDefinition.Attributes["TypeId"].Value;
                    NewEntry.Name = ASourceData_TypeDefinition.InnerText;
                    NewEntry.IsSimple = true;
                    NewEntry.SourceLocation = ASourceData_TypeDefinition;
                    // Dictionary.Add throws on a repeated TypeId, so IDs must be unique across all
                    // type kinds.
                    _DataTypesToProcess.Add(NewEntry.ID, NewEntry);
                }

            foreach (XmlNode ASourceData_TypeDefinition in TypeList.SelectNodes("TypeString"))
            {
                // The SIPFile specifies strings as STRING(X)
                // See the Utilities class to convert Intum type into SIPFile DataType.
                SourceDataTypeElement NewEntry = new SourceDataTypeElement();
                NewEntry.IsSimple = true;
                // Every string shares the name STRING. Its length is read later from Size.
                NewEntry.Name = "STRING";
                NewEntry.ID = ASourceData_TypeDefinition.Attributes["TypeId"].Value;
                NewEntry.SourceLocation = ASourceData_TypeDefinition;
                _DataTypesToProcess.Add(NewEntry.ID, NewEntry);
            }

            foreach (XmlNode ASourceData_TypeDefinition in TypeList.SelectNodes("TypeUserdef"))
            {
                SourceDataTypeElement NewEntry = new SourceDataTypeElement();
                NewEntry.ID = ASourceData_TypeDefinition.Attributes["TypeId"].Value;
                NewEntry.Name = ASourceData_TypeDefinition.SelectSingleNode("Name").InnerText;
                NewEntry.SourceLocation = ASourceData_TypeDefinition;
                _DataTypesToProcess.Add(NewEntry.ID, NewEntry);
            }

            foreach (XmlNode ASourceData_TypeDefinition in TypeList.SelectNodes("TypeArray"))
            {
                SourceDataTypeElement NewEntry = new SourceDataTypeElement();
                NewEntry.ID = ASourceData_TypeDefinition.Attributes["TypeId"].Value;

                // The name will be handled by LoadArrayType method.
                NewEntry.SourceLocation = ASourceData_TypeDefinition;
                _DataTypesToProcess.Add(NewEntry.ID, NewEntry);
            }

            foreach (XmlNode ASourceData_TypeDefinition in TypeList.SelectNodes("TypePointer"))
            {
                SourceDataTypeElement NewEntry = new SourceDataTypeElement();
                NewEntry.ID = ASourceData_TypeDefinition.Attributes["TypeId"].Value;

                // The name will be handled by LoadPointerType method.
                NewEntry.SourceLocation = ASourceData_TypeDefinition;
                // IsPointer set here is what later gives fields and symbols Pointer_Simple
                // addressing.
                NewEntry.IsPointer = true;
                _DataTypesToProcess.Add(NewEntry.ID, NewEntry);
            }

            // Enum are not used into RTEBuilderkit. However they are used into PLC definition connected to EVBEREN PacDrive controller.
            // So we need to read them and register. They are handled in a simle way, like a basic datatype (aka Named). All the ENUM values are present into the ENUM name
            // separated by / as in  TypeEnum = [Y", "P1", "B1/D1/T1/F1/Q1"]
            foreach (XmlNode ASourceData_TypeDefinition in TypeList.SelectNodes("TypeEnum"))
            {
                SourceDataTypeElement NewEntry = new SourceDataTypeElement();
                NewEntry.ID = ASourceData_TypeDefinition.Attributes["TypeId"].Value;

                // The name will be handled by LoadEnumType method.
                NewEntry.SourceLocation = ASourceData_TypeDefinition;
                _DataTypesToProcess.Add(NewEntry.ID, NewEntry);
            }

            return true;
        }

        /// <summary>
        /// Actually load the SIPFile dataType into memory.
        /// </summary>
        protected override bool LoadSourceDataTypes(object SourceContent)
        {
            bool ReturnCodeToBeSet = true;

            // Parse each of the found node and add the corresponding DataType to the memory list.
            foreach (SourceDataTypeElement AFutureDataType in _DataTypesToProcess.Values)
                if (!AFutureDataType.Processed)
                {
                    // Simple and string entries are resolved in place. All others build engine
                    // types.
                    if (AFutureDataType.IsSimple)
                        ReturnCodeToBeSet &= ResolveSympleType(AFutureDataType);
                    else ReturnCodeToBeSet &= LoadUserDefinedType(AFutureDataType);
                }

            return ReturnCodeToBeSet;
        }

        /// <summary>
        /// Resolve simple and string types.
        /// </summary>
        private bool ResolveSympleType(SourceDataTypeElement TheEntry)
        {
            try
            {
                switch (TheEntry.SourceLocation.Name)
                {
                    case "TypeSimple":
                        // Resolve as Simple Type.
                        TheEntry.Kind =
                            Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(TheEntry.SourceLocation.InnerText, true);
                        break;

                    case "TypeString":
                        TheEntry.Kind = DataTypeKind.StringType;
                        // Size counts one extra character, so Size 81 stores a StringLength of 80.
                        // Convert.ToInt16 limits Size to 32767.
                        TheEntry.StringLength =
                            Convert.ToInt16(TheEntry.SourceLocation.Attributes["Size"].Value) - 1;
                        break;

                    default:
                        // No need to log, the caller should already log the reason.
                        return false;
                }
            }
            catch
            {
                // No need to log, the caller should already log the reason.
                TheEntry.Kind = DataTypeKind.Unknown;
            }

            // Processed keeps the load loop and later lookups from resolving this entry again.
            TheEntry.Processed = true;
            return true;
        }

        /// <summary>
        /// Load User defined type, that is composite.
        /// </summary>
        private bool LoadUserDefinedType(SourceDataTypeElement TheEntry)
        {
            try
            {
                switch (TheEntry.SourceLocation.Name)
                {
                    // Load a user defined type.
                    case "TypeUserdef":
                        LoadUserDefType(TheEntry);
                        break;

                    case "TypeArray":
                        LoadArrayType(TheEntry);
                        break;

                    case "TypePointer":
                        LoadPointerType(TheEntry);
                        break;

                    case "TypeEnum":
                        LoadEnumType(TheEntry);
                        break;
                }

                // Set after the loader returns. The loaders also set it at their start so that
                // recursion through ResolveDataTypeFromID stops.
                TheEntry.Processed = true;
            }
            catch (Exception e)
            {
                // Exceptions that are neither internal nor engine exceptions are wrapped and
                // rethrown. Only the known kinds are logged, reported on the link and turned into
                // false.
                if (!IsInternalException(e) && !IsEngineException(e)) throw new UserCodeException(e);

                string DetectedError = "EVBEREN PacDrive DataType '" + TheEntry.Name + "' Read error (" + TheEntry.ID + ").";
                LogHelper.Error(DetectedError, e);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.Unknown, DetectedError);

                RaiseError(ErrorCodes.DataReadError, DetectedError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method actually distinguish a structure from a function block.
        /// </summary>
        private void LoadUserDefType(SourceDataTypeElement TheEntry)
        {
            // Determine if a function block conatain function block variables or not.
            // If file is an older one, _FB_var could be empty. That's why we have to parse and determine.
            bool ProcessAsStruct = true;
            foreach (XmlNode AFieldData in TheEntry.SourceLocation.SelectNodes("Var"))
            {
                // If empty do-not test no Flags either.
                var FieldFlags = AFieldData.Attributes["Flags"];
                // The compare is on the exact string, without the nine-bit mask used when the
                // fields are loaded. A flag such as 65793 therefore does not by itself make the
                // type a function block here.
                if (FieldFlags != null)
                    if (FieldFlags.Value == "256" || FieldFlags.Value == "257"
                                                  || FieldFlags.Value == "258")
                    {
                        ProcessAsStruct = false;
                        break;
                    }
            }

            // A type is a structure unless at least one Var carries Flags 256, 257 or 258. A Var
            // without a Flags attribute never decides the outcome.
            if (ProcessAsStruct)
                LoadStructureType(TheEntry);
            else LoadFunctionBlock(TheEntry);

            return;
        }

        private void LoadFunctionBlock(SourceDataTypeElement TheEntry)
        {
            // CoDeSys function block, is basically put into a structure, with input/output fields.
            // If RBK has input/output/var_in__out, CoDeSys only support "var in" and "var out".
            // So we do not enter var in/out case.
            FunctionBlockDataType NewDataElement =
                new FunctionBlockDataType(_AssociatedLink, null, null, TheEntry.Name);

            // Store the essential information to make next searches faster.
            TheEntry.Processed = true;
            TheEntry.CorrespondingLoadedType = NewDataElement;
            TheEntry.Kind = DataTypeKind.FunctionBlock;

            // Parse all the fields.
            int FieldOrder = 0;
            foreach (XmlNode AFieldData in TheEntry.SourceLocation.SelectNodes("Var"))
            {
                bool AnInputField = true;

                // Get the field settings.

                //      If "Flags" is 259 this is a structure field
                //      If "Flags" is 256 this is a function block containers (one level below)
                //      If "Flags" is 257 this is a input data for function block.
                //      If "Flags" is 258 this is an output data for function block.
                int AFieldFlag;
                // Only the lower nine bits of Flags decide the field's role, so 65793 (65536 +
                // 257) counts as input 257. Any value that parses but is neither 257 nor 258 after
                // masking is skipped. A Flags value that does not parse as an integer leaves the
                // field as an input.
                if (int.TryParse(AFieldData.Attributes["Flags"].Value, out AFieldFlag))
                {
                    // For a function block, only 257 (field) and 258 (output) are used.
                    // We do not care using flags 128, 65536, 131072, 262144. Only 257, 258 are used!
                    AFieldFlag &= 511;
                    if (AFieldFlag != 257)
                    {
                        if (AFieldFlag != 258)
                            continue;
                        AnInputField = false;
                    }
                }

                Field NewDataField;
                if (AnInputField)
                {
                    NewDataField = new Field(NewDataElement.InputFields,
                        NewDataElement.ID + "_F" + FieldOrder, AFieldData.InnerText);
                    // The controller writes inputs and reads outputs, hence the opposite access on
                    // each side.
                    NewDataField.Access = AccessMode.WriteOnly;
                }
                else
                {
                    NewDataField = new Field(NewDataElement.OutputFields,
                        NewDataElement.ID + "_F" + FieldOrder, AFieldData.InnerText);
                    NewDataField.Access = AccessMode.ReadOnly;
                }

                // Get the sub element type.
                DataTypeBase TheAttachedType;
                DataTypeKind PotentialFieldKind;
                int StringLength;
                SourceDataTypeElement FieldData;
                ResolveDataTypeFromID(AFieldData.Attributes["Type"].Value,
                    out PotentialFieldKind, out TheAttachedType, out StringLength, out FieldData);

                // This handle error.
                if (PotentialFieldKind == DataTypeKind.Undefined)
                    NewDataField.DataTypeKind = DataTypeKind.Unknown;
                else if (PotentialFieldKind <= DataTypeKind.Unknown)
                {
                    NewDataField.DataTypeKind = PotentialFieldKind;
                    if (PotentialFieldKind == DataTypeKind.StringType || PotentialFieldKind == DataTypeKind.WStringType)
                        NewDataField.StringLength = StringLength;
                    NewDataField.UserVisibleTypeName = FieldData.Name;
                }
                else
                {
                    NewDataField.AttachedType = TheAttachedType;
                    if (NewDataField.AttachedType.Origin == OriginType.ImportedFromHost)
                        NewDataField.UserVisibleTypeName = FieldData.Name;
                }

                NewDataField.Address.UnlocatedAddress.Name = "." + NewDataField.Name;
                // Any field whose type entry is a pointer is read through one indirection.
                if (FieldData != null && FieldData.IsPointer) NewDataField.Address.Indirect = IndirectAccessMode.Pointer_Simple;

                FieldOrder++;
            }

            return;
        }

        /// <summary>
        /// Create structure elements.
        /// </summary>
        private void LoadStructureType(SourceDataTypeElement TheEntry)
        {
            StructureDataType NewDataElement =
                new StructureDataType(_AssociatedLink, null, null, TheEntry.Name);

            // Store the essential information to make next searches faster.
            TheEntry.Processed = true;
            TheEntry.CorrespondingLoadedType = NewDataElement;

            // Store as structure type.
            TheEntry.Kind = DataTypeKind.Structure;

            // Parse all the fields.
            int FieldOrder = 0;
            foreach (XmlNode AFieldData in TheEntry.SourceLocation.SelectNodes("Var"))
            {
                Field NewDataField = new Field(NewDataElement.Fields,
                    NewDataElement.ID + "_F" + FieldOrder, AFieldData.InnerText);
                // Structure members get no access of their own. Access belongs to the symbols
                // using the type.
                NewDataField.Access = AccessMode.NoAccess;

                // Get the sub element type.
                DataTypeBase TheAttachedType;
                DataTypeKind PotentialFieldKind;
                int StringLength;
                SourceDataTypeElement FieldData;
                ResolveDataTypeFromID(AFieldData.Attributes["Type"].Value,
                    out PotentialFieldKind, out TheAttachedType, out StringLength, out FieldData);

                // This handle error.
                if (PotentialFieldKind == DataTypeKind.Undefined)
                    NewDataField.DataTypeKind = DataTypeKind.Unknown;
                else if (PotentialFieldKind <= DataTypeKind.Unknown)
                {
                    NewDataField.DataTypeKind = PotentialFieldKind;
                    if (PotentialFieldKind == DataTypeKind.StringType || PotentialFieldKind == DataTypeKind.WStringType)
                        NewDataField.StringLength = StringLength;
                    NewDataField.UserVisibleTypeName = FieldData.Name;
                }
                else
                {
                    NewDataField.AttachedType = TheAttachedType;
                    if (NewDataField.AttachedType.Origin == OriginType.ImportedFromHost)
                        NewDataField.UserVisibleTypeName = FieldData.Name;
                }

                NewDataField.Address.UnlocatedAddress.Name = "." + NewDataField.Name;
                if (FieldData != null && FieldData.IsPointer) NewDataField.Address.Indirect = IndirectAccessMode.Pointer_Simple;

                FieldOrder++;
            }

            return;
        }

        /// <summary>
        /// Array load required references of the base type. That's why this method is called several time
        /// as required to suppress the method.
        /// </summary>
        private ArrayDataType LoadArrayType(SourceDataTypeElement TheEntry)
        {
            // Store the essential information to make next searches faster.
            TheEntry.Processed = true;

            // Store as array type.
            TheEntry.Kind = DataTypeKind.Array;

            // Store the type as array type.
            DataTypeBase ChildBaseType = null;
            DataTypeKind BaseTypeKind = DataTypeKind.Undefined;
            string UserDataType;
            int StringLength = 0;

            // Resolve "Basevalue". Can be a FB_TypeUserDef, a FB_TypeSimple or can be a
            // FB_TypePointer if the Array is defined into Another structure.
            XmlNode ResolveNode = TheEntry.SourceLocation.SelectSingleNode("BaseType/TypeUserdef");
            if (ResolveNode != null)
            {
                string ChildType = ResolveNode.SelectSingleNode("Name").InnerText;
                ResolveDataTypeFromName(ChildType, out ChildBaseType);
                UserDataType = ChildBaseType.Name;
                BaseTypeKind = DataTypeBase.ConvertAsDataTypeKind(ChildBaseType.Kind);
            }
            else
            {
                ResolveNode = TheEntry.SourceLocation.SelectSingleNode("BaseType/TypeSimple");
                if (ResolveNode != null)
                {
                    // For serializer if the kind is not defined it will not be serialized!!!
                    UserDataType = ResolveNode.InnerText;

                    // The element type, make the same process as for a field.
                    BaseTypeKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(UserDataType, true);
                }
                else
                {
                    ResolveNode = TheEntry.SourceLocation.SelectSingleNode("BaseType/TypeString");
                    if (ResolveNode != null)
                    {
                        // Size includes one extra character, so Size 81 gives String(80) with a
                        // length of 80.
                        int StringSize = Convert.ToInt32(ResolveNode.Attributes["Size"].Value) - 1;
                        UserDataType = "String(" + StringSize.ToString() + ")";
                        StringLength = StringSize;
                        BaseTypeKind = DataTypeKind.StringType;
                    }
                    else
                    {
                        XmlNode PointerNode = TheEntry.SourceLocation.SelectSingleNode("BaseType/TypePointer");
                        if (PointerNode != null)
                        {
                            ResolveNode = PointerNode.SelectSingleNode("BaseType/TypeSimple");
                            if (ResolveNode != null)
                            {
                                // For serializer if the kind is not defined it will not be serialized!!!
                                UserDataType = ResolveNode.InnerText;

                                // The element type, make the same process as for a field.
                                BaseTypeKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(UserDataType, true);
                            }
                            else
                            {
                                ResolveNode = PointerNode.SelectSingleNode("BaseType/TypeString");
                                if (ResolveNode != null)
                                {
                                    int StringSize = Convert.ToInt32(ResolveNode.Attributes["Size"].Value) - 1;
                                    UserDataType = "String(" + StringSize.ToString() + ")";
                                    BaseTypeKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(UserDataType, true);
                                }
                                else
                                {
                                    // Not supported case. Pointer of another pointer.
                                    UserDataType = "?";
                                    BaseTypeKind = DataTypeKind.Unknown;
                                    ManageReadInteruptedOnReadError(
                                        TheEntry.ID + " Array of Complex Pointer not supported",
                                        ErrorCodes.DataReadError,
                                        DataExchangeErrorCode.StructureNotFound);
                                }
                            }
                        }
                        else
                        {
                            // Not supported.
                            UserDataType = "?";
                            BaseTypeKind = DataTypeKind.Unknown;
                            ManageReadInteruptedOnReadError(TheEntry.ID + " not recognized Array data type",
                                ErrorCodes.DataReadError,
                                DataExchangeErrorCode.StructureNotFound);
                            // Only this branch returns null. The pointer-of-pointer branch above
                            // still builds an array of kind Unknown.
                            return null;
                        }
                    }
                }
            }

            ArrayDataType NewDataElement = new ArrayDataType(_AssociatedLink, null, null, null);
            TheEntry.CorrespondingLoadedType = NewDataElement;
            // Kinds at or below Unknown are basic and are stored by kind and name. Higher kinds
            // are complex and go through AttachedType.
            if (BaseTypeKind <= DataTypeKind.Unknown)
            {
                NewDataElement.DataTypeKind = BaseTypeKind;
                NewDataElement.ElementUserVisibleTypeName = UserDataType;
                if (BaseTypeKind == DataTypeKind.StringType)
                    NewDataElement.StringLength = StringLength;
            }
            else
            {
                NewDataElement.AttachedType = ChildBaseType;
            }

            // Add Dimensions into kind.
            foreach (XmlNode DimensionInfo in TheEntry.SourceLocation.SelectNodes("Dimension"))
            {
                ArrayDimension NewDimension = new ArrayDimension(NewDataElement);
                string SValueBeg = DimensionInfo.Attributes["Lower"].Value;
                string SValueEnd = DimensionInfo.Attributes["Upper"].Value;
                // Convert.ToInt16 throws OverflowException outside -32768..32767. Size is
                // inclusive, so Lower 1 Upper 10 gives StartIndex 1 and Size 10.
                int ValueBeg = Convert.ToInt16(SValueBeg);
                int ValueEnd = Convert.ToInt16(SValueEnd);
                NewDimension.StartIndex = ValueBeg;
                // Lower 0 Upper 9 gives Size 10. Each ArrayDimension attaches itself to
                // NewDataElement through its constructor.
                NewDimension.Size = ValueEnd - ValueBeg + 1;
            }

            // Store the element Name.
            TheEntry.Name = NewDataElement.Name;

            // EVBEREN PacDrive is block based.
            NewDataElement.IsBlockMode = true;
            return NewDataElement;
        }

        // RB KIT SIP File can handle pointer. Not CoDeSys. So we have to change to our format.
        private void LoadPointerType(SourceDataTypeElement TheEntry)
        {
            // Store the essential information to make next searches faster.
            TheEntry.Processed = true;

            XmlNode UnderLyingType = TheEntry.SourceLocation["BaseType"];

            XmlNode ResolveNode = UnderLyingType["TypeSimple"];
            if (ResolveNode != null)
            {
                // A pointer to a simple type keeps only the pointee kind and name. IsPointer, set
                // at collection, marks it as indirect.
                TheEntry.Kind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(ResolveNode.InnerText, true);
                TheEntry.Name = ResolveNode.InnerText;
                return;
            }

            ResolveNode = UnderLyingType["TypeUserdef"];
            if (ResolveNode != null)
            {
                ResolveNode = ResolveNode["Name"];
                if (ResolveNode != null)
                {
                    // The pointer takes the pointee's loaded type, so fields using this pointer
                    // attach to the user type itself.
                    ResolveDataTypeFromName(ResolveNode.InnerText, out TheEntry.CorrespondingLoadedType);
                    TheEntry.Kind = DataTypeBase.ConvertAsDataTypeKind(TheEntry.CorrespondingLoadedType.Kind);
                    return;
                }
            }
            else
            {
                ResolveNode = UnderLyingType["TypeString"];
                if (ResolveNode != null)
                {
                    ResolveDataTypeFromName(ResolveNode.InnerText, out TheEntry.CorrespondingLoadedType);
                    TheEntry.Kind = DataTypeKind.StringType;
                    // Here Size is stored as is, without the minus one applied to TypeString
                    // entries.
                    TheEntry.StringLength = Convert.ToInt16(ResolveNode.Attributes["Size"].Value);
                    return;
                }

                ResolveNode = UnderLyingType["TypePointer"];
                if (ResolveNode != null)
                {
                    // Not supported case. Pointer of another pointer.
                    TheEntry.Kind = DataTypeKind.Unknown;
                    // IsPointer was already true from collection. The entry stays marked as
                    // pointer with kind Unknown, and this is logged as information instead of
                    // stopping the read.
                    TheEntry.IsPointer = true;
                    string Informational = TheEntry.ID + " Pointer of Pointer not supported";
                    LogHelper.Info(((ConnectionBase) _ConnectionInfo).IdentifierName + "->" + Informational);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.StructureNotFound, Informational);
                    return;
                }

                // Not supported case.
                TheEntry.Kind = DataTypeKind.Unknown;
                ManageReadInteruptedOnReadError(TheEntry.ID + " Pointer definition not supported",
                    ErrorCodes.DataReadError,
                    DataExchangeErrorCode.StructureNotFound);
            }
        }

        /// <summary>
        /// Load enum and set.
        /// </summary>
        private void LoadEnumType(SourceDataTypeElement TheEntry)
        {
            // Store the essential information to make next searches faster.
            TheEntry.Processed = true;

            // Extract the list of possible values.
            string TheEntryName = TheEntry.SourceLocation.InnerText;

            // The values separated by "/" will be set as properties.
            NamedBasicDataType NewDataElement = new NamedBasicDataType(_AssociatedLink, null, DataTypeKind.Unsigned16);
            NewDataElement.Name = TheEntryName;

            // Store the information to be reused rapidly.
            TheEntry.CorrespondingLoadedType = NewDataElement;
            TheEntry.Kind = DataTypeKind.Named;
            // Named kind makes the engine treat the enum like a basic type with a name.
            TheEntry.Name = TheEntryName; // This can't be empty. Name can't be empty.
        }

        /// <summary>
        /// Actually load the SIPFile symbol as read.
        /// </summary>
        protected override bool LoadSourceSymbols(object SourceContent)
        {
            XmlNode SymbolList = ((XmlDocument) SourceContent).DocumentElement.SelectSingleNode("SymbolVarList");
            foreach (XmlNode ASourceSymbol in SymbolList.SelectNodes("Var"))
                LoadASymbol(ASourceSymbol);

            return true;
        }

        private void LoadASymbol(XmlNode ASymbol)
        {
            // Get the symbol definition.
            string SymbolName = ASymbol.InnerText;
            DataTypeKind PotentialFieldKind = DataTypeKind.Undefined;
            DataTypeBase TheAttachedType = null;
            string SymbolType = ASymbol.Attributes["Type"].Value;
            int StringLength = 0;
            SourceDataTypeElement DataTypeDefinition = null;

            bool IsaTopLevelSymbol = true;
            XmlAttribute IsTopLevelAttribute = ASymbol.Attributes["TopLevelType"];
            if (IsTopLevelAttribute != null)
            {
                // A Var is top-level only when TopLevelType is absent or equals Type. Others are
                // sub-elements already reached through their parent's type.
                if (IsTopLevelAttribute.Value == SymbolType)
                    ResolveDataTypeFromID(SymbolType, out PotentialFieldKind, out TheAttachedType, out StringLength,
                        out DataTypeDefinition);
                else IsaTopLevelSymbol = false;
            }
            else
                ResolveDataTypeFromID(SymbolType, out PotentialFieldKind, out TheAttachedType, out StringLength,
                    out DataTypeDefinition);

            // TopLevelType must be equal Type to be a top level symbols.
            if (IsaTopLevelSymbol)
            {
                string FullName = SymbolName;

                SymbolsGroup ParentGroup = null;
                // Add the path.
                if (SymbolName.StartsWith("."))

                    // This is a EVBEREN PacDrive Symbols who start directly by a '.'
                    // Since the dot is not the really symbol definition but a just a keyword of in the
                    // symbol to separate the group to the symbol __, we'll remove it.
                    SymbolName = ASymbol.InnerText.Substring(1);
                else
                {
                    int LocationFirstDot = SymbolName.IndexOf('.');
                    string GroupName = SymbolName.Substring(0, LocationFirstDot);
                    SymbolName = SymbolName.Substring(LocationFirstDot + 1);

                    // Or find the group for this symbol.
                    ParentGroup = _AssociatedLink.GetSymbolsGroupByName(GroupName);

                    // Or create the new group.
                    if (ParentGroup == null)
                    {
                        // The group doesn't exist, create it.
                        ParentGroup = new SymbolsGroup(_AssociatedLink, null, null, GroupName);
                        // A group made here is marked as coming from the host.
                        ParentGroup.Origin = OriginType.ImportedFromHost;
                    }
                }

                Symbol NewSymbol;
                // This is a strict compare, so Unknown falls through to the complex branch and is
                // reported there.
                if (PotentialFieldKind < DataTypeKind.Unknown)
                {
                    NewSymbol = new Symbol(_AssociatedLink, ParentGroup, PotentialFieldKind, SymbolName);
                    if (PotentialFieldKind == DataTypeKind.StringType || PotentialFieldKind == DataTypeKind.WStringType)
                        NewSymbol.StringLength = StringLength;
                    NewSymbol.UserVisibleTypeName = GetUserDataTypeFromID(SymbolType);
                }
                else
                {
                    // Unsupported definitions are reported on the link and the symbol is not
                    // created.
                    if (PotentialFieldKind == DataTypeKind.Unknown)
                    {
                        string ImportWarning = "EVBEREN PacDrive : Symbol " + SymbolName + " Definition Not supported";
                        LogHelper.Error(ImportWarning);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.StructureNotFound, ImportWarning);
                        return;
                    }

                    NewSymbol = new Symbol(_AssociatedLink, ParentGroup, TheAttachedType, SymbolName);
                    if (TheAttachedType.Origin == OriginType.ImportedFromHost)
                        NewSymbol.UserVisibleTypeName = DataTypeDefinition.Name;
                }

                NewSymbol.Access = ResolveAccess(ASymbol.Attributes["Access"].Value);
                // The address keeps the full source text with the dot, for example ".Speed" or
                // "Axis.Speed". Only the name is split.
                NewSymbol.Address.UnlocatedAddress.Name = FullName;

                if (DataTypeDefinition != null && DataTypeDefinition.IsPointer) NewSymbol.Address.Indirect = IndirectAccessMode.Pointer_Simple;

                // Array are sub-element according to EVBEREN PacDrive.
                if (NewSymbol.ManageSubElements) UpdateSubSymbolAddress(NewSymbol, PotentialFieldKind, DataTypeDefinition != null && DataTypeDefinition.IsPointer);
            }

            return;
        }

        private void ResolveDataTypeFromID(string TypeID, out DataTypeKind PotentialFieldKind,
            out DataTypeBase PotentialAttachedType, out int StringLength, out SourceDataTypeElement TheEntry)
        {
            PotentialFieldKind = DataTypeKind.Undefined;
            PotentialAttachedType = null;
            StringLength = 0;

            // An ID not present in the type list leaves the kind Undefined and TheEntry null.
            // Callers test Undefined before using TheEntry.
            if (_DataTypesToProcess.TryGetValue(TypeID, out TheEntry))
            {
                // Entries are resolved on first use. A type referenced before its own turn in the
                // load loop is loaded here, recursively, and marked Processed.
                if (TheEntry.Processed)
                {
                    if (TheEntry.IsSimple)
                    {
                        PotentialFieldKind = TheEntry.Kind;
                        StringLength = TheEntry.StringLength;
                        return;
                    }
                    else if (TheEntry.IsPointer)
                    {
                        PotentialAttachedType = TheEntry.CorrespondingLoadedType;
                        PotentialFieldKind = TheEntry.Kind;
                        StringLength = TheEntry.StringLength;
                        return;
                    }
                    else
                    {
                        try
                        {
                            // If the loaded type is missing, reading its kind throws. The field or
                            // symbol then becomes Unknown instead of stopping the import.
                            PotentialFieldKind = DataTypeBase.ConvertAsDataTypeKind(TheEntry.CorrespondingLoadedType.Kind);
                            PotentialAttachedType = TheEntry.CorrespondingLoadedType;
                        }
                        catch
                        {
                            PotentialFieldKind = DataTypeKind.Unknown;
                            return;
                        }
                    }
                }
                else
                {
                    if (TheEntry.IsSimple)
                    {
                        ResolveSympleType(TheEntry);
                        PotentialFieldKind = TheEntry.Kind;
                        StringLength = TheEntry.StringLength;
                    }
                    else
                    {
                        // During an update, a type must be matched against what already exists, so
                        // the update path is taken instead of a fresh load.
                        if (_IsInUpdate)
                        {
                            UpdateADataType(TheEntry);
                        }
                        else
                        {
                            LoadUserDefinedType(TheEntry);
                        }
                        PotentialAttachedType = TheEntry.CorrespondingLoadedType;
                        PotentialFieldKind = TheEntry.Kind;
                        StringLength = TheEntry.StringLength;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Returns the name of the type entry for the ID, or an empty string when the ID is absent.
        /// </summary>
        private string GetUserDataTypeFromID(string LocalType)
        {
            SourceDataTypeElement AssociatedSourceElement;
            if (_DataTypesToProcess.TryGetValue(LocalType, out AssociatedSourceElement)) return AssociatedSourceElement.Name;

            // this should not happen.
            return "";
        }

        private void ResolveDataTypeFromName(string TypeName, out DataTypeBase PotentialAttachedType)
        {
            PotentialAttachedType = null;

            // Process with type name. Since the name may not have been set before needing it.
            foreach (SourceDataTypeElement TheEntry in _DataTypesToProcess.Values)
                if (!(string.IsNullOrEmpty(TheEntry.Name)))
                    if (TheEntry.Name == TypeName)
                    {
                        // A type found by name may not be loaded yet. It is loaded on demand here
                        // so that arrays and pointers can attach to it.
                        if (!TheEntry.Processed)
                        {
                            if (TheEntry.IsSimple)
                            {
                                // This case is normally not possible.
                                throw new InvalidOperationException("A user defined type sounds being simple!!!");
                            }
                            if (_IsInUpdate)
                            {
                                UpdateADataType(TheEntry);
                            }
                            else
                            {
                                LoadUserDefinedType(TheEntry);
                            }
                        }

                        PotentialAttachedType = TheEntry.CorrespondingLoadedType;
                        return;
                    }

            return;
        }

        private void UpdateSubSymbolAddress(SymbolBase TheSymbolBase, DataTypeKind AsKind, bool SymbolDataTypeAsPointer)
        {
            // This is to handle an array of pointer. Not supported. See array sub-symbol importation.
            bool UseAsPointer = false;

            foreach (SubSymbol AChildSubSymbol in TheSymbolBase.SubSymbols)
            {
                // Array elements share the parent's address. Only Indirect follows the array's
                // pointer flag.
                if (AsKind == DataTypeKind.Array)
                {
                    AChildSubSymbol.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name;

                    // If the array element is a pointer, only the first element apply to the pointer
                    if (SymbolDataTypeAsPointer)
                        AChildSubSymbol.Address.Indirect = IndirectAccessMode.Pointer_Simple;
                    else
                        AChildSubSymbol.Address.Indirect = IndirectAccessMode.None;
                }
                else
                {
                    // Structure members append their name, so "Axis.Drive" with member Pos gives
                    // "Axis.Drive.Pos".
                    AChildSubSymbol.Address.UnlocatedAddress.Name = TheSymbolBase.Address.UnlocatedAddress.Name + "." +
                                                                    AChildSubSymbol.Name;

                    // Case of a pointer.
                    // Construction is either an "Array of pointer" (case #1) ith element pointer "Custom data type of pointer (case #2)"
                    // thus
                    // Case #1 : The first element will be a true pointer and the others be false. IndirectAccessMode is the sub element Indirect mode and
                    //           then considerate to be a pointer. Thus, UseAsPointer will be correct. Pointer of Array is handled by the CustommSymbol update
                    //           routine to accept a true pointer.
                    // Case #2  : Since we run 2 time at address update (once from whole pass, once from sub symbol update pass, once symbol has address
                    //            set it can't reset the address. So version will be correctly used.
                    AChildSubSymbol.Address.Indirect =
                        ((FieldSubSymbol) AChildSubSymbol).AttachedToField.Address.Indirect;
                    // The member's pointer mode is passed on when its own sub-elements are
                    // recursed.
                    UseAsPointer = AChildSubSymbol.Address.Indirect == IndirectAccessMode.Pointer_Simple;
                }

                // The recursion goes down every level that manages sub-elements.
                if (AChildSubSymbol.ManageSubElements)
                    UpdateSubSymbolAddress(AChildSubSymbol, AChildSubSymbol.DataTypeKind, UseAsPointer);
            }
        }

        protected override bool OnPublish(Stream DestinationContent)
        {
            return false;
        }

        protected override bool UpdateLinkInformation(object TheSourceDocumant)
        {
            return OnFillLinkInformationInfoFromSource(TheSourceDocumant);
        }

        protected override bool CollectFutureSymbols(object TheSourceDocument)
        {
            // Get into the "SymbolVarList" into the source file.
            XmlNode SymbolList = ((XmlDocument) TheSourceDocument).DocumentElement.SelectSingleNode("SymbolVarList");

            foreach (XmlNode ASourceSymbol in SymbolList.SelectNodes("Var"))
            {
                bool IsaTopLevelSymbol = true;
                string SymbolType = ASourceSymbol.Attributes["Type"].Value;
                XmlAttribute IsTopLevelAttribute = ASourceSymbol.Attributes["TopLevelType"];
                // The same top-level rule applies as when loading, so sub-element Vars are not
                // collected.
                if (IsTopLevelAttribute != null) IsaTopLevelSymbol = IsTopLevelAttribute.Value == SymbolType;

                // TopLevelType must be equal Type to be a top level symbols. We do not import the sub element (they are child of main element).
                if (IsaTopLevelSymbol)
                {
                    // Get the symbol definition.
                    string SymbolName = ASourceSymbol.InnerText;

                    string MapKey;
                    if (SymbolName.StartsWith("."))

                        // This is a EVBEREN PacDrive Symbols who start directly by a '.'
                        // Since the dot is not the really symbol definition but a just a keyword of in the
                        // symbol to separate the group to the symbol __, we'll remove it.
                    {
                        SymbolName = ASourceSymbol.InnerText.Substring(1);
                        // The key is the name without the leading dot. For grouped names the key
                        // keeps the full "Group.Name" text.
                        MapKey = SymbolName;
                    }
                    else
                    {
                        MapKey = SymbolName;
                        int LocationFirstDot = SymbolName.IndexOf('.');
                        string GroupName = SymbolName.Substring(0, LocationFirstDot);
                        SymbolName = SymbolName.Substring(LocationFirstDot + 1);
                    }

                    var NewSymbol = new FutureSymbol();
                    NewSymbol.ResolvingKey = MapKey;
                    NewSymbol.SymbolName = SymbolName;
                    NewSymbol.TheSymbolDefinition = ASourceSymbol;
                    try
                    {
                        // A duplicate key makes Dictionary.Add throw. The first Var with that key
                        // is kept and later ones are ignored.
                        _FutureSymbols.Add(MapKey, NewSymbol);
                    }
                    catch
                    {
                        IsaTopLevelSymbol = false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Update Datatype list.
        /// </summary>
        protected override bool UpdateDataTypes(object SourceContent)
        {
            bool ReturnCodeToBeSet = true;

            // Parse each of the found node and add the corresponding DataType to the memory list.
            foreach (SourceDataTypeElement AFutureDataType in _DataTypesToProcess.Values) UpdateADataType(AFutureDataType);

            return ReturnCodeToBeSet;
        }

        /// <summary>
        /// Delete simple entry? or mark them as processed.
        /// </summary>
        private bool UpdateADataType(SourceDataTypeElement AFutureDataType)
        {
            // Load the simple datatype.
            if (AFutureDataType.Processed)
                // Nothing to do, all have been already parsed.
                return true;

            if (AFutureDataType.IsSimple)
                return ResolveSympleType(AFutureDataType);

            switch (AFutureDataType.SourceLocation.Name)
            {
                // Load a user defined type.
                case "TypeUserdef":
                    return UpdateTypeUserDefEntry(AFutureDataType);
                case "TypeArray":
                    return UpdateTypeArrayEntry(AFutureDataType);
                case "TypePointer":
                    return UpdateTypePointerEntry(AFutureDataType);
                case "TypeEnum":
                    return UpdateTypeEnumEntry(AFutureDataType);
                default:
                    return false;
            }
        }

        /// <summary>
        /// This method actually distinguish a structure from a function block.
        /// </summary>
        private bool UpdateTypeUserDefEntry(SourceDataTypeElement AFutureDataType)
        {
            bool ReturnCodeToBeSet = false;

            ExistingDataType TheExistingDataType;
            // Existing types are matched by name. A name with no match is loaded as a new type.
            if (!_ExistingDataTypes.TryGetValue(AFutureDataType.Name, out TheExistingDataType))
            {
                // If it doesn't exist, create it.
                LoadUserDefinedType(AFutureDataType);
                return ReturnCodeToBeSet;
            }


            // Determine if a function block conatain function block variables or not.
            // If file is an older one, _FB_var could be empty. That's why we have to parse and determine.
            bool ProcessAsStruct = true;
            foreach (XmlNode AFieldData in AFutureDataType.SourceLocation.SelectNodes("Var"))
            {
                // If empty do-not test no Flags either.
                var FieldFlags = AFieldData.Attributes["Flags"];
                if (FieldFlags != null)
                    if (FieldFlags.Value == "256" || FieldFlags.Value == "257"
                                                  || FieldFlags.Value == "258")
                    {
                        ProcessAsStruct = false;
                        break;
                    }
            }

            if (ProcessAsStruct)
            {
                // If Datatype already exist verify its kind. It must be Structure, otherwise rename the last one.
                if (TheExistingDataType.TheDataType.Kind != ComplexDataTypeKind.Structure)
                    TheExistingDataType.TheDataType =
                        TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Structure);
                ReturnCodeToBeSet =  UpdateStructureDataType(AFutureDataType, TheExistingDataType);
            }
            else
            {
                // If Datatype already exist verify its kind. It must be Function block, otherwise rename the last one.
                if (TheExistingDataType.TheDataType.Kind != ComplexDataTypeKind.FunctionBlock)
                    TheExistingDataType.TheDataType =
                        TheExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.FunctionBlock);
                ReturnCodeToBeSet =  UpdateFunctionBlockDataType(AFutureDataType, TheExistingDataType);
            }

            // Marking it updated keeps it from being treated as absent in the new export.
            TheExistingDataType.HasBeenUpdated = true;
            return ReturnCodeToBeSet;
        }

        /// <summary>
        /// ID is important in EVBEREN PacDrive. Since we can have multiple datatypes with same name, we need to store the ID
        /// to keep a tracability of these definition.
        /// </summary>
        private bool UpdateTypeArrayEntry(SourceDataTypeElement AFutureDataType)
        {
            // Store the essential information to make next searches faster.
            AFutureDataType.Processed = true;

            // Store as array type.
            AFutureDataType.Kind = DataTypeKind.Array;

            // Store the type as array type.
            DataTypeBase ChildBaseType = null;
            DataTypeKind BaseTypeKind = DataTypeKind.Undefined;
            int StringLength = 0;

            // Resolve "Basevalue". Can be a FB_TypeUserDef, a FB_TypeSimple or can be a
            // FB_TypePointer if the Array is defined into Another structure.
            XmlNode ResolveNode = AFutureDataType.SourceLocation.SelectSingleNode("BaseType/TypeUserdef");
            if (ResolveNode != null)
            {
                string ChildType = ResolveNode.SelectSingleNode("Name").InnerText;
                ResolveDataTypeFromName(ChildType, out ChildBaseType);
                string UserDataType = ChildBaseType.Name;
                BaseTypeKind = DataTypeBase.ConvertAsDataTypeKind(ChildBaseType.Kind);
            }
            else
            {
                ResolveNode = AFutureDataType.SourceLocation.SelectSingleNode("BaseType/TypeSimple");
                if (ResolveNode != null)
                {
                    // For serializer if the kind is not defined it will not be serialized!!!
                    string UserDataType = ResolveNode.InnerText;

                    // The element type, make the same process as for a field.
                    BaseTypeKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(UserDataType, true);
                }
                else
                {
                    ResolveNode = AFutureDataType.SourceLocation.SelectSingleNode("BaseType/TypeString");
                    if (ResolveNode != null)
                    {
                        int StringSize = Convert.ToInt32(ResolveNode.Attributes["Size"].Value) - 1;
                        string UserDataType = "String(" + StringSize.ToString() + ")";
                        StringLength = StringSize;
                        BaseTypeKind = DataTypeKind.StringType;
                    }
                    else
                    {
                        XmlNode PointerNode = AFutureDataType.SourceLocation.SelectSingleNode("BaseType/TypePointer");
                        if (PointerNode != null)
                        {
                            string UserDataType;
                            ResolveNode = PointerNode.SelectSingleNode("BaseType/TypeSimple");
                            if (ResolveNode != null)
                            {
                                // For serializer if the kind is not defined it will not be serialized!!!
                                UserDataType = ResolveNode.InnerText;

                                // The element type, make the same process as for a field.
                                BaseTypeKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(UserDataType, true);
                            }
                            else
                            {
                                ResolveNode = PointerNode.SelectSingleNode("BaseType/TypeString");
                                if (ResolveNode != null)
                                {
                                    int StringSize = Convert.ToInt32(ResolveNode.Attributes["Size"].Value) - 1;
                                    UserDataType = "String(" + StringSize.ToString() + ")";
                                    BaseTypeKind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(UserDataType, true);
                                }
                                else
                                {
                                    // Not supported case. Pointer of another pointer.
                                    BaseTypeKind = DataTypeKind.Unknown;
                                    ManageReadInteruptedOnReadError(
                                        AFutureDataType.ID + " Array of Complex Pointer not supported",
                                        ErrorCodes.DataReadError,
                                        DataExchangeErrorCode.StructureNotFound);
                                }
                            }
                        }
                        else
                        {
                            // Not supported case.
                            BaseTypeKind = DataTypeKind.Unknown;
                            ManageReadInteruptedOnReadError(AFutureDataType.ID + " not recognized Array data type",
                                ErrorCodes.DataReadError,
                                DataExchangeErrorCode.StructureNotFound);
                        }
                    }
                }
            }

            // Find whether a matching array is already defined.
            ArrayMatcher MatchedArray = new ArrayMatcher();
            MatchedArray.MatchingKind = BaseTypeKind;
            MatchedArray.MatchingComplexType = ChildBaseType;
            MatchedArray.MatchingStringLength = StringLength;
            foreach (XmlNode DimensionInfo in AFutureDataType.SourceLocation.SelectNodes("Dimension"))
            {
                var NewDimension = new DimensionDefinition();

                string SValueBeg = DimensionInfo.Attributes["Lower"].Value;
                string SValueEnd = DimensionInfo.Attributes["Upper"].Value;
                int ValueBeg = Convert.ToInt16(SValueBeg);
                int ValueEnd = Convert.ToInt16(SValueEnd);
                NewDimension.StartIndex = ValueBeg;
                // Dimensions use the same rule as loading, so Lower 0 Upper 9 gives Size 10.
                NewDimension.Size = ValueEnd - ValueBeg + 1;
                MatchedArray.MatchingDimensions.Add(NewDimension);
            }

            ArrayDataType NewDataElement = (ArrayDataType) MatchedArray.FindMatchingArray(_ExistingDataTypes);
            if (NewDataElement == null)
                // Load a new array.
                NewDataElement = LoadArrayType(AFutureDataType);

            AFutureDataType.CorrespondingLoadedType = NewDataElement;

            // Store the element Name.
            AFutureDataType.Name = NewDataElement.Name;

            return true;
        }

        /// <summary>
        /// ID is important in EVBEREN PacDrive. Since we can have multiple datatypes with same name, we need to store the ID
        /// to keep a tracability of these definition.
        /// </summary>
        private bool UpdateTypePointerEntry(SourceDataTypeElement AFutureDataType)
        {
            bool ReturnCodeToBeSet = true;

            // Store the essential information to make next searches faster.
            AFutureDataType.Processed = true;

            XmlNode UnderLyingType = AFutureDataType.SourceLocation["BaseType"];

            XmlNode ResolveNode = UnderLyingType["TypeSimple"];
            if (ResolveNode != null)
            {
                AFutureDataType.Kind = Utilities.ConvertIEC61131SimpleDataTypeToBrickDataType(ResolveNode.InnerText, true);
                AFutureDataType.Name = ResolveNode.InnerText;
                ReturnCodeToBeSet = AFutureDataType.Kind != DataTypeKind.Undefined;
                return ReturnCodeToBeSet;
            }
            else
            {
                ResolveNode = UnderLyingType["TypeUserdef"];
                if (ResolveNode != null)
                {
                    ResolveNode = ResolveNode["Name"];
                    if (ResolveNode != null)
                    {
                        ResolveDataTypeFromName(ResolveNode.InnerText, out AFutureDataType.CorrespondingLoadedType);
                        AFutureDataType.Kind =
                            DataTypeBase.ConvertAsDataTypeKind(AFutureDataType.CorrespondingLoadedType.Kind);
                        AFutureDataType.Name = AFutureDataType.CorrespondingLoadedType.Name;
                        ReturnCodeToBeSet = AFutureDataType.CorrespondingLoadedType != null;
                    }
                }
                else
                {
                    ResolveNode = UnderLyingType["TypeString"];
                    if (ResolveNode != null)
                    {
                        AFutureDataType.Kind = DataTypeKind.StringType;
                        string StringSize = ResolveNode.Attributes["Size"].Value;
                        // The name keeps the raw Size, so Size 81 gives "String(81)".
                        AFutureDataType.Name = "String(" + StringSize + ")";
                        AFutureDataType.StringLength = Convert.ToInt16(StringSize);
                        ReturnCodeToBeSet = true;
                    }
                    else
                    {
                        AFutureDataType.Name = "?";
                        ResolveNode = UnderLyingType["TypePointer"];
                        if (ResolveNode != null)
                        {
                            // Not supported case. Pointer of another pointer.
                            AFutureDataType.Kind = DataTypeKind.Unknown;
                            AFutureDataType.IsPointer = true;
                            string Informational = AFutureDataType.ID + " Pointer of Pointer not supported";
                            LogHelper.Info(((ConnectionBase) _ConnectionInfo).IdentifierName + "->" + Informational);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.StructureNotFound, Informational);
                        }
                        else
                        {
                            // Not supported case.
                            AFutureDataType.Kind = DataTypeKind.Unknown;
                            ManageReadInteruptedOnReadError(AFutureDataType.ID + " Pointer definition not supported",
                                ErrorCodes.DataReadError,
                                DataExchangeErrorCode.StructureNotFound);
                        }
                    }
                }

                // Note : that part must be not handled like if. Because we can see underlyying type as user type sometimes and then it's name
                // can be retrieved.
                // Not a good way but it should work.
                ResolveNode = ResolveNode["Name"];
                if (ResolveNode != null)
                {
                    ResolveDataTypeFromName(ResolveNode.InnerText, out AFutureDataType.CorrespondingLoadedType);
                    AFutureDataType.Kind =
                        DataTypeBase.ConvertAsDataTypeKind(AFutureDataType.CorrespondingLoadedType.Kind);
                    AFutureDataType.Name = AFutureDataType.CorrespondingLoadedType.Name;
                    ReturnCodeToBeSet = AFutureDataType.CorrespondingLoadedType != null;
                }

                return ReturnCodeToBeSet;
            }
        }

        private bool UpdateTypeEnumEntry(SourceDataTypeElement AFutureDataType)
        {
            // Store the essential information to make next searches faster.
            AFutureDataType.Processed = true;

            // Extract the list of possible values.
            string TheEntryName = AFutureDataType.SourceLocation.InnerText;

            // Do not update, named data type are never updated. The properties can not be updated.
            // Do not save memory either, the buildinteruptor (private) may have stored the data already.
            ExistingDataType TheExistingDataType;
            // Enumerations are matched by their full text. An existing one is reused unchanged,
            // and only its updated flag is set.
            if (!_ExistingDataTypes.TryGetValue(TheEntryName, out TheExistingDataType))
            {
                // The values separated by "/" will be set as properties.
                var NewDataElement =
                    new NamedBasicDataType(_AssociatedLink, null, DataTypeKind.Unsigned16);
                NewDataElement.Name = TheEntryName;

                // Store the information to be reused rapidly.
                AFutureDataType.CorrespondingLoadedType = NewDataElement;
                AFutureDataType.Name = TheEntryName;
            }
            else
            {
                // Get the existing data.
                AFutureDataType.CorrespondingLoadedType = TheExistingDataType.TheDataType;
                TheExistingDataType.HasBeenUpdated = true;
                AFutureDataType.Name = TheExistingDataType.TheDataType.Name;
            }

            // Kind is always named, for both cases.
            AFutureDataType.Kind = DataTypeKind.Named;

            // Success.
            return true;
        }

        private bool UpdateFunctionBlockDataType(SourceDataTypeElement AFutureDataType,
            ExistingDataType TheExistingDataType)
        {
            // Store the essential information to make next searches faster.
            AFutureDataType.Processed = true;
            AFutureDataType.CorrespondingLoadedType = TheExistingDataType.TheDataType;

            // Store as function block type.
            AFutureDataType.Kind = DataTypeKind.FunctionBlock;

            // Input and output lists are updated separately, each with its own ordering from the
            // same Var nodes.
            var TheDataStruct = TheExistingDataType.TheDataType as FunctionBlockDataType;

            // Note input and output fields use separated numbering.
            UpdateFieldList(AFutureDataType.SourceLocation, "Var", TheDataStruct.InputFields, FieldListDirection.Input,
                TheDataStruct);
            UpdateFieldList(AFutureDataType.SourceLocation, "Var", TheDataStruct.OutputFields, FieldListDirection.Output,
                TheDataStruct);

            return true;
        }

        private bool UpdateStructureDataType(SourceDataTypeElement AFutureDataType, ExistingDataType TheExistingDataType)
        {
            // Store the essential information to make next searches faster.
            AFutureDataType.Processed = true;
            AFutureDataType.CorrespondingLoadedType = TheExistingDataType.TheDataType;

            // Store as structure type.
            AFutureDataType.Kind = DataTypeKind.Structure;

            var TheDataStruct = TheExistingDataType.TheDataType as StructureDataType;

            // Parse all the fields.
            UpdateFieldList(AFutureDataType.SourceLocation, "Var", TheDataStruct.Fields, FieldListDirection.Undefined,
                TheDataStruct);

            return true;
        }

        private void UpdateFieldList(XmlNode TheNode, string TheXpath, FieldList Fields,
            FieldListDirection ForSpecificDirection, DataTypeBase TheParent)
        {
            // Find Field to delete, Field to Add and create a sortable struct.
            /* We find : 
                     - fields to remove : Field that exist in field list and not in type list. Properties and values are updated if required.
                     - fields to add : field that exist in type list and not in field list. Miss fields are then added.
                     - fields to keep : field that exist in both place. Update required for the properties.
                     - sorted field : the total field list by order.
                     - a valid setting : the field list use correct addressing according to EVBEREN PacDrive syntax.
                   The delete and add are the main step.
                   To avoid unwished deleting, I'll use an intermediate arraylist.*/

            SourceDataTypeElement DataNode;


            // Order counts only the Var nodes kept for this list. For an output list that skips
            // two inputs, the first output still gets order 0.
            FieldSettingList NewDataStructure = new FieldSettingList();
            uint CurrentStructOrder = 0;
            foreach (XmlNode AFieldData in TheNode.SelectNodes(TheXpath))
            {
                // Get the field settings.

                //      If "Flags" is 259 this is a structure field
                //      If "Flags" is 256 this is a function block _FB_var
                //      If "Flags" is 257 this is a function block _FB_in
                //      If "Flags" is 258 this is a function block _FB_out
                if (ForSpecificDirection == FieldListDirection.Input
                    || ForSpecificDirection == FieldListDirection.Output)
                {
                    int AFieldFlag;
                    // In input or output mode, a field whose Flags does not parse as an integer is
                    // left out of both lists.
                    if (int.TryParse(AFieldData.Attributes["Flags"].Value, out AFieldFlag))
                    {
                        // Keep the lower 9 bits.
                        AFieldFlag &= 511;

                        // 257 goes only to the input list and 258 only to the output list. 256 and
                        // every other masked value are skipped, so inputs and outputs each get
                        // their own 0-based order.
                        switch (AFieldFlag)
                        {
                                // Flags == 256 is "_FB_var"
                            case 256:
                                // FB in/out doesn't have a var section.
                                continue;

                                // Flags == 257 is "_FB_in"
                            case 257:
                                if (ForSpecificDirection != FieldListDirection.Output) break;
                                continue;

                                // Flags == 258 is "_FB_out"
                            case 258:
                                if (ForSpecificDirection == FieldListDirection.Input) continue;
                                break;

                                // Flags == 259 is "_Member"
                                // Flags == 131072 "_Repeat"...
                                // do not handle others.
                            default:
                                // Not a field, but a function applied for representation, skip.
                                continue;
                        }
                    }
                    else continue;
                }

                // Get the node content.
                FieldSetting NewField = new FieldSetting();
                NewField.FutureFieldInfo = AFieldData;
                NewField.ID = AFieldData.InnerText;
                NewField.Order = CurrentStructOrder;
                CurrentStructOrder++;

                // Does a field with same name already exist?
                NewField.ExistingField = Fields.FindFieldByName(NewField.ID);

                // Affect to the sortable structure.    
                NewDataStructure.Add(NewField);
            }

            // Find Fields to remove : the fields that exist in Desintation but not in the Source.

            // Search field to delete. Can't edit the list inside the enumeration. It will crash!
            ArrayList FieldsToDelete = new ArrayList();
            // Removals are collected first and applied after this loop, because changing a
            // collection while enumerating it throws.
            foreach (Field TheField in Fields)
                if (!NewDataStructure.AFieldExistWithID(TheField.Name))
                    FieldsToDelete.Add(TheField);

            // Now we can delete.
            foreach (Field AFieldToDelete in FieldsToDelete)
                Fields.Remove(AFieldToDelete);

            // Verify that current Structure setting are correct, mean it is sortable without duplication.
            if (!NewDataStructure.SortAndCheck())
            {
                // Something wrong, the field order is not correct
                // (order do not have to be sequential but have to be ascending and can't have twice the same order)

                // Do not continue we will certainly crash. Clean the list to avoid potential corruption.
                Fields.Clear();

                // Exit !!!
                return;
            }


            // Any sub update required?
            foreach (FieldSetting AFieldInfo in NewDataStructure)
            {
                Field TheCurrentField = AFieldInfo.ExistingField;
                string TheFieldName = AFieldInfo.ID;

                // Verify if we found a field with same name.
                if (TheCurrentField == null)
                    // No ? so we need to create one.
                    TheCurrentField = new Field(Fields, AFieldInfo.Order,
                        Field.GetUnusedID(_AssociatedLink, TheParent.ID + "_F"), TheFieldName);
                else
                    // If Yes, we need to update the field setting.
                    TheCurrentField.FieldOrder = AFieldInfo.Order; // This will move the element to its new plac.

                // Find associated type.
                // Overwrite its data.
                XmlAttribute ATypeReferenceAttribute = AFieldInfo.FutureFieldInfo.Attributes["Type"];
                if (ATypeReferenceAttribute != null)
                {
                    // Reload the type.
                    int StringLength;
                    DataTypeBase TheAttachedType;
                    DataTypeKind PotentialFieldKind;
                    ResolveDataTypeFromID(ATypeReferenceAttribute.Value, out PotentialFieldKind, out TheAttachedType,
                        out StringLength, out DataNode);

                    // An unresolved type ID skips only this field. A missing Type attribute,
                    // handled below, stops the whole list update.
                    if (PotentialFieldKind == DataTypeKind.Undefined)
                    {
                        string ImportErrorReason = "Field " + TheCurrentField.FullName +
                                                   " kind of Data Type not found";
                        ManageReadInteruptedOnReadError(ImportErrorReason, ErrorCodes.DataReadError,
                            DataExchangeErrorCode.StructureFieldNotFound);
                        continue;
                    }

                    if (PotentialFieldKind <= DataTypeKind.Unknown)
                    {
                        TheCurrentField.DataTypeKind = PotentialFieldKind;
                        if (PotentialFieldKind == DataTypeKind.StringType || PotentialFieldKind == DataTypeKind.WStringType)
                            TheCurrentField.StringLength = StringLength;
                        TheCurrentField.UserVisibleTypeName = DataNode.Name;
                    }
                    else TheCurrentField.AttachedType = TheAttachedType;
                }
                else
                {
                    TheCurrentField.DataTypeKind = DataTypeKind.Unknown;
                    string ImportErrorReason = "Failed to load Field " + TheCurrentField.Name + " At " +
                                               XmlUtiliies.GetXPathOfNode(AFieldInfo.FutureFieldInfo) +
                                               ", Field typeName missing";
                    ManageReadInteruptedOnReadError(ImportErrorReason, ErrorCodes.DataReadError,
                        DataExchangeErrorCode.StructureFieldNotFound);
                    // Fields after this one keep their previous settings, because the update stops
                    // here.
                    return;
                }

                // Field addresses are relative to their parent, so a field Speed gets ".Speed".
                // Indirect is reset on every update so a field that stopped being a pointer loses
                // Pointer_Simple.
                TheCurrentField.Address.UnlocatedAddress.Name = "." + TheCurrentField.Name;
                if (DataNode.IsPointer)
                    TheCurrentField.Address.Indirect = IndirectAccessMode.Pointer_Simple;
                else
                    TheCurrentField.Address.Indirect = IndirectAccessMode.None;
            }

        }

        protected override bool UpdateSymbols(object SourceContent)
        {
            foreach (FutureSymbol FSymbol in _FutureSymbols.Values)
            {
                ExistingSymbolListItem AnExistingSymbol;
                // Symbols with no existing match by key are loaded as new. Matched ones are
                // updated in place.
                if (!_ExistingSymbols.TryGetValue(FSymbol.ResolvingKey, out AnExistingSymbol)) LoadASymbol((XmlNode) FSymbol.TheSymbolDefinition);
                else UpdateASymbol((XmlNode) FSymbol.TheSymbolDefinition, AnExistingSymbol);
            }

            return true;
        }

        private void UpdateASymbol(XmlNode ASymbol, ExistingSymbolListItem TheExistingSymbol)
        {
            // Get the symbol definition.
            string SymbolName = ASymbol.InnerText;
            DataTypeKind PotentialFieldKind = DataTypeKind.Undefined;
            DataTypeBase TheAttachedType = null;
            SymbolsGroup ParentGroup = null;
            int StringLength = 0;
            SourceDataTypeElement DataTypeDefinition = null;

            // Get the symbol to update now, the cast may sometimes fail. Since FutureSymboldoesn't know the type (top level or group) of the symbol, make the assumption of a symbol.
            Symbol TheExistingBasicSymbol = TheExistingSymbol.TheSymbol as Symbol;
            // When the existing item is not a Symbol, the error is raised first, before any fields
            // are touched.
            if (TheExistingBasicSymbol == null)
                ManageReadInteruptedOnReadError(TheExistingSymbol.TheSymbol.Name + " can't be updated",
                    ErrorCodes.DataReadError, DataExchangeErrorCode.SymbolNotFound);

            string FullName = SymbolName;

            SymbolName = ASymbol.InnerText;
            string SymbolType = ASymbol.Attributes["Type"].Value;
            ResolveDataTypeFromID(SymbolType, out PotentialFieldKind, out TheAttachedType, out StringLength,
                out DataTypeDefinition);

            // Add the path.
            if (SymbolName.StartsWith("."))

                // This is a EVBEREN PacDrive Symbols who start directly by a '.'
                // Since the dot is not the really symbol definition but a just a keyword of in the
                // symbol to separate the group to the symbol __, we'll remove it.
                SymbolName = ASymbol.InnerText.Substring(1);
            else
            {
                int LocationFirstDot = SymbolName.IndexOf('.');
                string GroupName = SymbolName.Substring(0, LocationFirstDot);
                SymbolName = SymbolName.Substring(LocationFirstDot + 1);

                // Or find the group for this symbol.
                ParentGroup = _AssociatedLink.GetSymbolsGroupByName(GroupName);

                // Or create the new group.
                if (ParentGroup == null)
                {
                    // The group doesn't exist, create it.
                    ParentGroup = new SymbolsGroup(_AssociatedLink, null, null, GroupName);
                    ParentGroup.Origin = OriginType.ImportedFromHost;
                }
                else
                {
                    // Get group updated information.
                    ExistingSymbolListItem AnExistingSymbol;
                    // An existing group must also be in the existing-symbol map so it can be
                    // marked updated. Otherwise the update stops with an exception.
                    if (_ExistingSymbols.TryGetValue(GroupName, out AnExistingSymbol))
                    {
                        AnExistingSymbol.HasBeenUpdated = true;
                    }
                    else
                    {
                        // Once more something wrong...
                        throw new InvalidOperationException("Internal error Symbol Group not found");
                    }
                }
            }

            // Set the updated flag.
            TheExistingSymbol.HasBeenUpdated = true;

            TheExistingBasicSymbol.Name = SymbolName;
            // The symbol may move groups. A null ParentGroup means it now has no group.
            TheExistingBasicSymbol.GroupOwner = ParentGroup;
            if (PotentialFieldKind <= DataTypeKind.Unknown)
            {
                TheExistingBasicSymbol.DataTypeKind = PotentialFieldKind;
                TheExistingBasicSymbol.UserVisibleTypeName = GetUserDataTypeFromID(SymbolType);
                if (PotentialFieldKind == DataTypeKind.StringType || PotentialFieldKind == DataTypeKind.WStringType)
                    TheExistingBasicSymbol.StringLength = StringLength;
            }
            else
            {
                // Reset the used defined type.
                if (TheAttachedType.Origin == OriginType.ImportedFromHost)
                    TheExistingBasicSymbol.UserVisibleTypeName = DataTypeDefinition.Name;
                else
                    TheExistingBasicSymbol.UserVisibleTypeName = string.Empty;

                TheExistingBasicSymbol.AttachedType = TheAttachedType;
            }

            TheExistingBasicSymbol.Access = ResolveAccess(ASymbol.Attributes["Access"].Value);
            TheExistingBasicSymbol.Address.UnlocatedAddress.Name = FullName;

            // Indirect is reset on every update so a symbol that stopped being a pointer drops
            // Pointer_Simple.
            if (DataTypeDefinition != null && DataTypeDefinition.IsPointer)
                TheExistingBasicSymbol.Address.Indirect = IndirectAccessMode.Pointer_Simple;
            else
                TheExistingBasicSymbol.Address.Indirect = IndirectAccessMode.None;

            // Array are sub-element according to EVBEREN PacDrive.
            if (TheExistingBasicSymbol.ManageSubElements) UpdateSubSymbolAddress(TheExistingBasicSymbol, PotentialFieldKind, DataTypeDefinition != null && DataTypeDefinition.IsPointer);
        }
    }
}
