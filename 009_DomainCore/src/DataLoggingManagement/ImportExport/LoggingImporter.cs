using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;

namespace Domain.Core.DataLoggingManagement.ImportExport
{
    /// <summary>
    /// Imports logging records from a CSV file with one LoggingGroupName and one VariableName
    /// column per row, and saves the valid rows through the logging service.
    /// </summary>
    internal class LoggingImporter : ImporterBase
    {
        private readonly ILoggingService _loggingService;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private readonly IBindingServiceFactory _bindingServiceFactory;
        private readonly ICsvReaderFactory _csvReaderFactory;
        private const string LoggingGroupNameColumn = "LoggingGroupName";
        private const string VariableNameColumn = "VariableName";

        public LoggingImporter(ILoggingService loggingService, IPropertyObjectFactory propertyObjectFactory, IBindingServiceFactory bindingServiceFactory, ICsvReaderFactory csvReaderFactory)
        {
            _loggingService = loggingService ?? throw Exceptions.ArgumentNull(nameof(loggingService));
            _propertyObjectFactory = propertyObjectFactory ?? throw Exceptions.ArgumentNull(nameof(propertyObjectFactory));
            _bindingServiceFactory = bindingServiceFactory ?? throw new ArgumentNullException(nameof(bindingServiceFactory));
            _csvReaderFactory = csvReaderFactory ?? throw new ArgumentNullException(nameof(csvReaderFactory));
        }
        
        protected override IImportDataReader GetReader(ImportParams args)
        {
            return new LoggingImportDataReader(args.FilePath, new CsvReaderParams(), _csvReaderFactory);
        }
        
        protected override async Task<ImportResult> ImportOverrideAsync(ImportParams args, IAsyncEnumerable<ConversionResult> data, object? state, CancellationToken cancellationToken = default)
        {
            // Progress starts at zero before the first row arrives, and then follows each
            // conversion result's own progress value.
            args.ProgressReporter?.ReportProgress(0.0, "PREPARING_DATA");
            var isExistingRecord = false;
            var invalidLoggingGroups = new List<object>();
            var loggingRecords = new List<LoggingRecord>();
            await foreach (var conversionResult in data.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                args.ProgressReporter?.ReportProgress(conversionResult.Progress, "PREPARING_DATA");
                if (!conversionResult.CanImport())
                {
                    // An ignored row with an empty message marks a variable the group already
                    // logs, while a non-empty message carries the unknown group name. Ignored rows
                    // are never saved.
                    if (conversionResult.Status == RowItemStatus.Ignore)
                    {
                        if (string.IsNullOrEmpty(conversionResult.Message))
                        {
                            isExistingRecord = true;
                        }
                        else
                        {
                            invalidLoggingGroups.Add(conversionResult.Message);
                        }
                    }
                    continue;
                }
                var loggingRecord = (LoggingRecord)conversionResult.Model!;
                loggingRecords.Add(loggingRecord);
            }
            // A file counts as failed only when nothing could be imported and no row was skipped
            // as already logged. A file made up entirely of existing variables still reaches the
            // save step with an empty list and reports success.
            if (!loggingRecords.Any() && !isExistingRecord)
            {
                return new ImportResult(ImportSummary, ImportFailedReasons.InvalidDataInFile, false, true, HasWarnings, string.Empty, "FILE_IMPORT_FAILED");
            }

            return await ImportCoreAsync(loggingRecords, args, invalidLoggingGroups).ConfigureAwait(false);
        }

        protected override async Task<object> InitializeImportAsync(ImportParams args, CancellationToken cancellationToken)
        {
            var groupIdNameMap = await GetExistingLoggingGroupNameAndIdsAsync(cancellationToken).ConfigureAwait(false);
            var idVariableNameMap = await GetVariablesUnderLoggingGroupAsync(args.StoreInfo, cancellationToken).ConfigureAwait(false);
            // The state returned here is the object passed to Convert for every row, so the
            // lookups run once per import rather than once per row.
            return new InitializationData(groupIdNameMap, idVariableNameMap, args.ImportOption == ImportOption.AddToExisting);
        }

        private Task<Dictionary<string, Guid>> GetExistingLoggingGroupNameAndIdsAsync(CancellationToken cancellationToken)
        {
            // The map is keyed by group name with the dictionary's default comparer, so a CSV
            // group name must match an existing group name exactly. Two groups sharing one name
            // would make ToDictionaryAsync fail.
            return _loggingService.GetNamesAndIdsAsync<LoggingGroup>(cancellationToken: cancellationToken).ToDictionaryAsync(g => g.Name, g => g.UniqueId, cancellationToken: cancellationToken).AsTask();
        }
        
        private async Task<MultiValueDictionary<Guid, string>> GetVariablesUnderLoggingGroupAsync(StoreInfo storeInfo, CancellationToken cancellationToken)
        {
            // Variable names are grouped per logging group id, and names are compared by exact,
            // case-sensitive ordinal match.
            var variablesUnderLoggingGroup = new MultiValueDictionary<Guid, string>(() => new HashSet<string>(StringComparer.Ordinal));
            var bindingService = (IBindingServiceInternal)_bindingServiceFactory.CreateBindingService(storeInfo);
            Expression<Func<IBindingTargetFilter, bool>> bindingTargetFilter = t => t.ObjectType == ObjectType.LoggingRecord;
            // Only variable bindings on the VariableName property are read, which is the same
            // binding type CreateBindingValue writes.
            Expression<Func<IBindingFilter, bool>> bindingFilter = b => b.TargetProperty == VariableNameColumn && b.Type == BindingType.Variable;
            // Each binding found gives one pair of group id and binding text. The first parent id
            // of the binding target is taken as the owning logging group.
            var loggingGroupMappings = await bindingService.GetByTargetFilterAsync(bindingTargetFilter, bindingFilter, b => new LoggingGroupIdVariableNamePair { GroupId = b.BindingTarget.ParentIds[0], VariableName = b.BindingText }, cancellationToken).ConfigureAwait(false);
            foreach (var groupVariableMapping in loggingGroupMappings)
            {
                variablesUnderLoggingGroup.Add(groupVariableMapping.GroupId, groupVariableMapping.VariableName);
            }
            return variablesUnderLoggingGroup;
        }

        protected override ConversionResult Convert(RawData row, string? currentPath, object state)
        {
            var initializationData = (InitializationData)state!;
            var groupName = row[LoggingGroupNameColumn];
            var variableName = row[VariableNameColumn];
            // An empty group or variable cell is reported as a row error rather than skipped,
            // which keeps it out of the invalid group list.
            if (string.IsNullOrEmpty(groupName)) return ConversionResult.CreateError(row, "Invalid Logging Group name.");
            if (string.IsNullOrEmpty(variableName)) return ConversionResult.CreateError(row, "Invalid Variable name.");
            if (!initializationData.LoggingGroupNameIdMap.TryGetValue(groupName, out var loggingGroupId))
            {
                // The group name travels in the ignore message so that ImportOverrideAsync can
                // list it among the invalid logging groups.
                return ConversionResult.CreateIgnore(row, groupName);
            }
            // The variable lookup is done only when AddToExisting is off, so with it on, rows
            // whose variable the group already logs are converted and saved again.
            if (!initializationData.AddToExisting && initializationData.VariablesUnderLoggingGroup[loggingGroupId].Contains(variableName.RemoveIfEndsWith(".Value", StringComparison.InvariantCultureIgnoreCase)))
            {
                return ConversionResult.CreateIgnore(row);
            }
            var logRecordModel = _propertyObjectFactory.CreatePropertyObject<LoggingRecord>(ObjectType.LoggingRecord);
            logRecordModel.LoggingGroupId = loggingGroupId;
            logRecordModel.LoggingGroupName = groupName;
            logRecordModel.VariableName = CreateBindingValue(variableName);
            return new ConversionResult(row, logRecordModel, ObjectType.LoggingRecord);
        }

        private static BindingValue CreateBindingValue(string variableName)
        {
            // A trailing ".Value" is dropped in any letter case, so "Tank1.Level.VALUE" is stored
            // as "Tank1.Level". This keeps the stored binding text comparable with the names the
            // binding lookup returns.
            variableName = variableName.RemoveIfEndsWith(".Value", StringComparison.InvariantCultureIgnoreCase);
            return new BindingValue(BindingType.Variable, variableName);
        }

        private sealed class LoggingGroupIdVariableNamePair
        {
            public Guid GroupId { get; set; }
            public string VariableName { get; set; } = default!;
        }

        private async Task<ImportResult> ImportCoreAsync(List<LoggingRecord> loggingRecords, ImportParams args, IList<object> invalidLoggingGroups)
        {
            var progressReporter = args.ProgressReporter;
            progressReporter?.ReportProgress(0.0, "SAVING_DATA");
            var addOption = new AddOperationOptions { ProgressReporter = args.ProgressReporter };
            await _loggingService.AddRangeAsync(loggingRecords, addOption).ConfigureAwait(false);
            // The list of skipped unknown group names is handed back in the result, and may
            // contain duplicates when several rows name the same unknown group.
            return new ImportResult(ImportSummary, ImportSuccessReason.SavedSuccessfully, true, HasErrors, HasWarnings, string.Empty, string.Empty, invalidLoggingGroups);
        }

        private sealed class InitializationData
        {
            public InitializationData(IDictionary<string, Guid> loggingGroupNameIdMap, MultiValueDictionary<Guid, string> variablesUnderLoggingGroup, bool addToExisting)
            {
                LoggingGroupNameIdMap = loggingGroupNameIdMap;
                VariablesUnderLoggingGroup = variablesUnderLoggingGroup;
                AddToExisting = addToExisting;
            }
            public IDictionary<string, Guid> LoggingGroupNameIdMap { get; }
            public MultiValueDictionary<Guid, string> VariablesUnderLoggingGroup { get; }
            public bool AddToExisting { get; }
        }
    }
}
