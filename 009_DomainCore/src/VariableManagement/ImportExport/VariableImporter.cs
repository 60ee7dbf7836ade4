/*
 * Imports variables, variable types, variable folders, equipment checksum values and the scan
 * rates, alarms and logging records tied to variables, reading from either a CSV file or a symbol
 * file. GetReader picks the reader and Convert tags each row with an object type from its first
 * column. ImportOverrideAsync then walks the rows and gathers everything in a
 * VariableImportActionContext. Each parent variable stays open in a scope until the next parent
 * row, or the end of the data, flushes it into the context's totals. ImportDataAsync then checks
 * the gathered data and writes it in a fixed order inside two shared validation contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
#region Using directives

using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.Modules.VariableManagement;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;							   
#endregion

namespace Domain.Core.VariableManagement.ImportExport
{
    internal partial class VariableImporter : ImporterBase
    {
        /// <summary>
        /// First-column marker for a child variable row. Such a row joins the most recent parent
        /// variable's scope and, unlike a plain variable row, needs no Type column.
        /// </summary>
        private const string RowTypeChildVariable = "ChildVariable";
        /// <summary>
        /// Column name. In a symbol import, a non-empty value in this column only sets the selected
        /// container; the row creates no object.
        /// </summary>
        private const string SelectedContainer = "SelectedContainer";
        private const string BindType = "BindType";
        private const string BindObject = "BindObject";
        private const string BindDirection = "BindDirection";
        private const string BindConverter = "BindConverter";
        private const string BindField = "BindField";
        private const int StartIndex = 2;
        private const int EndIndex = 3;
        private const int MaxStringLength = 512;

        private readonly IServiceDependencies _serviceDependencies;
        private readonly StoreInfo _storeInfo;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private readonly IPatchFactory _patchFactory;
        private readonly IAppEnvService _appEnvService;
        private readonly IVariableService _variableService;
        private readonly IDriverService _driverService;
        private readonly IScanRateService _scanRateService;
        private readonly IAlarmService _alarmService;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// Throws ArgumentNullException for either null argument. The variable, scan rate and
        /// driver services come from factories bound to the given store. The remaining services are
        /// resolved straight from the provider, without the store.
        /// </summary>
        public VariableImporter(IServiceDependencies serviceDependencies, StoreInfo storeInfo)
        {
            _serviceDependencies = serviceDependencies ?? throw new ArgumentNullException(nameof(serviceDependencies));
            _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            _propertyObjectFactory = _serviceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            _patchFactory = _serviceDependencies.ServiceProvider.GetService<IPatchFactory>();
            _appEnvService = _serviceDependencies.ServiceProvider.GetService<IAppEnvService>();
            _variableService = _serviceDependencies.ServiceProvider.GetService<IServiceFactory<IVariableService>>().GetService(storeInfo);
            _scanRateService = _serviceDependencies.ServiceProvider.GetService<IServiceFactory<IScanRateService>>().GetService(storeInfo);
            _alarmService = _serviceDependencies.ServiceProvider.GetService<IAlarmService>();
            _driverService = _serviceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(storeInfo);
            _loggingService = _serviceDependencies.ServiceProvider.GetService<ILoggingService>();
        }

        /// <summary>
        /// A CompactSymbol file gets the configured symbol reader. Every other file type falls back
        /// to the CSV variable reader with default CsvReaderParams.
        /// </summary>
        protected override IImportDataReader GetReader(ImportParams args)
        {            
            switch (args.FileType)
            {
                case ImportFileType.CompactSymbol:
                    return CreateSymbolReader(args);
                default:
                    IImportDataReader slReader = new VariableCsvImportDataReader(args.FilePath,
                    new CsvReaderParams(), _serviceDependencies.ServiceProvider.GetService<ICsvReaderFactory>());
                    return slReader;
            }
        }


        /// <summary>
        /// Each existing generator gets its own new set seeded with the existing equipment and
        /// folder names, so names recorded by one generator do not show up in another. The root
        /// generator is created after the loop and stored under Guid.Empty, replacing any entry
        /// already there. It receives the excluded set itself rather than a copy.
        /// </summary>
        private static void UpdateNameGeneratorsByFolderId(IDictionary<Guid, UniqueNameGenerator> nameGeneratorByName, IEnumerable<string> allExistingEquipmentAndFolderNames)
        {
            var excludedNames = new HashSet<string>(allExistingEquipmentAndFolderNames);

            foreach (var nameGenerator in nameGeneratorByName.Values)
            {
                var usedNames = new HashSet<string>();
                usedNames.AddRange(excludedNames);
                nameGenerator.SetUsedNames(usedNames);
            }

            var rootNameGenerator = new UniqueNameGenerator();
            rootNameGenerator.SetUsedNames(excludedNames);
            nameGeneratorByName[Guid.Empty] = rootNameGenerator;
        }

        /// <summary>
        /// Builds a dotted path by recursing up through ParentId. For example, "Motors" under
        /// "Line1" under root "Plant" gives "Plant.Line1.Motors". A parent id that is missing from
        /// folderInfo throws InvalidOperation.
        /// </summary>
        private static string GetFolderFullName(VariableFolder folder, IDictionary<Guid, VariableFolder> folderInfo)
        {
            if (!folder.ParentId.HasValue)
            {
                return folder.Name;
            }

            if (folderInfo.TryGetValue(folder.ParentId.Value, out var parentFolder))
            {
                return $"{GetFolderFullName(parentFolder, folderInfo)}.{folder.Name}";
            }

            throw Exceptions.InvalidOperation("Parent variable folder of the variable folder is not present");
        }

        /// <summary>
        /// The file path is always set. When args is not SymbolImportParams, the reader is returned
        /// with only the path set and none of the symbol settings.
        /// </summary>
        private IImportDataReader CreateSymbolReader(ImportParams args)
        {
            var symbolDataReader = _serviceDependencies.ServiceProvider.GetService<ISymbolDataReader>();
            symbolDataReader.FilePath = args.FilePath;

            if (!(args is SymbolImportParams symbolImportParams))
            {
                return symbolDataReader;
            }

            symbolDataReader.EquipmentName = symbolImportParams.EquipmentName;
            symbolDataReader.ScanRate = symbolImportParams.ScanRate;
            symbolDataReader.Password = symbolImportParams.Password;
            symbolDataReader.Equipment = symbolImportParams.GetSelectedEquipment();
            symbolDataReader.SetSymbolFileInformation(symbolImportParams.FilterIndex);
            symbolDataReader.SelectSymbolContainerCallback = symbolImportParams.SelectSymbolContainerCallback;
            symbolDataReader.SelectedContainer = symbolImportParams.SelectedContainer;

            return symbolDataReader;
        }

        /// <summary>
        /// Classifies a row by an exact, case-sensitive match on its first column. "Variable" and
        /// "ChildVariable" both map to Variable. Any other value, including "StructureElement",
        /// maps to VariableType, so unknown row kinds reach the type branch. The row itself is
        /// passed through unchanged, with no converted object.
        /// </summary>
        protected override ConversionResult Convert(RawData row, string currentPath, object state)
        {
			ObjectType type;
            if (string.Equals(row[0], "VariableFolder", StringComparison.Ordinal))
            {
                type = ObjectType.VariableFolder;
            }
            else if (string.Equals(row[0], "Equipment", StringComparison.Ordinal))
            {
                type = ObjectType.Equipment;
            }
            else if (row[0] == "Variable" || row[0] == RowTypeChildVariable)
            {
                type = ObjectType.Variable;
            }
            else
            {
                type = ObjectType.VariableType;
            }

            return new ConversionResult(row, null, type);
        }

        protected override async Task<ImportResult> ImportOverrideAsync(ImportParams args, IAsyncEnumerable<ConversionResult> data, object state, CancellationToken cancellationToken = default)
        {
            args.ProgressReporter?.ReportProgress(0.0, "PREPARING_DATA");
            // The state must be the VariableImportInitializeData prepared for this import; any
            // other type throws InvalidCastException here.
            var currentState = (VariableImportInitializeData)state;
            var actionContext = new VariableImportActionContext(args.ImportOption, _propertyObjectFactory, currentState);
            // Makes RemoveInvalidVariableTypes run only once, at the first variable row. It
            // therefore prunes only the type rows that came before that point; type rows that
            // appear later are not pruned.
            bool invalidStructureRemoved = false;

            await foreach (var row in data.ConfigureAwait(false))
            {
                var rawData = row.RawData;
                if (rawData.HasError)
                {
                    // If the error handling reports failure, the import stops with the result
                    // gathered so far. Otherwise the faulty row is skipped.
                    if (ConvertErrorDataAndCheckImportFailed(rawData, actionContext))
                    {
                        return actionContext.GetImportResult(ImportSummary);
                    }

                    continue;
                }

                // A container choice from a symbol import is written back into the params. Folder
                // rows that follow then build their file path from it.
                if (!string.IsNullOrEmpty(rawData[SelectedContainer]) && args is SymbolImportParams symbolImportParams)
                {
                    symbolImportParams.SelectedContainer = rawData[SelectedContainer];
                    continue;
                }

                // A device address row in a symbol import patches a variable that was already read
                // and creates nothing new.
                if (!string.IsNullOrEmpty(rawData["DeviceAddress"]) && args is SymbolImportParams)
                {
                    ResetVariableDeviceAddress(rawData, actionContext);
                    continue;
                }

                var type = row.Type;
                if (!type.HasValue)
                {
                    continue;
                }

                switch (type.Value)
                {
                    case ObjectType.VariableFolder:
                        // Folder rows are acted on only in a symbol import. The path joins the
                        // file path and the container, e.g. "C:/p.sym" with container "PLC1"
                        // becomes "C:/p.sym/PLC1". A non-null SystemModeInfo takes the place of
                        // that path.
                        if (args is SymbolImportParams symbolParams)
                        {
                            string filePath = symbolParams.SelectedContainer != null
                              ? $"{args.FilePath}/{symbolParams.SelectedContainer}"
                              : args.FilePath;
                            string fileName = symbolParams.SystemModeInfo ?? filePath;
                            rawData["IsSymbol"].TryParseToBoolean(out bool isSymbol);
                            CreateOrUpdateFolder(rawData, actionContext, row.Type.Value, isSymbol, fileName, symbolParams.FileFormat);
                        }

                        continue;

                    case ObjectType.VariableType:
                        args.ProgressReporter?.ReportProgress(nameof(StringResources.TXT_IMPORT_READING_FILE));
                        // A type row without Name or ElementType aborts the whole import with the
                        // unsuccessful-import error, not just that row.
                        if (string.IsNullOrEmpty(rawData["Name"]) || string.IsNullOrEmpty(rawData["ElementType"]))
                        {
                            actionContext.IsImported = false;
                            actionContext.ErrorKey = nameof(StringResources.ERROR_MESSAGE_UNSUCCESS_IMPORT);
                            return actionContext.GetImportResult(ImportSummary);
                        }

                        CheckForInvalidItemsFromConvertedVariableType(rawData, actionContext);
                        continue;

                    case ObjectType.Variable:
                        // Name is always required. Type is required only for plain variable rows,
                        // because child variables take theirs from the parent.
                        if (string.IsNullOrEmpty(rawData["Name"]) || (rawData[0] != RowTypeChildVariable && string.IsNullOrEmpty(rawData["Type"])))
                        {
                            actionContext.IsImported = false;
                            actionContext.ErrorKey = nameof(StringResources.ERROR_MESSAGE_UNSUCCESS_IMPORT);
                            return actionContext.GetImportResult(ImportSummary);
                        }

                        if (!invalidStructureRemoved)
                        {
                            RemoveInvalidVariableTypes(actionContext);
                            invalidStructureRemoved = true;
                        }

                        ProcessVariableData(args, actionContext, rawData, currentState);
                        continue;

                    case ObjectType.Equipment:
                        args.ProgressReporter?.ReportProgress(nameof(StringResources.TXT_IMPORT_READING_FILE));
                        // Equipment checksums are saved right away while the rows are being read,
                        // before ImportDataAsync runs. They stay saved even if the import is later
                        // aborted or cancelled.
                        await UpdateEquipmentChecksumProperties(rawData, currentState.EquipmentsByName).ConfigureAwait(false);
                        continue;
                }
            }

            // The last parent variable has no following parent row to flush it, so it is flushed
            // here before the writes begin.
            AddLastImportedVariableToImportScope(actionContext);

            // A Siemens TIA symbol import that ends with no container selected returns Cancel, so
            // none of the gathered data is written.
            if (args.FileType == ImportFileType.CompactSymbol
                && args is SymbolImportParams selectedSymbolParams
                && selectedSymbolParams.GetSelectedEquipment().InternalName == "SiemensTIAEquipment"
                && string.IsNullOrEmpty(selectedSymbolParams.SelectedContainer))
            {
                return ImportResult.Cancel();
            }

            return await ImportDataAsync(actionContext, args.ProgressReporter).ConfigureAwait(false);
        }

        /// <summary>
        /// The address goes to the current parent if its name matches VariableName, otherwise to a
        /// child of that parent with that name. If there is no open scope, or no name matches, the
        /// row has no effect.
        /// </summary>
        private static void ResetVariableDeviceAddress(RawData rawData, VariableImportActionContext actionContext)
        {
            var deviceAddress = rawData["DeviceAddress"];
            var variableName = rawData["VariableName"];
            if (actionContext.LastParentVariableImportScope?.Variable.Name == variableName)
            {
                actionContext.LastParentVariableImportScope.Variable.DeviceAddress = deviceAddress;
            }
            else
            {
                var childVariable = actionContext.LastParentVariableImportScope?.GetChildVariableByName(variableName);
                if (childVariable != null)
                {
                    childVariable.DeviceAddress = deviceAddress;
                }
            }
        }

        /// <summary>
        /// A child row with no open parent scope is dropped; for example, the parent row may have
        /// failed to convert. A plain variable row first flushes the previous parent. If conversion
        /// fails, the scope is cleared without flushing. This means a failing child row also
        /// discards its parent and the children gathered so far.
        /// </summary>
        private void ProcessVariableData(ImportParams args, VariableImportActionContext actionContext, RawData rawData, VariableImportInitializeData currentState)
        {
            args.ProgressReporter?.ReportProgress(nameof(StringResources.TXT_IMPORT_READING_FILE));

            if (rawData[0] == RowTypeChildVariable)
            {
                if (actionContext.LastParentVariableImportScope == null)
                {
                    return;
                }
            }
            else
            {
                AddLastImportedVariableToImportScope(actionContext);
            }

            if (!ConvertVariableData(rawData, actionContext, currentState.EquipmentsByName, currentState.DriversById))
            {
                actionContext.LastParentVariableImportScope = null;
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure: name rules, then WString
        /// support, then array size. A failed check is recorded in InvalidItems, and the type is
        /// not queued for adding. StructureElement rows are converted, but nothing more is done
        /// with them here.
        /// </summary>
        private void CheckForInvalidItemsFromConvertedVariableType(RawData rawData, VariableImportActionContext actionContext)
        {
            var type = ConvertVariableTypeData(rawData, actionContext);
            if (type == null)
            {
                return;
            }

            if (rawData[0] == "StructureElement")
            {
                return;
            }

            if (NameValidationHelper.ValidateName(ObjectType.VariableType, type.Name).Any())
            {
                ImportSummary.InvalidItems.Add("Name", new ImportSummaryItem(type.Name, nameof(StringResources.TXT_IMPORT_INVALID_NAME)));
                return;
            }

            if (type.ElementTypeName == nameof(VariableTypes.WString) && !actionContext.WStringTypeSupported)
            {
                ImportSummary.InvalidItems.Add("WStringVariable", new ImportSummaryItem(type.Name, nameof(StringResources.TXT_IMPORT_TYPE_NOT_SUPPORTED), new List<object> { nameof(VariableTypes.WString) }));
                return;
            }

            if (!string.IsNullOrEmpty(type.Dimension))
            {
                // Colons in the Dimensions column are turned into commas before counting, e.g.
                // "0:9" becomes "0,9". The count must parse, be greater than zero and not exceed
                // the configured MaxArrayElements.
                if (!VariableHelper.TryGetArrayElementCount(rawData["Dimensions"].Replace(":", ","), out var maxCount) || maxCount <= 0 || maxCount > _serviceDependencies.Limits.MaxArrayElements)
                {
                    ImportSummary.InvalidItems.Add("ArrayDimension", new ImportSummaryItem(type.Name, nameof(StringResources.TXT_IMPORT_INVALID_ARRAY_DIMENSION)));
                    return;
                }
            }

            actionContext.VariableTypesFullNamesFromFile.Add(type.FullName);
            actionContext.VariableTypesToAdd.Add(type);

            // The most recent structure type's name is kept on the context.
            if (type.ElementTypeName == VariableTypes.Structure.ToString())
            {
                actionContext.LastStructureName = type.Name;
            }
        }

        /// <summary>
        /// Moves the open parent scope's variable and related records into the context's totals,
        /// then closes the scope. Clearing the scope must come last, because every local function
        /// reads it. Groups are moved before their records so that the group-update notice is not
        /// raised for a group added by this same variable.
        /// </summary>
        private void AddLastImportedVariableToImportScope(VariableImportActionContext context)
        {
            if (context.LastParentVariableImportScope == null)
            {
                return;
            }

            VariablesToUpdateOrUpdate();
            ScanRatesToUpdate();
            ScanRatesToAdd();
            AlarmGroupsToAdd();
            AlarmRecordsToUpdate();
            AlarmRecordsToAdd();
            LoggingGroupsToAdd();
            LoggingRecordsToUpdate();
            LoggingRecordsToAdd();

            context.LastParentVariableImportScope = null;

            void VariablesToUpdateOrUpdate()
            {
                var variableToUpdateOrAdd = context.LastParentVariableImportScope.Variable;
                if (context.LastParentVariableImportScope.IsAdd)
                {
                    context.VariablesToAdd.Add(variableToUpdateOrAdd);
                }
                else
                {
                    // Existing variables are keyed by full name, while new ones are only appended.
                    context.VariablesToUpdate.Add(variableToUpdateOrAdd.FullName, variableToUpdateOrAdd);
                }
            }

            void ScanRatesToUpdate()
            {
                foreach (var scanRateByName in context.LastParentVariableImportScope.ScanRatesToUpdate)
                {
                    // Each entry pairs an existing scan rate with its new interval. The interval
                    // is applied, and the indexer lets a later variable's change to the same scan
                    // rate replace an earlier one. A notice is then logged under "ScanRateUpdate".
                    var scanRate = scanRateByName.Value.Item1;
                    scanRate.Interval = scanRateByName.Value.Item2;
                    context.ScanRatesToUpdate[scanRate.Name] = scanRate;
                    ImportSummary.InvalidItems.Add("ScanRateUpdate", new ImportSummaryItem(scanRateByName.Key));
                }
            }

            void ScanRatesToAdd()
            {
                foreach (var scanRateByName in context.LastParentVariableImportScope.ScanRatesToAdd)
                {
                    ((ICollection<KeyValuePair<string, ScanRate>>)context.ScanRatesToAdd).Add(scanRateByName);
                    ImportSummary.ImportedItems.Add(ObjectType.ScanRate, new ImportSummaryItem(scanRateByName.Key));
                }
            }

            void AlarmGroupsToAdd()
            {
                foreach (var alarmGroupByName in context.LastParentVariableImportScope.AlarmGroupsToAdd)
                {
                    ((ICollection<KeyValuePair<string, AlarmGroup>>)context.AlarmGroupsToAdd).Add(alarmGroupByName);
                    ImportSummary.ImportedItems.Add(ObjectType.AlarmGroup, new ImportSummaryItem(alarmGroupByName.Key));
                }
            }

            void AlarmRecordsToUpdate()
            {
                foreach (var alarmRecordToUpdate in context.LastParentVariableImportScope.AlarmsToUpdate)
                {
                    context.AlarmsToUpdate.Add(alarmRecordToUpdate);
                    AddAlarmGroupUpdateToImportSummary(alarmRecordToUpdate);
                }
            }

            // A record whose alarm group is being added in this import needs no notice. Otherwise
            // the group name is reported under "AlarmGroupUpdate" once, using an ordinal name
            // match to avoid duplicates across many records.
            void AddAlarmGroupUpdateToImportSummary(AlarmObject alarmRecordToUpdate)
            {
                if (context.AlarmGroupsToAdd.ContainsKey(alarmRecordToUpdate.AlarmGroupName))
                {
                    return;
                }

                ImportSummary.InvalidItems.TryGetValue("AlarmGroupUpdate", out ICollection<ImportSummaryItem> invalidItems);
                if (invalidItems == null || !invalidItems.Any(x => string.Equals(x.Name, alarmRecordToUpdate.AlarmGroupName, StringComparison.Ordinal)))
                {
                    ImportSummary.InvalidItems.Add("AlarmGroupUpdate", new ImportSummaryItem(alarmRecordToUpdate.AlarmGroupName));
                }
            }

            void AlarmRecordsToAdd()
            {
                foreach (var alarmRecordToAdd in context.LastParentVariableImportScope.AlarmsToAdd)
                {
                    context.AlarmsToAdd.Add(alarmRecordToAdd);
                    AddAlarmGroupUpdateToImportSummary(alarmRecordToAdd);
                }
            }

            void LoggingGroupsToAdd()
            {
                foreach (var loggingGroupByName in context.LastParentVariableImportScope.LoggingGroupsToAdd)
                {
                    ((ICollection<KeyValuePair<string, LoggingGroup>>)context.LoggingGroupsToAdd).Add(loggingGroupByName);
                    ImportSummary.ImportedItems.Add(ObjectType.LoggingGroup, new ImportSummaryItem(loggingGroupByName.Key));
                }
            }

            void LoggingRecordsToUpdate()
            {
                foreach (var loggingRecordToAdd in context.LastParentVariableImportScope.LoggingRecordsToUpdate)
                {
                    context.LoggingRecordsToUpdate.Add(loggingRecordToAdd);
                    AddloggingGroupUpdateToImportSummary(loggingRecordToAdd);
                }
            }

            void LoggingRecordsToAdd()
            {
                foreach (var loggingRecordToAdd in context.LastParentVariableImportScope.LoggingRecordsToAdd)
                {
                    context.LoggingRecordsToAdd.Add(loggingRecordToAdd);
                    AddloggingGroupUpdateToImportSummary(loggingRecordToAdd);
                }
            }

            // Works the same way as the alarm group check, but for logging groups, reported under
            // "LoggingGroupUpdate".
            void AddloggingGroupUpdateToImportSummary(LoggingRecord loggingRecordToAdd)
            {
                if (context.LoggingGroupsToAdd.ContainsKey(loggingRecordToAdd.LoggingGroupName))
                {
                    return;
                }

                ImportSummary.InvalidItems.TryGetValue("LoggingGroupUpdate", out ICollection<ImportSummaryItem> invalidItems);
                if (invalidItems == null || !invalidItems.Any(x => string.Equals(x.Name, loggingRecordToAdd.LoggingGroupName, StringComparison.Ordinal)))
                {
                    ImportSummary.InvalidItems.Add("LoggingGroupUpdate", new ImportSummaryItem(loggingRecordToAdd.LoggingGroupName));
                }
            }
        }

        /// <summary>
        /// Only the symbol reader has equipment file paths to save. Other readers end with no
        /// further step.
        /// </summary>
        protected override void OnReadComplete(IImportDataReader reader)
        {
            if (reader is ISymbolDataReader symbolDataReader)
            {
                SaveSymbolAgLinkFile(symbolDataReader.SymbolEquipmentFilePathList);
            }
        }

        /// <summary>
        /// Equipment is looked up by the EquipmentName column; an unknown name does nothing. Column
        /// headers are matched case-insensitively, so "cid" and "CID" both set SL_CID, and other
        /// columns are ignored. The equipment is saved even when no checksum column is present.
        /// </summary>
        private async Task UpdateEquipmentChecksumProperties(RawData rawData, IDictionary<string, Equipment> equipments)
        {
            if (!equipments.TryGetValue(rawData["EquipmentName"], out var equipment))
            {
                return;
            }

            foreach (var column in rawData.ColumnInfo.Columns)
            {
                switch (column.ToUpperInvariant())
                {
                    case "CID":
                        equipment.ChecksumValues[nameof(ChecksumValues.SL_CID)] = rawData[column];
                        break;

                    case "MID":
                        equipment.ChecksumValues[nameof(ChecksumValues.SL_MID)] = rawData[column];
                        break;

                    case "AID":
                        equipment.ChecksumValues[nameof(ChecksumValues.SL_AID)] = rawData[column];
                        break;

                    case "LID":
                        equipment.ChecksumValues[nameof(ChecksumValues.SL_LID)] = rawData[column];
                        break;

                    case "DID":
                        equipment.ChecksumValues[nameof(ChecksumValues.SL_DID)] = rawData[column];
                        break;

                    case "SL_USESCOMPLEXTYPE":
                        equipment.ChecksumValues[nameof(ChecksumValues.SL_USESCOMPLEXTYPE)] = rawData[column];
                        break;
                }
            }

            await _driverService.UpdateAsync(equipment).ConfigureAwait(false);
        }

        private async Task<ImportResult> ImportDataAsync(VariableImportActionContext context, ProgressReporter progressReporter)
        {
            if (context.IgnoredVariableFolders.Any())
            {
                // All ignored folder names go into a single summary item joined by commas, e.g.
                // "A,B".
                string invalidData = string.Join(",", context.IgnoredVariableFolders);
                ImportSummary.InvalidItems.Add("IgnoredFolders", new ImportSummaryItem(invalidData, nameof(StringResources.TXT_IMPORT_INVALID_DATA_TYPE)));
            }

            // If the gathered data fails the file check, nothing is written and the result comes
            // from the context as it stands.
            if (!IsValidFile(context))
            {
                return context.GetImportResult(ImportSummary);
            }

            // For a symbol update, deletions of items missing from the new file are worked out
            // before any writes.
            if (context.VariableImportInitializeData.IsSymbolUpdate)
            {
                await PrepareImportDataForSymbolUpdateAsync(context).ConfigureAwait(false);
            }

            // Folders and types are written first, and their validation context is closed, before
            // scan rates, variables, alarms and logging are written. IsImported is set only after
            // every write finishes. An exception leaves it unset, while the using block still
            // disposes the context.
            using (_serviceDependencies.ValidationContextFactory.CreateShared(_storeInfo))
            {
                await AddOrUpdateVariableFoldersAsync(context).ConfigureAwait(false);
                await AddOrUpdateVariableTypesAsync(context, progressReporter).ConfigureAwait(false);
            }

            using (_serviceDependencies.ValidationContextFactory.CreateShared(_storeInfo))
            {
                await ImportScanRateDataAsync(context).ConfigureAwait(false);
                await AddOrUpdateVariablesAsync(context, progressReporter).ConfigureAwait(false);
                await AddOrUpdateAlarmsAsync(context).ConfigureAwait(false);
                await AddOrUpdateLoggingGroupsAsync(context).ConfigureAwait(false);
                context.IsImported = true;
                return context.GetImportResult(ImportSummary);
            }
        }

        /// <summary>
        /// The folder and type deletion lists are built synchronously. The equipment variable step
        /// is returned for the caller to await.
        /// </summary>
        private Task PrepareImportDataForSymbolUpdateAsync(VariableImportActionContext context)
        {
            PrepareVariableFolderForSymbolUpdate(context);
            PrepareVariableTypeForSymbolUpdate(context);
            return RemoveOrUpdateSelectedEquipmentVariablesAsync(context);
        }

        /// <summary>
        /// Does nothing when no equipment is selected. Folders nested under the selected equipment
        /// whose full name is not among the folders being updated from the file are queued for
        /// deletion by id.
        /// </summary>
        private static void PrepareVariableFolderForSymbolUpdate(VariableImportActionContext context)
        {
            if (context.VariableImportInitializeData.SelectedEquipment == null)
            {
                return;
            }

            var folderIdsToDelete = GetNestedFolders(context.VariableImportInitializeData.SelectedEquipment, context.VariableImportInitializeData.SymbolFolderByFullName)
                                      .Where(v => !context.VariableFoldersToUpdate.ContainsKey(v.FullName))
                                      .Select(v => v.UniqueId);

            context.VariableFolderIdsToDelete.AddRange(folderIdsToDelete);
        }

        /// <summary>
        /// Top-level types (no ParentId) whose FolderName equals the selected equipment are queued
        /// for deletion by id, unless the file adds a type with the same full name.
        /// </summary>
        private static void PrepareVariableTypeForSymbolUpdate(VariableImportActionContext context)
        {
            var variableTypesToAdd = context.VariableTypesToAdd.Select(v => v.FullName).ToHashedSet();
            var variableTypesIdsToDelete = context.VariableImportInitializeData.VariableTypesByFullName
                                                    .Values
                                                    .Where(t => !t.ParentId.HasValue && t.FolderName == context.VariableImportInitializeData.SelectedEquipment)
                                                    .Where(t => !variableTypesToAdd.Contains(t.FullName))
                                                    .Select(t => t.UniqueId);

            context.VariableTypesIdsToDelete.AddRange(variableTypesIdsToDelete);
        }
    }
}
