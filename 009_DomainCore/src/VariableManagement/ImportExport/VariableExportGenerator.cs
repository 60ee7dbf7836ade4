/*
 * Streams the rows of a variable export as RawData, in this order: four header rows, then the
 * variable type rows, then one row for each variable and each nested child variable. Alarm and
 * logging records are read once, before the variable loop. They are indexed by the full name of
 * their first binding source, and their groups are indexed by unique id. Each variable row then
 * picks up its alarms and logging group names by matching the variable's folder-qualified name.
 * Row numbers come from a single counter in EnumerateData.
 */
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal partial class VariableExportGenerator
    {
        private readonly IVariableService _variableService;
        private readonly ITargetService _targetService;
        private readonly AlarmManagement.IAlarmService _alarmService;
        private readonly DataLoggingManagement.ILoggingService _loggingService;
        private readonly IAppEnvService _appEnvService;

        /// <summary>
        /// The target, alarm and logging services must resolve, or construction throws. The app
        /// environment service is stored without that check and is only read by GetProjectName.
        /// </summary>
        public VariableExportGenerator(IVariableService variableService, IDomainServiceProvider domainServiceProvider)
        {
            _variableService = variableService;
            _targetService = domainServiceProvider.GetService<ITargetService>() ?? throw new InvalidOperationException("Service not initialized");
            _alarmService = domainServiceProvider.GetService<AlarmManagement.IAlarmService>() ?? throw new InvalidOperationException("Service not initialized");
            _loggingService = domainServiceProvider.GetService<DataLoggingManagement.ILoggingService>() ?? throw new InvalidOperationException("Service not initialized");
            _appEnvService = domainServiceProvider.GetService<IAppEnvService>();
        }

        /// <summary>
        /// The counter is passed by value to the header and type enumerators, so each row they
        /// produce carries the value it had on entry. With four header rows, all header rows are
        /// numbered 0 and all type rows are numbered 4. Only the variable rows get distinct,
        /// increasing numbers.
        /// </summary>
        public async IAsyncEnumerable<RawData> EnumerateData(ProgressReporter progressReporter,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            progressReporter?.ReportProgress("TXT_IMPORT_FETCHING_EXISTING_RECORDS");
            var counter = 0;
            await foreach (var rawData in EnumerateColumnHeaderRowAsync(counter).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return rawData;
                counter++;
            }

            await foreach (var rawData in EnumerateVariableTypeAsync(_variableService, counter, cancellationToken).ConfigureAwait(false))
            {
                yield return rawData;
                counter++;
            }

            // Scan rates, alarm and logging indexes and the current target are each loaded once
            // here and reused for every variable row. This avoids a query for each variable.
            var scanRates = await _variableService.GetByFilterAsync<ScanRate>(cancellationToken: cancellationToken)
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            var alarmInfo = await ConstructAlarmsInfo(cancellationToken).ConfigureAwait(false);
            var loggingInfo = await ConstructLoggingInfo(cancellationToken).ConfigureAwait(false);
            var variables = _variableService.GetByFilterAsync<Variable>(null, new GetOptions { IncludeChildren = true }, cancellationToken);
            var target = await _targetService.GetCurrentTargetAsync().ConfigureAwait(false);

            await foreach (var var in variables.ConfigureAwait(false))
            {
                // Each fetched item is flattened with all its descendants, and only the Variable
                // instances become rows.
                foreach (var variable in var.EnumerateSelfAndAllChildren().OfType<Variable>())
                {
                    // The key must match the binding source names used in the indexes. For
                    // example, folder "Line1" and name "Speed" give "Line1.Speed", and an empty
                    // folder gives just "Speed".
                    var varFullName = !string.IsNullOrEmpty(variable.FolderName)
                        ? $"{variable.FolderName}.{variable.Name}"
                        : variable.Name;
                    var linkedAlarms = GetRespectiveAlarmObjects(varFullName, alarmInfo.AlarmGroups, alarmInfo.AlarmRecords).ToList();
                    var loggingGroup = GetRespectiveLoggingGroupNames(varFullName, loggingInfo.LoggingGroups, loggingInfo.LoggingRecords);
                    yield return new RawData(counter,
                        VariableExportHelper.GenerateVariableExportRow(variable, linkedAlarms, target.Model, loggingGroup, scanRates));
                    counter++;
                }
            }
        }

        /// <summary>
        /// Builds the lookup used by GetRespectiveAlarmObjects. It holds alarms grouped under their
        /// variable's name, which allows several alarms per name, and alarm groups keyed by
        /// UniqueId.
        /// </summary>
        private async Task<AlarmInfo> ConstructAlarmsInfo(CancellationToken cancellationToken)
        {
            var alarmRecords = new MultiValueDictionary<string, AlarmObject>();
            await foreach (var alarmObject in _alarmService.GetByFilterAsync<AlarmObject>(cancellationToken: cancellationToken)
                .ConfigureAwait(false))
            {
                // Alarms without a bound variable cannot be matched to any row, so they are left
                // out of the index.
                if (alarmObject.VariableName is null)
                {
                    continue;
                }

                // Only the first binding source names the variable. First throws if the binding
                // source list is empty.
                alarmRecords.Add(alarmObject.VariableName!.BindingSources.First().ObjectFullName, alarmObject);
            }

            var alarmGroups = await _alarmService.GetByFilterAsync<AlarmGroup>(cancellationToken: cancellationToken)
                .ToDictionaryAsync(group => group.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);

            return new AlarmInfo(alarmGroups, alarmRecords);
        }

        /// <summary>
        /// Mirrors ConstructAlarmsInfo for logging records and logging groups, which
        /// GetRespectiveLoggingGroupNames consumes.
        /// </summary>
        private async Task<LoggingInfo> ConstructLoggingInfo(CancellationToken cancellationToken)
        {
            var loggingRecords = new MultiValueDictionary<string, LoggingRecord>();
            await foreach (var loggingRecord in _loggingService.GetByFilterAsync<LoggingRecord>(cancellationToken: cancellationToken)
                .ConfigureAwait(false))
            {
                if (loggingRecord.VariableName is null)
                {
                    continue;
                }

                loggingRecords.Add(loggingRecord.VariableName!.BindingSources.First().ObjectFullName, loggingRecord);
            }

            var loggingGroups = await _loggingService.GetByFilterAsync<DataLoggingManagement.LoggingGroup>(cancellationToken: cancellationToken)
                .ToDictionaryAsync(group => group.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);

            return new LoggingInfo(loggingGroups, loggingRecords);
        }

        /// <summary>
        /// Root types (no ParentId) get sort key 0, and child types get their Order, with Order as
        /// a tie-breaker. Roots with Order 3 and 1 and a child with Order 2 therefore come out as
        /// root 1, root 3, child 2. Roots thus precede children with a positive Order, so a
        /// structure is met before its elements.
        /// </summary>
        private static async IAsyncEnumerable<RawData> EnumerateVariableTypeAsync(IVariableService variableService, int counter,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var allTypesData = (await variableService.GetByFilterAsync<VariableType>(cancellationToken: cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false))
                .OrderBy(x => x.ParentId.HasValue
                    ? x.Order
                    : 0)
                .ThenBy(x => x.Order)
                .ToList();

            foreach (var rawData in GroupVariableTypesByStructure(counter, allTypesData))
            {
                yield return rawData;
            }
        }

        /// <summary>
        /// Consumes the list it is given by removing entries as it emits them. An empty list yields
        /// nothing. Each pass removes at least the head, so the loop ends. A structure row is
        /// followed directly by rows for its direct elements. The recursive call searches only the
        /// child list it receives.
        /// </summary>
        private static IEnumerable<RawData> GroupVariableTypesByStructure(int counter, IList<VariableType> types)
        {
            while (types.Count > 0)
            {
                var variableType = types.First();
                yield return new RawData(counter, PrepareVariableTypeData(variableType));
                if (variableType.IsUdtStructure)
                {
                    // The children are copied into a new list because the recursive call empties
                    // that list. The outer list still has to drop them itself, which the RemoveAll
                    // below does, so they are not emitted a second time.
                    var childTypes = types.Where(x => x.ParentId == variableType.UniqueId).ToList();
                    if (childTypes.Any())
                    {
                        foreach (var rawData in GroupVariableTypesByStructure(counter, childTypes))
                        {
                            yield return rawData;
                        }
                        types.RemoveAll(x => x.ParentId == variableType.UniqueId);
                    }
                }

                // The structure at index 0 is not its own child, so the RemoveAll above leaves it
                // in place, and index 0 still refers to it here.
                types.RemoveAt(0);
            }
        }

        private async IAsyncEnumerable<RawData> EnumerateColumnHeaderRowAsync(int counter)
        {
            foreach (var columnHeaderRow in await GetHeaderRowAsync().ConfigureAwait(false))
            {
                yield return new RawData(counter, columnHeaderRow);
            }
        }

        /// <summary>
        /// Returns nothing when the index is null or empty, or when it has no entry for the name.
        /// Each alarm's AlarmGroupId must be a key in the group dictionary. The dictionary indexer
        /// throws for a missing key before the null check is reached.
        /// </summary>
        private static IEnumerable<AlarmRowInformation> GetRespectiveAlarmObjects(string variableName,
            IDictionary<Guid, AlarmGroup> alarmGroups, IMultiValueDictionary<string, AlarmObject> alarms)
        {
            if (alarms is not null && alarms.Any())
            {
                if (!alarms.ContainsKey(variableName))
                {
                    yield break;
                }

                var variableAlarms = alarms[variableName];
                foreach (var alarm in variableAlarms)
                {
                    var group = alarmGroups[alarm.AlarmGroupId];
                    if (group is null)
                    {
                        throw new InvalidOperationException("group cannot be null");
                    }

                    yield return new AlarmRowInformation(alarm, group.Name, group.Id);
                }
            }
        }

        /// <summary>
        /// Returns null when there is nothing to export. Otherwise it returns the group names
        /// joined by commas. Groups "A" and "B" build ",A,B", and the trim turns that into "A,B".
        /// </summary>
        private static string? GetRespectiveLoggingGroupNames(string variableName,
            IDictionary<Guid, LoggingGroup> loggingGroups, IMultiValueDictionary<string, LoggingRecord> loggingRecords)
        {
            if (loggingRecords is null || !loggingRecords.Any() || !loggingRecords.ContainsKey(variableName))
            {
                return null;
            }

            var groupNames = string.Empty;
            var variableLoggingRecords = loggingRecords[variableName];
            foreach (var loggingRecord in variableLoggingRecords)
            {
                var group = loggingGroups[loggingRecord.LoggingGroupId];
                if (group is null)
                {
                    throw new InvalidOperationException("group cannot be null");
                }
                groupNames += $",{group.Name}";
            }

            return groupNames.Trim(',');
        }

        /// <summary>
        /// Produces five columns: row kind, full name, data type (empty for structure elements),
        /// data type name, and dimension. A UDT array reports "Array" as its data type and keeps
        /// its element type name. A structure reports "Structure" in both columns. Any other type
        /// repeats its element type name in both.
        /// </summary>
        private static string[] PrepareVariableTypeData(VariableType variableType)
        {
            var dataTypeName = variableType.ElementTypeName;
            var dataType = variableType.ElementTypeName;
            if (variableType.IsUdtArray)
            {
                dataType = "Array";
            }
            else if (variableType.IsUdtStructure)
            {
                dataTypeName = "Structure";
                dataType = "Structure";
            }

            return new[]
            {
                variableType.ParentId.HasValue ? "StructureElement" : "VariableType",
                CsvExporterBase.GetExportableString(variableType.FullName),
                variableType.ParentId.HasValue ? string.Empty : CsvExporterBase.GetExportableString(dataType)!,
                CsvExporterBase.GetExportableString(dataTypeName)!,
                variableType.Dimension
            };
        }

        /// <summary>
        /// Three label/value rows are followed by the column-name row. The timestamp is local time
        /// formatted with the invariant culture, so its text does not depend on the machine's
        /// locale.
        /// </summary>
        private async Task<IEnumerable<string[]>> GetHeaderRowAsync()
        {
            var columnNamesList = new List<string[]>
            {
                new[] { "Project Name", CsvExporterBase.GetExportableString(GetProjectName())! },
                new[] { "Export Date/Time", DateTime.Now.ToString(CultureInfo.InvariantCulture) },
                new[] { "Export Variable Number", (await _variableService.GetAllCountAsync<Variable>().ConfigureAwait(false)).ToString(CultureInfo.InvariantCulture) },
                VariableExportHelper.VariableExportColumns
            };
            return columnNamesList;
        }

        private string GetProjectName()
        {
            var appProjectName = "_-~temp";
            // A null or empty project path falls back to the fixed name above. Otherwise only the
            // file name without its extension is used, so "Projects/Plant.prj" gives "Plant".
            if (!string.IsNullOrEmpty(_appEnvService.CurrentProjectPath))
            {
                appProjectName = Path.GetFileNameWithoutExtension(_appEnvService.CurrentProjectPath);
            }

            return appProjectName;
        }
    }
}
