/*
 * Turns a symbol file into import rows by driving the symbol-sharing engine. A caller first picks
 * a format with SetSymbolFileInformation. EnumerateRowsAsync then has CreateLink build a link for
 * FilePath and streams RawData rows from it. The rows come in a fixed order: data types are
 * converted into VariableType objects in VariableTypesToAdd before any symbol is read, and symbol
 * rows look up their complex types there by name. Each variable row carries a device address, a
 * string length and a comment; the address is chosen by the link's format ID and by the symbol's
 * located or unlocated address. The link, its factory and two flags are instance state shared
 * across these steps, and the link is released when enumeration ends.
 */
namespace SymbolSharing.SymbolSharingModule
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    using Bellero.Shared;
    using Bellero.Shared.Extensions;

    using Domain.Core.Common;
    using Domain.Core.ImportExport;
    using Domain.Core.PropertySystem;
    using Domain.Core.SystemArchitecture;
    using Domain.Core.VariableManagement;

    using JaldeMex.SymbolSharing;
    using JaldeMex.SymbolSharing.Utility;

    /// <summary>
    /// One instance reads one equipment's file per enumeration and holds the engine link only while
    /// rows are being read.
    /// </summary>
    public class SymbolDataReader : ISymbolDataReader
    {
        /// <summary>
        /// Compared with the link's Format.ID; for this format, located child addresses and some
        /// structure member addresses come from TiaSymbolAddressHelper.
        /// </summary>
        private const string ApFormatStringConstant = "EM092";
        /// <summary>
        /// Compared with the link's Format.ID; only this format gets a checksum row, and its
        /// located child addresses go through XvmSymbolAddressHelper unless a structure sub-symbol
        /// already carries a network address.
        /// </summary>
        private const string XvmFormatStringConstant = "ES010_1";
        /// <summary>
        /// Prefixed to the file's extension to form a filter in the factory's style, e.g. FilePath
        /// "line.abc" gives "*.abc", and a file with no extension gives "*".
        /// </summary>
        private const string StarConstant = "*";
        /// <summary>
        /// Key read from the link's specific properties after a successful generation; its value is
        /// the path stored per equipment in SymbolEquipmentFilePathList.
        /// </summary>
        public const string AgLinkFile = "AGLinkFile";
        /// <summary>
        /// Key whose value tells ValidateFileGeneration whether the engine produced its file; the
        /// constants below it are the values that value is compared with.
        /// </summary>
        public const string FileNotGeneratedReason = "FileNotGeneratedReason";
        public const string FileGenerated = "FileGenerated";
        public const string SymbolLink = "SymbolLink";
        public const string ExistingFileWriteProtected = "ExistingFileWriteProtected";
        public const string EmptyFile = "Empty File";
        public const string ContainerContainsInvalidCharacters = "ContainerContainsInvalidCharacters";
        public const string TagContainsInvalidCharacters = "TagContainsInvalidCharacters";
        /// <summary>
        /// Joins equipment, folder, structure and member names, and splits member paths, e.g.
        /// "PLC1.Tank.Level".
        /// </summary>
        private const char DotSeparator = '.';
        /// <summary>
        /// Marks an array index in a member name; the text from it onward is cut off when a field
        /// is looked up by name.
        /// </summary>
        private const char OpeningSquareBracket = '[';
        private readonly IAppEnvService _appEnvService;
        /// <summary>
        /// Compared with the lower-cased extension of the link's identifier; a match turns on the
        /// IsUnityProFormat checks and the rule in CanCreateVariable.
        /// </summary>
        private const string XsyExtension = ".xsy";
        /// <summary>
        /// Reset by each CreateLink and set whenever the address helper asks for feedback; the
        /// checksum row reports it as SL_USESCOMPLEXTYPE, 1 when set and 0 otherwise.
        /// </summary>
        private bool _nestedUnallocatedVariablesFound;
        /// <summary>
        /// Set during the address lookup for a member when the helper gives an empty address for an
        /// .xsy source; GetVariableRawData turns it into one error row and clears it before the
        /// next member.
        /// </summary>
        private bool _isInvalidUnityProVariable;
        /// <summary>
        /// Created anew by each CreateLink and released with the link by DisposeLink;
        /// GetSymbolContainerList reads its container list.
        /// </summary>
        private LinkFactory _linkFactory;
        /// <summary>
        /// Set by CreateLink or EnumerateLinkRows; format checks, string-length lookups and the
        /// checksum read it, and DisposeLink removes it from the manager's list and nulls it.
        /// </summary>
        private ISymbolsLink _theLink;
        /// <summary>
        /// Null when SetSymbolFileInformation found no format at the index or was never called;
        /// CreateLink then reports the file as not supported.
        /// </summary>
        private SymbolFileInformation _symbolFileInformation;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        /// <summary>
        /// Not null-checked; only its MaxArrayElements is read, when array members are expanded.
        /// </summary>
        private readonly IApplicationLimits _applicationLimits;

        /// <summary>
        /// Cleared at the start of each enumeration and filled in row order from successful
        /// data-type rows, so a type can be found by name only after its row has passed; the
        /// address helper is given this list too.
        /// </summary>
        public IList<VariableType> VariableTypesToAdd { get; } = new List<VariableType>();

        /// <summary>
        /// Gains at most one entry per equipment, when the engine reports its file generated;
        /// nothing here clears it, so an equipment keeps its first path across reads.
        /// </summary>
        public IDictionary<Equipment, string> SymbolEquipmentFilePathList { get; set; } = new Dictionary<Equipment, string>();

        public SymbolDataReader(
            IAppEnvService appEnvService,
            IPropertyObjectFactory propertyObjectFactory,
            IApplicationLimits applicationLimits)
        {
            this._appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            this._propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
            this._applicationLimits = applicationLimits;
        }

        /// <summary>
        /// Holds nothing to release: the link and its factory are released by the finally block of
        /// EnumerateRowsAsync.
        /// </summary>
        public void Dispose()
        {
            // Not needed
        }

        public double Progress => 0.0;

        public string CurrentPath => null;

        /// <summary>
        /// Copied unchanged into every variable row.
        /// </summary>
        public string ScanRate { get; set; }

        /// <summary>
        /// Sent as plain text in the connection's first parameter when the connection asks for a
        /// password; a non-empty value also turns a failed link into an INVALID_PASSWORD row.
        /// </summary>
        public System.Security.SecureString Password { get; set; }

        /// <summary>
        /// Its extension picks the format filter, and the whole path names the connection.
        /// </summary>
        public string FilePath { get; set; }

        public int FilterIndex { get; set; }

        /// <summary>
        /// Root of every folder, structure and complex type name in the rows.
        /// </summary>
        public string EquipmentName { get; set; }

        /// <summary>
        /// Its InternalName selects the equipment-specific branches in CreateLink, and it keys
        /// SymbolEquipmentFilePathList.
        /// </summary>
        public Equipment Equipment { get; set; }

        /// <summary>
        /// Must run before EnumerateRowsAsync, since CreateLink matches the file against the format
        /// stored here; ElementAtOrDefault also gives null for a negative or too-large index.
        /// </summary>
        public void SetSymbolFileInformation(int filterIndex)
        {
            var symbolFormats = SymbolLinkHelper.GetSupportedSymbolFormats(this.Equipment, this._appEnvService.BelleRoDataPath).ToList();
            // With no format offered (no configuration for the equipment, or the engine refused its
            // modules) the information stays null, and CreateLink reports the file as not supported.
            this._symbolFileInformation = symbolFormats.ElementAtOrDefault(filterIndex);
        }

        /// <summary>
        /// Asked for a container name only when isSiemensTia is set and SelectedContainer is null;
        /// it must be set in that case, as it is invoked without a null check.
        /// </summary>
        public Func<IList<string>, string> SelectSymbolContainerCallback { get; set; }

        /// <summary>
        /// Set once the factory knows the container name, so a later read reuses it without the
        /// callback; when set, it is emitted as a row right after any link error.
        /// </summary>
        public string SelectedContainer { get; set; }

        /// <summary>
        /// Yields in this order: an optional link error, the selected container, then the link's
        /// rows; when no link was made, the sequence ends after the first two.
        /// </summary>
        public async IAsyncEnumerable<RawData> EnumerateRowsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The method does no asynchronous work; this already completed await is its only
            // await.
            await Task.CompletedTask.ConfigureAwait(true);
            // Types from an earlier read must not be found by name in this one.
            this.VariableTypesToAdd.Clear();

            try
            {
                // An error row does not end the read by itself: when the link was still made (an
                // uncompiled source, or a failed file-generation check), its rows follow the
                // error.
                RawData linkErrorRawData = this.CreateLink(this.Equipment);
                if (linkErrorRawData != null)
                {
                    yield return linkErrorRawData;
                }

                if (this.SelectedContainer != null)
                {
                    yield return SymbolDataReadHelper.GetSelectedContainerRawData(this.SelectedContainer);
                }

                // Covers every CreateLink path that made no link, including a container name the
                // factory doesn't know and a format that needs no connection.
                if (this._theLink == null)
                {
                    yield break;
                }

                foreach (RawData rawData in this.EnumerateLinkRows(this._theLink))
                {
                    yield return rawData;
                }
            }
            finally
            {
                // Runs when the rows run out, on an exception, or when the consumer disposes the
                // enumerator early, so the link never outlives one enumeration.
                this.DisposeLink();
            }
        }

        /// <summary>
        /// The rows a link gives once it stands behind the engine's checks: the equipment folder,
        /// data types, symbols, then the checksum. EnumerateRowsAsync reads the link CreateLink makes
        /// through it and releases it; a link handed in by another caller stays that caller's to release.
        /// </summary>
        internal IEnumerable<RawData> EnumerateLinkRows(ISymbolsLink link)
        {
            // Stored because the address and string-length helpers read the field rather than a
            // parameter.
            this._theLink = link;
            // The equipment's own folder row comes first; the group folders below are named under
            // it.
            yield return SymbolDataReadHelper.GetVariableFolderData(this.EquipmentName);

            // All data types are read before any symbol, because symbol rows resolve complex types
            // by name from VariableTypesToAdd.
            foreach (DataTypeListItem dataType in this._theLink.DataTypes)
            {
                foreach (RawData rawData in this.GetVariableTypeRawData(dataType))
                {
                    // Error rows are passed on but never converted, so a failed type can't be
                    // found by name later and symbols of that type become not-supported rows.
                    if (!rawData.HasError)
                    {
                        this.VariableTypesToAdd.Add(this.ConvertVariableTypeData(rawData));
                    }

                    yield return rawData;
                }
            }

            // Each top-level item starts with EquipmentName as its folder; groups replace it with
            // their dotted path.
            foreach (SymbolsListItem symbol in this._theLink.Symbols)
            {
                foreach (RawData rawData in this.GetVariableRawData(symbol, this.EquipmentName))
                {
                    yield return rawData;
                }
            }

            // Null for every format but the one in XvmFormatStringConstant.
            RawData checkSumRawData = this.GetEquipmentCheckSumRawData();
            if (checkSumRawData != null)
            {
                yield return checkSumRawData;
            }
        }

        double IImportDataReader.Progress => this.Progress;

        /// <summary>
        /// Can be called repeatedly, since both fields are nulled after release; the link leaves
        /// the manager's shared LinkList before it is disposed.
        /// </summary>
        private void DisposeLink()
        {
            if (this._theLink != null)
            {
                SymbolsSharingManager.LinkList.Remove(this._theLink);
                this._theLink.Dispose();
                this._theLink = null;
            }

            this.DisposeLinkFactory();
        }

        private void DisposeLinkFactory()
        {
            if (this._linkFactory != null)
            {
                this._linkFactory.Dispose();
                this._linkFactory = null;
            }
        }

        /// <summary>
        /// Returns an error row, or null when nothing failed; null does not mean a link exists,
        /// since a format that needs no connection or an unknown container also return null without
        /// one. The nested-variable flag is reset here so the checksum reflects only this read.
        /// </summary>
        internal RawData CreateLink(Equipment equipment)
        {
            this._nestedUnallocatedVariablesFound = false;
            this._linkFactory = SymbolsSharingManager.GetNewLinkFactory();
            // The engine gives no factory when it offers no format (for example when it refused
            // its modules); the file is then reported as not supported.
            if (this._linkFactory == null)
            {
                return GetSymbolNotImportedRawData();
            }

            string filter = StarConstant + Path.GetExtension(this.FilePath);
            bool isSiemensTia = equipment.InternalName == "SiemensTIAEquipment";
            bool isFenlevioEip = equipment.InternalName == "FenlevioEIPEquipment";
            // Fails when no factory filter matches the extension, or when the chosen format's
            // extension differs from the matching filter's.
            if (!this.FindSymbolFormat(this._symbolFileInformation, isSiemensTia, filter))
            {
                return GetSymbolNotImportedRawData();
            }

            // Picks the engine format by the chosen format's owner ID; the filter check above has
            // already ruled out a null _symbolFileInformation.
            this._linkFactory.SelectLinkFormat(this._symbolFileInformation.Owner.ID);

            // Generic formats stay off, so only the selected format may read the file.
            this._linkFactory.AllowGenericFormats = false;

            // With no connection to define, no link is made and the method returns null, so only
            // the container row, if any, is read.
            if (this._linkFactory.NeedToDefineConnection)
            {
                // The connection is named by the file path before its Status is read.
                this._linkFactory.Connection.IdentifierName = this.FilePath;

                if (this._linkFactory.Connection.Status == ConnectionStatus.PasswordRequired)
                {
                    if (this.Password != null)
                    {
                        this._linkFactory.Connection.Parameters[0].Value = SecureStringHelper.ConvertToUnSecureString(this.Password);
                    }
                    else
                    {
                        // Without a password the file is reported as not supported rather than
                        // prompted for.
                        return GetSymbolNotImportedRawData();
                    }
                }

                // For isFenlevioEip only, a busy device is reported as an unsupported version.
                if (isFenlevioEip && this._linkFactory.Connection.Status == ConnectionStatus.DeviceBusy)
                {
                    return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "FILE_IMPORT_FAILED_VERSION_NOT_SUPPORTED");
                }

                if (isSiemensTia)
                {
                    // A preselected name wins; otherwise the callback picks from
                    // GetSymbolContainerList, which leaves out null names and "AllPLC".
                    string container = this.SelectedContainer ?? this.SelectSymbolContainerCallback.Invoke(this.GetSymbolContainerList());
                    SymbolsContainerIdentifier selectedContainer = this._linkFactory.AvailableSymbolContainer.FindByIdentifier(container);
                    if (selectedContainer == null)
                    {
                        // An unknown name gives neither an error nor a link, so the read yields
                        // nothing more.
                        return null;
                    }

                    // Stored only after the factory has found it, so an unknown callback answer is
                    // not remembered.
                    this.SelectedContainer = container;

                    this._linkFactory.SelectSymbolsContainer(selectedContainer);
                }

                // This reader passes itself as the second argument.
                this._theLink = this._linkFactory.CreatesTheLink(null, this);

                // Runs before UpdateMode is set; a failed check leaves _theLink as created, which
                // may be null.
                RawData errorRawData = this.ValidateLinkCreation(isSiemensTia, equipment);
                if (errorRawData != null)
                {
                    return errorRawData;
                }

                this._theLink.UpdateMode = SymbolsLinkUpdateMode.ReadFromDevice;
            }

            return null;
        }

        /// <summary>
        /// Checks in this order: a missing link (wrong password or not supported), an uncompiled
        /// source, and then, for isSiemensTia only, the file-generation outcome.
        /// </summary>
        private RawData ValidateLinkCreation(bool isSiemensTia, Equipment equipment)
        {
            if (this._theLink == null)
            {
                // A link that failed while a password was given is reported as a wrong password.
                if (!string.IsNullOrEmpty(SecureStringHelper.ConvertToUnSecureString(this.Password)))
                {
                    return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INVALID_PASSWORD");
                }

                return GetSymbolNotImportedRawData();
            }

            if (this._theLink.SymbolsLinkSourceApplicativeStatus == SymbolsLinkSourceApplicativeStatus.NotSupportedUncompiled)
            {
                return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INFO_SYMBOLFILE_NOTSUPPORTED_UNCOMPILED");
            }

            if (!isSiemensTia)
            {
                return null;
            }

            return this.ValidateFileGeneration(equipment);
        }

        /// <summary>
        /// Maps the engine's FileNotGeneratedReason value to a result; only FileGenerated, for an
        /// equipment not yet listed and with a non-empty AGLinkFile path, succeeds and returns
        /// null.
        /// </summary>
        private RawData ValidateFileGeneration(Equipment equipment)
        {
            string otherProperties = this._theLink.SpecificLinkProperties.GetOtherProperties(FileNotGeneratedReason);
            switch (otherProperties)
            {
                case FileGenerated:
                    {
                        if (equipment != null && !this.SymbolEquipmentFilePathList.ContainsKey(equipment))
                        {
                            string value = this._theLink.SpecificLinkProperties.GetOtherProperties(AgLinkFile);
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Key absence was checked just above, so Add can't meet a
                                // duplicate.
                                this.SymbolEquipmentFilePathList.Add(equipment, value);
                                return null;
                            }
                            else
                            {
                                return GetSymbolNotImportedRawData();
                            }
                        }

                        break;
                    }

                case ExistingFileWriteProtected:
                    {
                        return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INFO_WRITE_PROTECTED_FILE_NOT_SUPPORTED");
                    }

                case EmptyFile:
                    {
                        return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INFO_STORAGE_FULL_IMPORT_FAILURE");
                    }

                case ContainerContainsInvalidCharacters:
                    {
                        return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INFO_SYMBOL_INVALID_CONTAINER_NAME");
                    }

                case TagContainsInvalidCharacters:
                    {
                        return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INFO_SYMBOL_INVALID_TAG_NAME");
                    }

                // No reason at all means the engine could not create its file.
                case null:
                    {
                        return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INFO_AGLINK_FILE_CREATION_FAILURE");
                    }
            }

            // Reached by any reason not listed above and by FileGenerated cases that did not
            // return.
            return GetSymbolNotImportedRawData();
        }

        private static RawData GetSymbolNotImportedRawData()
        {
            return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.FileImportFailedVersionNotSupported, "INFO_SYMBOLFILE_NOTSUPPORTED");
        }

        /// <summary>
        /// Needs the factory from CreateLink; the names keep the factory's order.
        /// </summary>
        public IList<string> GetSymbolContainerList()
        {
            var containerList = new List<string>();

            foreach (var item in this._linkFactory.AvailableSymbolContainer)
            {
                string fileName = item?.Name;
                // Null entries, null names and the exact name "AllPLC" are left out.
                if (fileName != null && !fileName.Equals("AllPLC"))
                {
                    containerList.Add(fileName);
                }
            }

            return containerList;
        }

        /// <summary>
        /// Walks nested groups depth first and yields the rows each leaf type gives. Named types
        /// yield nothing and arrays one row. Structures and function blocks yield a header and then
        /// member rows. Any other kind gives a DataTypeInvalid error.
        /// </summary>
        private IEnumerable<RawData> GetVariableTypeRawData(DataTypeListItem element)
        {
            if (element is DataTypesGroup group)
            {
                foreach (object subElement in group.DataTypes)
                {
                    foreach (RawData rawData in this.GetVariableTypeRawData(subElement as DataTypeListItem))
                    {
                        yield return rawData;
                    }
                }
            }
            else
            {
                // Every entry that is not a group is treated as a DataTypeBase.
                switch (((DataTypeBase)element).Kind)
                {
                    // Note: This level of data types can be skipped because they will defined by usage as attached data types of symbols
                    case ComplexDataTypeKind.Named:
                        {
                            yield break;
                        }

                    case ComplexDataTypeKind.Array:
                        {
                            yield return this.CreateArrayFromSymbol(element as ArrayDataType);
                            break;
                        }

                    case ComplexDataTypeKind.FunctionBlock:
                        {
                            foreach (RawData rawData in this.CreateFunctionBlockFromSymbol(element as FunctionBlockDataType))
                            {
                                yield return rawData;
                            }

                            break;
                        }

                    case ComplexDataTypeKind.Structure:
                        {
                            foreach (RawData rawData in this.CreateStructureFromSymbol(element as StructureDataType))
                            {
                                yield return rawData;
                            }

                            break;
                        }

                    default:
                        {
                            // e.g. a type "Pump" whose kind's primary name is "K" gives
                            // "Pump-(K)".
                            string value = element.FullName + "-(" + ((DataTypeBase)element).Kind.PrimaryName() + ")";
                            yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.DataTypeInvalid, value);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// A group yields a folder row and then recurses with its dotted folder name. A symbol
        /// yields its variable row and, for complex types, one row per expanded member. Where a
        /// type is unsupported or the address rule fails, it yields error rows.
        /// </summary>
        private IEnumerable<RawData> GetVariableRawData(IItemCommonProperties element, string folderName = null)
        {
            if (element is SymbolsGroup symbolsGroup)
            {
                // Built from the whole group chain, e.g. group "Tanks" under "Area" in equipment
                // "PLC1" gives "PLC1.Area.Tanks".
                folderName = $"{this.EquipmentName}.{GetFolderFullName(symbolsGroup)}";
                yield return SymbolDataReadHelper.GetVariableFolderData(folderName);

                foreach (var item in symbolsGroup.Symbols)
                {
                    foreach (RawData data in this.GetVariableRawData(item, folderName))
                    {
                        yield return data;
                    }
                }
            }
            else if (element is Symbol symbol)
            {
                // Unknown from here means the type is not primitive.
                VariableTypes variableType = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(symbol.DataTypeKind, symbol.UserVisibleTypeName);

                // Plc pointer data-type is not supported.
                if (symbol.UserVisibleTypeName.Contains("POINTER") && symbol.Address?.Indirect == IndirectAccessMode.Pointer)
                {
                    string value = symbol.Name + "- (" + symbol.UserVisibleTypeName + ")";
                    yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.DataTypeNotSupported, value);
                }
                else
                {
                    // A named type takes its primitive type from the overridden type instead of
                    // its own kind.
                    if (symbol.DataTypeKind == DataTypeKind.Named)
                    {
                        variableType = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(((NamedBasicDataType)symbol.AttachedType).OverridenType, symbol.UserVisibleTypeName);
                    }

                    bool isPrimitiveType = variableType != VariableTypes.Unknown;

                    if (isPrimitiveType)
                    {
                        // Checked before the address is built; a failure yields
                        // AppendMembersToAddress.
                        if (!CanCreateVariable(symbol))
                        {
                            yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.AppendMembersToAddress, symbol.Name);
                        }
                        else
                        {
                            // isDefaultNameEmpty is true, so GetDeviceAddress gets no default
                            // name.
                            var deviceAddressTuple = this.SetVariableProperties(symbol, variableType.ToString(), null, symbol.Name, string.Empty, true);
                            // false marks a top-level variable; its type text is the primitive's
                            // enum name.
                            yield return SymbolDataReadHelper.GetVariableRawData(folderName, this.EquipmentName, false, symbol.Name, variableType.ToString(), this.ScanRate, deviceAddressTuple);
                        }
                    }
                    else if (symbol.DataTypeKind == DataTypeKind.Array || symbol.DataTypeKind == DataTypeKind.Structure || symbol.DataTypeKind == DataTypeKind.FunctionBlock)
                    {
                        // Resolved only if the data-type pass converted a type of this name; a
                        // missing one yields DataTypeNotSupported.
                        var variableTypeData = this.GetVariableTypeFromName(symbol.AttachedType.Name);
                        if (variableTypeData == null)
                        {
                            string value = symbol.Name + "- (" + symbol.AttachedType.Name + ")";
                            yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.DataTypeNotSupported, value);
                        }
                        else
                        {
                            if (!CanCreateVariable(symbol))
                            {
                                yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.AppendMembersToAddress, symbol.Name);
                            }
                            else
                            {
                                string attachedType = symbol.AttachedType.Name;
                                // Array, structure and function-block types are named under the
                                // equipment, e.g. "PLC1" and "Recipe" give "PLC1.Recipe"; other
                                // attached types keep their own name.
                                if (symbol.AttachedType is ArrayDataType || symbol.AttachedType is StructureDataType || symbol.AttachedType is FunctionBlockDataType)
                                {
                                    attachedType = this.EquipmentName + DotSeparator + symbol.AttachedType.Name;
                                }

                                // Here the default name is passed: the address from
                                // GetArrayAddress for arrays, the symbol's name otherwise.
                                var deviceAddressTuple = this.SetVariableProperties(symbol, variableTypeData.ElementTypeName, variableTypeData, symbol.Name, string.Empty);
                                yield return SymbolDataReadHelper.GetVariableRawData(folderName, this.EquipmentName, false, symbol.Name, attachedType, this.ScanRate, deviceAddressTuple);

                                // set the mapped address if applicable
                                var complexChildrenNames = new List<(string, string)>();
                                // Lists every member path with its element type, depth first, e.g.
                                // "Recipe.Step" followed by the members of Step.
                                this.FillUdtChildNamesRecursively(variableTypeData, symbol.Name, complexChildrenNames);
                                // Counts members in list order and is passed to the address
                                // helper.
                                int index = 0;
                                bool deviceAddressRecalculationNeeded = false;
                                foreach ((string, string) complexItem in complexChildrenNames)
                                {
                                    // The parent name is passed, so the string length follows the
                                    // member path and no default name is used.
                                    deviceAddressTuple = this.SetVariableProperties(symbol, complexItem.Item2, variableTypeData, complexItem.Item1, symbol.Name, true, index);
                                    // The flag was set inside the address lookup for this member;
                                    // its error row comes before the member's row, which is still
                                    // yielded.
                                    if (this._isInvalidUnityProVariable)
                                    {
                                        yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.BooleanVariablesNotAllowed, complexItem.Item1);
                                        this._isInvalidUnityProVariable = false;
                                    }

                                    // A non-primitive member keeps no address, only its string
                                    // length and comment.
                                    if (!VariableType.IsPrimitiveType(complexItem.Item2))
                                    {
                                        deviceAddressTuple.Item2 = string.Empty;
                                    }

                                    yield return SymbolDataReadHelper.GetVariableRawData(folderName, this.EquipmentName, true, complexItem.Item1, complexItem.Item2, this.ScanRate, deviceAddressTuple);

                                    // Any member whose address comes back as the literal
                                    // "Unaligned Address" makes the whole symbol's addresses be
                                    // recomputed once, after all members.
                                    if (deviceAddressTuple.Item2 == "Unaligned Address")
                                    {
                                        deviceAddressRecalculationNeeded = true;
                                    }

                                    index++;
                                }

                                if (deviceAddressRecalculationNeeded)
                                {
                                    // Address rows for the symbol and for all members follow its
                                    // variable rows.
                                    IEnumerable<RawData> unallocatedSymbols = this.RecalculateUnAllocatedDeviceAddress(symbol, variableTypeData, complexChildrenNames);
                                    foreach (RawData item in unallocatedSymbols)
                                    {
                                        yield return item;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string value = symbol.Name + "- (" + symbol.UserVisibleTypeName + ")";
                        yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.DataTypeNotSupported, value);
                    }
                }
            }
        }

        /// <summary>
        /// Yields an address row for the symbol at index 0 and then one per member, with indexes
        /// counting from 0, so the first member shares index 0 with the symbol; e.g. members a and
        /// b get 0 and 1.
        /// </summary>
        private IEnumerable<RawData> RecalculateUnAllocatedDeviceAddress(Symbol symbol, VariableType variableType, List<(string, string)> childNames)
        {
            string deviceAddress = this.GetUnlocatedAddress(symbol, symbol.Name, variableType, 0);
            yield return SymbolDataReadHelper.GetDeviceAddressRawData(symbol.Name, deviceAddress);

            int index = 0;
            foreach (string name in childNames.Select(c => c.Item1))
            {
                deviceAddress = this.GetUnlocatedAddress(symbol, name, variableType, index);
                index++;
                yield return SymbolDataReadHelper.GetDeviceAddressRawData(name, deviceAddress);
            }
        }

        /// <summary>
        /// Builds one row from the link's identification properties plus SL_USESCOMPLEXTYPE;
        /// ToDictionary and Add throw on a name that is already present.
        /// </summary>
        private RawData GetEquipmentCheckSumRawData()
        {
            if (this._theLink.Format.ID == XvmFormatStringConstant)
            {
                var equipmentAttributes = this._theLink.SpecificLinkProperties.GetListOfIdentificationProperties()
                    .ToDictionary(propertyName => propertyName, propertyName => this._theLink.SpecificLinkProperties.GetIdentificationProperties(propertyName));
                // Convert.ToInt32 turns the flag into 1 or 0.
                equipmentAttributes.Add("SL_USESCOMPLEXTYPE", Convert.ToInt32(this._nestedUnallocatedVariablesFound).ToString(CultureInfo.CurrentCulture));
                if (equipmentAttributes.Count > 0)
                {
                    return SymbolDataReadHelper.PrepareEquipmentChecksumRawData(0, equipmentAttributes, this.EquipmentName);
                }
            }

            return null;
        }

        /// <summary>
        /// Recurses up ParentGroup, e.g. "Pumps" under "Tanks" under "Area" gives
        /// "Area.Tanks.Pumps".
        /// </summary>
        private static string GetFolderFullName(SymbolsGroup group)
        {
            string result = group.Name;
            if (group.ParentGroup != null)
            {
                result = GetFolderFullName(group.ParentGroup) + DotSeparator + result;
            }

            return result;
        }

        /// <summary>
        /// Yields one array row whose index text joins the dimensions as "start..end". The element
        /// type is the attached type's name, or a named type's primitive. With no attached type it
        /// is the primitive for the element kind, and an unknown kind gives DataTypeInvalid.
        /// </summary>
        private RawData CreateArrayFromSymbol(ArrayDataType dataType)
        {
            string name = dataType.Name;
            if (dataType.AttachedType != null)
            {
                string defaultText = string.Empty;
                string variableType = dataType.AttachedType.Name;
                if (dataType.DataTypeKind == DataTypeKind.Named)
                {
                    VariableTypes type = VariableTypes.Unknown;

                    // Note: not only basic types, but also string and datetime can have attached names
                    // The override type maps as a named structure field's does (the engine gives one
                    // kind several names, so the kind's own name is no type name). A type that is
                    // not a named basic type leaves the element type Unknown.
                    if (dataType.AttachedType is NamedBasicDataType namedType)
                    {
                        type = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(namedType.OverridenType, namedType.UserVisibleTypeName);
                    }

                    // The text comes from PrimitiveValueConverter here, not from the enum name,
                    // and a non-basic attached type converts Unknown.
                    variableType = PrimitiveValueConverter.ConvertToString(type);
                }

                // e.g. dimensions 0..9 and 1..3 give ",0..9,1..3".
                defaultText = dataType.Dimensions.Cast<ArrayDimension>().Aggregate(defaultText, (current, dimension) => current + ("," + dimension.StartIndex.ToString() + ".." + dimension.EndIndex.ToString()));

                // Removes the leading comma, leaving "0..9,1..3".
                string indexType = defaultText.TrimStart(',');
                return SymbolDataReadHelper.GetArrayRawData(this.EquipmentName, dataType.StringLength, name, variableType, indexType);
            }
            else
            {
                VariableTypes variableType = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(dataType.DataTypeKind, dataType.ElementUserVisibleTypeName);
                if (variableType != VariableTypes.Unknown)
                {
                    string defaultText = string.Empty;
                    string variableTypeName = variableType.ToString();
                    defaultText = dataType.Dimensions.Cast<ArrayDimension>().Aggregate(defaultText, (current, dimension) => current + ("," + dimension.StartIndex.ToString() + ".." + dimension.EndIndex.ToString()));
                    string indexType = defaultText.TrimStart(',');
                    return SymbolDataReadHelper.GetArrayRawData(this.EquipmentName, dataType.StringLength, name, variableTypeName, indexType);
                }
                else
                {
                    string value = dataType.Name + "-(" + dataType.DataTypeKind.PrimaryName() + ")";
                    return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.DataTypeInvalid, value);
                }
            }
        }

        /// <summary>
        /// Yields nothing for a null or unnamed block. Otherwise it yields a header row, then
        /// members from inputs, outputs, in-outs and parameters in that order, each named
        /// "Block.Member".
        /// </summary>
        private IEnumerable<RawData> CreateFunctionBlockFromSymbol(FunctionBlockDataType structureDataType)
        {
            if (structureDataType?.Name != null)
            {
                yield return SymbolDataReadHelper.GetStructureRawData(this.EquipmentName, structureDataType.Name);
                string structName = structureDataType.Name;
                foreach (RawData data in this.AddStructElement(structureDataType.InputFields, structName))
                {
                    yield return data;
                }

                foreach (RawData data in this.AddStructElement(structureDataType.OutputFields, structName))
                {
                    yield return data;
                }

                foreach (RawData data in this.AddStructElement(structureDataType.InOutFields, structName))
                {
                    yield return data;
                }

                foreach (RawData data in this.AddStructElement(structureDataType.Parameters, structName))
                {
                    yield return data;
                }
            }
        }

        /// <summary>
        /// Yields a header row and then one element row per field, named "Structure.Field", or a
        /// DataTypeInvalid row for a field that has no attached type and no known primitive type.
        /// </summary>
        private IEnumerable<RawData> CreateStructureFromSymbol(StructureDataType structureDataType)
        {
            yield return SymbolDataReadHelper.GetStructureRawData(this.EquipmentName, structureDataType.Name);
            foreach (Field item in structureDataType.Fields)
            {
                if (item.AttachedType != null)
                {
                    // The type text is the enum name; it is "Unknown" when the attached type is
                    // not a named basic type, and that case makes no error row.
                    if (item.DataTypeKind == DataTypeKind.Named)
                    {
                        VariableTypes overridenType = VariableTypes.Unknown;
                        if (item.AttachedType is NamedBasicDataType overridenTypeContainer)
                        {
                            overridenType = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(overridenTypeContainer.OverridenType, overridenTypeContainer.UserVisibleTypeName);
                        }

                        string variableType = overridenType.ToString();
                        yield return SymbolDataReadHelper.GetStructureElementRawData(this.EquipmentName, structureDataType.Name + DotSeparator + item.Name, variableType, item.StringLength);
                    }
                    else
                    {
                        // Other attached types are referred to by their name.
                        yield return SymbolDataReadHelper.GetStructureElementRawData(this.EquipmentName, structureDataType.Name + DotSeparator + item.Name, item.AttachedType.Name, item.StringLength);
                    }
                }
                else
                {
                    VariableTypes overridenType = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(item.DataTypeKind, item.UserVisibleTypeName);
                    if (item.DataTypeKind == DataTypeKind.Named)
                    {
                        if (item.AttachedType is NamedBasicDataType attachedBasicDataType)
                        {
                            overridenType = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(attachedBasicDataType.OverridenType, item.UserVisibleTypeName);
                        }
                    }

                    // Only fields without an attached type can give this error.
                    if (overridenType == VariableTypes.Unknown)
                    {
                        yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.DataTypeInvalid, item.Name + " - (" + item.UserVisibleTypeName + ")");
                    }
                    else
                    {
                        string variableType = overridenType.ToString();
                        yield return SymbolDataReadHelper.GetStructureElementRawData(this.EquipmentName, structureDataType.Name + DotSeparator + item.Name, variableType, item.StringLength);
                    }
                }
            }
        }

        /// <summary>
        /// Works like the structure fields, but attached types are used by name with no named-type
        /// override; the error text uses FullName and falls back to Name.
        /// </summary>
        private IEnumerable<RawData> AddStructElement(FieldList fields, string structureName)
        {
            foreach (Field item in fields)
            {
                if (item.AttachedType != null)
                {
                    yield return SymbolDataReadHelper.GetStructureElementRawData(this.EquipmentName, structureName + DotSeparator + item.Name, item.AttachedType.Name, item.StringLength);
                }
                else
                {
                    VariableTypes variableType = SymbolTypeManager.GetTypeFromSymbolDataTypeKind(item.DataTypeKind, item.UserVisibleTypeName);
                    if (variableType != VariableTypes.Unknown)
                    {
                        string variableTypeName = variableType.ToString();

                        yield return SymbolDataReadHelper.GetStructureElementRawData(this.EquipmentName, structureName + DotSeparator + item.Name, variableTypeName, item.StringLength);
                    }
                    else
                    {
                        string value = (!string.IsNullOrEmpty(item.FullName) ? item.FullName : item.Name) + " - (" + item.UserVisibleTypeName + ")";
                        yield return SymbolDataReadHelper.GetErrorRawData(ErrorTypes.DataTypeInvalid, value);
                    }
                }
            }
        }

        /// <summary>
        /// The first match wins, and structure element entries are never matched, so an element
        /// that shares a type's name can't stand in for the type.
        /// </summary>
        private VariableType GetVariableTypeFromName(string variableTypeName) =>
            this.VariableTypesToAdd.FirstOrDefault(v => v.Name == variableTypeName && !v.IsUdtStructureElement);

        /// <summary>
        /// Builds a VariableType from a data-type row's columns; returns null when the factory does
        /// not give a VariableType.
        /// </summary>
        private VariableType ConvertVariableTypeData(RawData rawData)
        {
            var result = this._propertyObjectFactory.CreatePropertyObject(ObjectType.VariableType, null, null) as VariableType;
            if (result == null)
            {
                return null;
            }

            // Every converted type gets a fresh identity, which element rows use as their
            // ParentId.
            result.UniqueId = Guid.NewGuid();
            result.ElementTypeName = rawData["ElementType"];

            // An unparsable or missing Size keeps the object's default length.
            if (rawData["Size"].TryParseToInt32(out int result32))
            {
                result.StringLength = result32;
            }

            result.Dimension = rawData["Dimensions"];
            // Empty becomes null, so array expansion treats the type as having no dimension.
            if (result.Dimension == string.Empty)
            {
                result.Dimension = null;
            }

            result.Name = rawData["Name"];
            if (rawData["IsSymbolType"].TryParseToBoolean(out var isSymbolType))
            {
                result.IsSymbolType = isSymbolType;
            }

            // Column 0 holds the row kind; only element rows are tied to a parent.
            if (rawData[0] == "StructureElement")
            {
                SetParentUniqueId(result, this.VariableTypesToAdd);
            }

            return result;
        }

        /// <summary>
        /// Splits "Parent.Child". When a top-level type named Parent was converted earlier, it
        /// takes the element as a child, and the element gets ParentId and a shorter name, e.g.
        /// "Motor.Speed" becomes child "Speed" of "Motor".
        /// </summary>
        private static void SetParentUniqueId(VariableType variableType, IList<VariableType> variableTypes)
        {
            var splitVariableTypeNames = variableType.Name.Split(DotSeparator);

            // Names with more than one dot are left untouched.
            if (splitVariableTypeNames.Length > 2)
            {
                return;
            }

            var parentType = variableTypes.FirstOrDefault(x => x.Name == splitVariableTypeNames[0] && !x.IsUdtStructureElement);
            if (parentType != null)
            {
                // A second child of the same name is not attached, and its name stays whole.
                if (parentType.Children.Any(v => v.Name == splitVariableTypeNames[1]))
                {
                    // Duplicate variable type found. Don't add.
                    return;
                }

                parentType.Children.Add(variableType);
                variableType.ParentId = parentType.UniqueId;
                variableType.Name = splitVariableTypeNames[1];
            }
            else
            {
                variableType.Name = splitVariableTypeNames[0];
            }
        }

        /// <summary>
        /// Appends (name, element type) pairs depth first. A structure adds each child as
        /// "prefix.child" and then that child's own members when its type is known. An array checks
        /// its dimension against MaxArrayElements and appends element names to the prefix.
        /// </summary>
        private void FillUdtChildNamesRecursively(VariableType udtType, string namePrefix, ICollection<(string, string)> childNameAndDataTypes)
        {
            if (udtType == null)
            {
                return;
            }

            if (udtType.IsUdtStructure)
            {
                foreach (VariableType child in udtType.Children)
                {
                    string childName = $"{namePrefix}{DotSeparator}{child.Name}";
                    var variableType = this.GetVariableTypeFromName(child.ElementTypeName);
                    if (variableType != null)
                    {
                        childNameAndDataTypes.Add((childName, child.ElementTypeName));
                        // Added before the recursion, so a parent pair comes before its members.
                        this.FillUdtChildNamesRecursively(variableType, childName, childNameAndDataTypes);
                    }
                    else
                    {
                        childNameAndDataTypes.Add((childName, child.ElementTypeName));
                    }
                }
            }
            else if (udtType.IsUdtArray)
            {
                string dataType = udtType.ElementTypeName;
                string dimension = udtType.Dimension;
                // A missing or invalid dimension adds no elements.
                if (dimension == null || !VariableHelper.ValidateDimension(dimension, this._applicationLimits.MaxArrayElements, true))
                {
                    return;
                }

                IReadOnlyCollection<string> arrayElements = VariableHelper.EnumerateElementNames(string.Empty, dimension, this._applicationLimits.MaxArrayElements);
                var childDataType = this.GetVariableTypeFromName(dataType);
                // Elements of a known complex type are expanded into their members and not listed
                // themselves; primitive or unknown element types list each element with the
                // array's element type.
                if (!VariableType.IsPrimitiveType(dataType) && childDataType != null)
                {
                    arrayElements.ForEach(e =>
                    {
                        // Element names from VariableHelper are appended directly to the prefix,
                        // with no separator.
                        string childName = $"{namePrefix}{e}";
                        this.FillUdtChildNamesRecursively(childDataType, childName, childNameAndDataTypes);
                    });
                }
                else
                {
                    childNameAndDataTypes.AddRange(arrayElements.Select(e => ($"{namePrefix}{e}", dataType)), 0);
                }
            }
        }

        /// <summary>
        /// A string length is resolved only for STRING and WSTRING (arrays of characters and of Int16); every other type gives
        /// 0. For members, it walks the attached type along the member path and falls back to the
        /// child type's own length.
        /// </summary>
        private int SetStringLength(SymbolBase symbol, string userVisibleTypeName, VariableType variableType, string subSymbolName = null)
        {
            if (!string.Equals(userVisibleTypeName, VariableTypes.STRING.ToString(), StringComparison.OrdinalIgnoreCase)
                && !string.Equals(userVisibleTypeName, VariableTypes.WSTRING.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            if (symbol.AttachedType != null && subSymbolName != null)
            {
                string[] subSymbolNames = subSymbolName.Split(DotSeparator);
                // Drops the leading segment, e.g. "Recipe.Name" becomes "Name", so the path is
                // relative to the symbol's type.
                if (subSymbolNames.Length > 1 && subSymbolName.Contains(subSymbolNames[0] + DotSeparator))
                {
                    subSymbolName = subSymbolName.Substring(subSymbolName.IndexOf(DotSeparator) + 1);
                }

                // An indexed member of an array is resolved on the first sub-symbol, with the same
                // path.
                if (symbol.AttachedType is ArrayDataType && new Regex(@"\[([^]]+)\]").Match(subSymbolName).Success)
                {
                    if (symbol.SubSymbols != null)
                    {
                        return SetStringLength(symbol.SubSymbols[0], userVisibleTypeName, variableType, subSymbolName);
                    }
                }

                int result = this.GetStringLengthFromAttachedType(symbol.AttachedType, subSymbolName);
                // A zero from the type walk falls back to the child of that name in the converted
                // type.
                if (result == 0 && variableType.Children.TryGetValue(subSymbolName, out VariableType child))
                {
                    result = child.StringLength;
                }

                return result;
            }

            // Top-level symbols, and symbols with no attached type, use their own length.
            return symbol.StringLength;
        }

        /// <summary>
        /// Gathers the string length, device address and comment for one row. A parent name
        /// switches the string length to the member path, and isDefaultNameEmpty decides whether
        /// GetDeviceAddress gets a default name.
        /// </summary>
        private (int stringLength, string deviceAddress, string comment) SetVariableProperties(
            Symbol symbol,
            string elementType,
            VariableType variableType,
            string childName,
            string parentName,
            bool isDefaultNameEmpty = false,
            int index = -1)
        {
            int stringLength = string.IsNullOrEmpty(parentName)
                ? this.SetStringLength(symbol, elementType, variableType)
                : this.SetStringLength(symbol, elementType, variableType, childName);

            string deviceAddress = isDefaultNameEmpty
                ? this.GetDeviceAddress(symbol, childName, parentName, variableType, index: index)
                : this.GetDeviceAddress(symbol, childName, parentName, variableType, symbol.DataTypeKind == DataTypeKind.Array ? GetArrayAddress(symbol) : symbol.Name, index);
            string comment = SetComment(symbol);
            return (stringLength, deviceAddress, comment);
        }

        /// <summary>
        /// Gives the default language's text only when the comment lists at least one language;
        /// otherwise empty.
        /// </summary>
        private static string SetComment(Symbol symbol)
        {
            if (symbol.Comment != null && symbol.Comment.Languages.Length > 0 && symbol.Comment.DefaultUsedLanguage != null)
            {
                return symbol.Comment.DefaultUsedLanguage;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds an array's address: an access-mode prefix, then the network address when located,
        /// the unlocated name when not internally addressed, or else "[base] {offset}"; e.g.
        /// predefined indirect access with base 3 and offset 16 gives "Indirect:[3] {16}".
        /// </summary>
        private static string GetArrayAddress(Symbol symbol)
        {
            string result = string.Empty;
            switch (symbol.Address.Indirect)
            {
                case IndirectAccessMode.Pointer:
                    {
                        result = "Pointer:";
                        break;
                    }

                case IndirectAccessMode.PreDefinedIndirect:
                    {
                        result = "Indirect:";
                        break;
                    }
            }

            if (symbol.Address.IsLocated)
            {
                result += symbol.Address.NetworkAddress;
            }
            else if (!symbol.Address.UnlocatedAddress.InternalAddressing)
            {
                result += symbol.Address.UnlocatedAddress.Name;
            }
            else
            {
                result = result + OpeningSquareBracket + symbol.Address.UnlocatedAddress.Base.ToString(CultureInfo.InvariantCulture) + "] {" + symbol.Address.UnlocatedAddress.Offset.ToString(CultureInfo.InvariantCulture) + "}";
            }

            return result;
        }

        /// <summary>
        /// A new helper over the current VariableTypesToAdd is made for each call; its feedback
        /// signal sets the flag reported in the checksum.
        /// </summary>
        private string GetUnlocatedAddress(Symbol symbol, string childName, VariableType variableType, int index)
        {
            XvmSymbolAddressHelper addressHelper = new XvmSymbolAddressHelper(this.VariableTypesToAdd);
            var (result, trackFeedback) = addressHelper.GetUnlocatedAddress(symbol, childName, variableType, index);
            if (trackFeedback)
            {
                this.RaiseComplexVariableFeedbackWarning();
            }

            return result;
        }

        private void RaiseComplexVariableFeedbackWarning()
        {
            this._nestedUnallocatedVariablesFound = true;
        }

        /// <summary>
        /// Tries in order: internally addressed unlocated symbols through the helper, then a
        /// network address, then the default name, then the child name when no unlocated address
        /// exists, and finally the tag-based rules.
        /// </summary>
        private string GetDeviceAddress(Symbol symbol, string childName, string parentName, VariableType variableType, string defaultName = null, int index = -1)
        {
            if (!symbol.Address.IsLocated && symbol.Address.UnlocatedAddress != null && symbol.Address.UnlocatedAddress.InternalAddressing)
            {
                return this.GetUnlocatedAddress(symbol, childName, variableType, index);
            }

            if (!string.IsNullOrEmpty(symbol.Address.NetworkAddress))
            {
                return this.GetNetworkAddressName(symbol, index, childName, variableType);
            }

            if (!string.IsNullOrEmpty(defaultName))
            {
                return GetAddressForParent(symbol, defaultName);
            }

            return symbol.Address.UnlocatedAddress == null ? childName : this.GetAddressForTagBasedVariable(symbol, childName, parentName);
        }

        /// <summary>
        /// Top-level variables take the unlocated name. Members of structure or function-block
        /// symbols are built from the prefix that GetSymbolAddressName gives. Other members swap
        /// the symbol's name in the parent path for its unlocated name.
        /// </summary>
        private string GetAddressForTagBasedVariable(Symbol symbol, string variableName, string parentName)
        {
            string result;
            if (string.IsNullOrEmpty(parentName))
            {
                result = symbol.Address.UnlocatedAddress.Name;
            }
            else
            {
                bool isStructOrFb = symbol.AttachedType is StructureDataType || symbol.AttachedType is FunctionBlockDataType;
                if (isStructOrFb)
                {
                    // A name containing ':' is used whole as the prefix, with a dot added.
                    if (symbol.Address.UnlocatedAddress.Name.Contains(':'))
                    {
                        if (new Regex(@"\[([^]]+)\]").Match(variableName).Success)
                        {
                            // sample: variableName - Sine_Arry[1,1,1][32767]
                            // For arrays variable spliting required here to get the individual variables from array
                            string[] nameArray = variableName.Split(new char[] { DotSeparator }, 2);
                            // Only the text after the first dot is kept, e.g. "Motor.Data[1]"
                            // gives "Data[1]".
                            string getFirstName = nameArray.Last();
                            result = GetSymbolAddressName(symbol) + getFirstName;
                        }
                        else
                        {
                            // For 'VAR_INPUT Gamma1 : BOOL;' since it's coming as StructureDataType, name splitting is required here
                            string splitName = variableName.Split(DotSeparator).Last();
                            result = GetSymbolAddressName(symbol) + splitName;
                        }
                    }
                    else
                    {
                        // Without ':', this format goes to TiaSymbolAddressHelper; other formats
                        // append the whole variable name.
                        if (this._theLink != null && this._theLink.Format.ID == ApFormatStringConstant)
                        {
                            result = GetLocatedAddressForTiaSymbol(symbol, variableName);
                        }
                        else
                        {
                            result = GetSymbolAddressName(symbol) + variableName;
                        }
                    }
                }
                else
                {
                    if (new Regex(@"\[([^]]+)\]").Match(variableName).Success)
                    {
                        // First the substring is got from variable name base on address name length
                        // sample1: variableName - Calc_DUT_AND_Array[1][2] : next string gives [1][2]
                        // sample2: variableName - REGX1[1].Gamma1           : next string gives [1].Gamma1
                        string variableIndex = variableName.Substring(parentName.Length);

                        // When the name lacks the symbol's FullName, or the parent is itself
                        // indexed, the prefix is joined to the whole name; otherwise the parent
                        // part is rewritten.
                        result = !variableName.Contains(symbol.FullName)
                            ? GetSymbolAddressName(symbol) + variableName
                            : parentName.Contains("[")
                                ? GetSymbolAddressName(symbol) + variableName
                                : GetDeviceAddressForChildElements(symbol, variableName, variableIndex, parentName);
                    }
                    else
                    {
                        // sample 'Gamma1'            : After remove parentname 'REGX1ON' it becomes '.Gamma1'
                        // sample 'DB_symbol[0].Data' : After remove parentname in UDT variable gives '.Data'
                        string variableSequence = variableName.Substring(parentName.Length);
                        result = GetDeviceAddressForChildElements(symbol, variableName, variableSequence, parentName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// symbol.FullName is used as a regular-expression pattern, and every match in parentName
        /// becomes the unlocated name; e.g. FullName "Tank", parent "Tank", unlocated name
        /// "DB1.Tank" and child ".Level" give "DB1.Tank.Level". A parent without FullName gives the
        /// variable name unchanged.
        /// </summary>
        private static string GetDeviceAddressForChildElements(Symbol symbol, string variableName, string childName, string parentName)
        {
            string result;
            if (parentName.Contains(symbol.FullName))
            {
                Regex regex = new Regex(symbol.FullName);
                result = regex.Replace(parentName, symbol.Address.UnlocatedAddress.Name) + childName;
            }
            else
            {
                result = variableName;
            }

            return result;
        }

        /// <summary>
        /// A located symbol that also has an unlocated address keeps the default name; otherwise
        /// the result is the unlocated name, which is null when there is none.
        /// </summary>
        private static string GetAddressForParent(SymbolBase symbol, string defaultName)
        {
            if (symbol.Address.IsLocated && symbol.Address.UnlocatedAddress != null)
            {
                return defaultName;
            }

            return symbol.Address.UnlocatedAddress?.Name;
        }

        /// <summary>
        /// Members of a located complex symbol are resolved per format; otherwise a located symbol
        /// prefers a non-blank unlocated name over its network address.
        /// </summary>
        private string GetNetworkAddressName(Symbol symbol, int index, string childName, VariableType variableType)
        {
            string result;
            if (variableType != null && symbol.Address.IsLocated)
            {
                result = this.GetAddressForLocatedChildSymbol(symbol, childName, index, variableType);
            }
            else
            {
                result = symbol.Address.IsLocated && symbol.Address.UnlocatedAddress != null && !string.IsNullOrWhiteSpace(symbol.Address.UnlocatedAddress.Name) ? symbol.Address.UnlocatedAddress.Name : symbol.Address.NetworkAddress;
            }

            return result;
        }

        /// <summary>
        /// Chooses by format ID: TiaSymbolAddressHelper, a sub-symbol or helper address for the XVM
        /// format, or otherwise the prefix plus the child name; without a link the address is
        /// empty.
        /// </summary>
        private string GetAddressForLocatedChildSymbol(Symbol symbol, string childName, int index, VariableType variableType)
        {
            if (this._theLink == null)
            {
                return string.Empty;
            }

            if (this._theLink.Format.ID == ApFormatStringConstant)
            {
                return GetLocatedAddressForTiaSymbol(symbol, childName);
            }

            if (this._theLink.Format.ID == XvmFormatStringConstant)
            {
                string address;
                if (TryGetLocatedAddressForXvmChildElements(symbol, childName, out address))
                {
                    return address;
                }

                string unlocatedAddress = this.GetUnlocatedAddress(symbol, childName, variableType, index);

                // An empty address for an .xsy source marks the member for a
                // BooleanVariablesNotAllowed row; the empty address is still returned.
                if (string.IsNullOrEmpty(unlocatedAddress) && IsUnityProFormat(symbol.AttachedToLink.Connection.IdentifierName))
                {
                    this._isInvalidUnityProVariable = true;
                }

                return unlocatedAddress;
            }

            return GetSymbolAddressName(symbol) + childName;
        }

        private static string GetLocatedAddressForTiaSymbol(Symbol symbol, string childName)
        {
            return TiaSymbolAddressHelper.GetAddressForLocatedChildSymbol(symbol, childName);
        }

        /// <summary>
        /// With ':' the result is the whole name plus a dot; otherwise it is the name up to and
        /// including its last dot, e.g. "DB1.Tank" gives "DB1.", and a name without a dot gives an
        /// empty prefix.
        /// </summary>
        private static string GetSymbolAddressName(Symbol symbol)
        {
            if (symbol.Address.UnlocatedAddress.Name.Contains(':'))
            {
                return symbol.Address.UnlocatedAddress.Name + ".";
            }

            return symbol.Address.UnlocatedAddress.Name.Substring(0, symbol.Address.UnlocatedAddress.Name.LastIndexOf(DotSeparator) + 1);
        }

        /*Function to check whether Symbol importing is from XVM (Unity pro)*/
        private static bool IsUnityProFormat(string path)
        {
            // The path is lower-cased first, so ".XSY" also matches.
            return Path.GetExtension(path.ToLower(CultureInfo.CurrentCulture)).Equals(XsyExtension);
        }

        /// <summary>
        /// Succeeds only when the sub-symbol found for the member is of structure kind, judged by
        /// its own attached type or, when it has none, by the parent's; a miss in GetSubSymbolBase
        /// returns the symbol itself, so its own type decides.
        /// </summary>
        private bool TryGetLocatedAddressForXvmChildElements(Symbol symbol, string childName, out string addressNetworkAddress)
        {
            SymbolBase childSymbol = GetSubSymbolBase(symbol, childName);
            if (childSymbol != null)
            {
                if (childSymbol.AttachedType != null
                    ? childSymbol.AttachedType.Kind == ComplexDataTypeKind.Structure
                    : symbol.AttachedType.Kind == ComplexDataTypeKind.Structure)
                {
                    addressNetworkAddress = childSymbol.Address.NetworkAddress;
                    return true;
                }
            }

            addressNetworkAddress = string.Empty;
            return false;
        }

        /// <summary>
        /// Descends one level per call, by attached type. A named type looks up a sub-symbol with
        /// its own name, and an array uses the last dotted segment. Any other type uses the second
        /// segment without its index and removes the first segment from the path. With no match,
        /// the given symbol comes back.
        /// </summary>
        internal static SymbolBase GetSubSymbolBase(SymbolBase subSymbol, string defaultName)
        {
            SymbolBase result = null;
            if (subSymbol.AttachedType is NamedBasicDataType)
            {
                result = subSymbol.SubSymbols?.GetByName(subSymbol.Name);
            }
            else if (subSymbol.AttachedType is ArrayDataType)
            {
                result = subSymbol.SubSymbols?.GetByName(defaultName.Split(DotSeparator).LastOrDefault());
            }
            else
            {
                string[] arrayName = defaultName.Split(DotSeparator);
                string varName = defaultName;
                if (arrayName.Length > 1)
                {
                    // Structure DUT name '.' is removed while fetching array device address.
                    varName = arrayName[1].Split(OpeningSquareBracket).First();
                    string removeVariableName = arrayName[0] + DotSeparator;

                    // To get exact index location instead of LastIndexOf
                    int replaceIndex = defaultName.IndexOf(removeVariableName, StringComparison.CurrentCulture);
                    // e.g. "Motor.Speed[2].x" looks up "Speed" and goes on with "Speed[2].x".
                    defaultName = replaceIndex < 0 ? defaultName : defaultName.Remove(replaceIndex, removeVariableName.Length);
                }

                // A name with a single segment is looked up whole, index included.
                result = subSymbol.SubSymbols?.GetByName(varName);
            }

            if (result != null)
            {
                return GetSubSymbolRecursive(result, defaultName);
            }

            return subSymbol;
        }

        /// <summary>
        /// Stops at a symbol that has no sub-symbols.
        /// </summary>
        private static SymbolBase GetSubSymbolRecursive(SymbolBase symbolBase, string defaultName)
        {
            if (symbolBase.SubSymbols != null)
            {
                return GetSubSymbolBase(symbolBase, defaultName);
            }

            return symbolBase;
        }

        /// <summary>
        /// Walks the dotted path through the type tree and returns the string length at its end, or
        /// 0 when a step is not found.
        /// </summary>
        private int GetStringLengthFromAttachedType(DataTypeBase attachedType, string path)
        {
            string[] splitPath = path.Split(DotSeparator);

            if (attachedType is ArrayDataType arrayType)
            {
                if (arrayType.AttachedType != null)
                {
                    // The element type is looked up again by name among the link's data types and
                    // walked with the same path.
                    var arrayAttachedType = this._theLink?.DataTypes.GetByName(arrayType.AttachedType.Name);
                    if (arrayAttachedType != null)
                    {
                        return this.GetStringLengthFromAttachedType(arrayAttachedType as DataTypeBase, path);
                    }
                }

                // Hack: Values longer than 255 characters are not supported so the attached type has no string length.
                // In this case the length of the individual symbol should be returned.
                return arrayType.StringLength;
            }

            if (attachedType is StructureDataType structureType)
            {
                string fieldName;
                // e.g. "Recipe.Name" looks up "Recipe" and keeps "Name" for the next step.
                if (splitPath.Length > 1)
                {
                    path = path.Substring(path.IndexOf(DotSeparator) + 1);
                    fieldName = splitPath[0];
                }
                else
                {
                    fieldName = path;
                    path = string.Empty;
                }

                // Array elements names are have a pattern like this: arrayVar[1]. In the attached types field types,
                // can be only the array name, without the element indices.
                if (fieldName.Contains(OpeningSquareBracket))
                {
                    fieldName = fieldName.Remove(fieldName.IndexOf(OpeningSquareBracket));
                }

                var field = structureType.Fields.FindFieldByName(fieldName);
                if (field != null)
                {
                    // if no attached type is given, the string length is 0 and there are no child fields to look up - return string length 0
                    if (field.AttachedType == null && string.IsNullOrEmpty(path))
                    {
                        // e.g. a field "Name" with no attached type and length 20, reached when
                        // nothing is left of the path, gives 20.
                        return field.StringLength;
                    }

                    return this.GetStringLengthFromAttachedType(field.AttachedType, path);
                }
            }
            else if (attachedType is NamedBasicDataType namedType)
            {
                return namedType.StringLength;
            }
            else if (attachedType is FunctionBlockDataType functionBlockType)
            {
                string fieldName;
                if (splitPath.Length > 1)
                {
                    path = path.Substring(path.IndexOf(DotSeparator) + 1);
                    fieldName = splitPath[0];
                }
                else
                {
                    fieldName = path;
                    path = string.Empty;
                }

                // same hack as for structures, if the path was an array element then it has to be cut off
                if (fieldName.Contains(OpeningSquareBracket))
                {
                    fieldName = fieldName.Remove(fieldName.IndexOf(OpeningSquareBracket));
                }

                // Field lists are searched in this order: inputs, outputs, in-outs, then
                // parameters; the first match wins.
                var field = functionBlockType.InputFields.FindFieldByName(fieldName);
                if (field == null)
                {
                    field = functionBlockType.OutputFields.FindFieldByName(fieldName);
                }

                if (field == null)
                {
                    field = functionBlockType.InOutFields.FindFieldByName(fieldName);
                }

                if (field == null)
                {
                    field = functionBlockType.Parameters.FindFieldByName(fieldName);
                }

                if (field != null)
                {
                    // if no attached type is given, the string length is 0 and there are no child fields to look up - return string length 0
                    if (field.AttachedType == null && string.IsNullOrEmpty(path))
                    {
                        return field.StringLength;
                    }

                    return this.GetStringLengthFromAttachedType(field.AttachedType, path);
                }
            }
            else
            {
                // Any other type drops the first segment and retries on the same type; a single
                // segment gives 0.
                if (splitPath.Length > 1)
                {
                    return this.GetStringLengthFromAttachedType(attachedType, path.Substring(path.IndexOf(DotSeparator) + 1));
                }
            }

            return 0;
        }

        private bool FindSymbolFormat(SymbolFileInformation fileInformation, bool isSiemensTia, string extensionFilter)
        {
            // A factory filter matches when its extension equals the filter, ignoring case, or,
            // for isSiemensTia, when the extension with its trailing '*' removed occurs in the
            // filter (e.g. "*.abc*" becomes "*.abc", which occurs in "*.abc12"). The chosen format
            // must also have that filter's extension.
            return this._linkFactory.FormatSelectionOpenFilters.Any(theFilter =>
                ((isSiemensTia && extensionFilter.Contains(theFilter.FileExtension.TrimEnd('*'))) || string.Equals(theFilter.FileExtension, extensionFilter, StringComparison.OrdinalIgnoreCase)) &&
                CheckFileExtension(fileInformation, theFilter));
        }

        private static bool CheckFileExtension(SymbolFileInformation fileInformation, FileSupportInformation theFilter)
        {
            // Compared case-sensitively, unlike the exact filter match; null information fails
            // against any non-null extension.
            if (fileInformation?.FileExtension == theFilter.FileExtension)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only .xsy sources with an unlocated symbol are restricted: they pass when internally
        /// addressed or when no unlocated address exists. Everything else passes, including a null
        /// symbol or one with no link.
        /// </summary>
        private static bool CanCreateVariable(SymbolBase symbol)
        {
            string link = symbol?.AttachedToLink?.Connection?.IdentifierName;
            if (link != null &&
                Path.GetExtension(link.ToLower(CultureInfo.CurrentCulture)).Equals(XsyExtension) &&
                !symbol.Address.IsLocated)
            {
                return symbol.Address.UnlocatedAddress?.InternalAddressing ?? true;
            }

            return true;
        }
    }
}
