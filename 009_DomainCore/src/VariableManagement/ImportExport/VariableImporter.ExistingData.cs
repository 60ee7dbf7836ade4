using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.AlarmManagement;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.SystemArchitecture;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System;
using System.Threading;
using Bellero.Shared;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal partial class VariableImporter : ImporterBase
    {
        /// <summary>
        /// Reconciles stored variables under the selected equipment with the imported ones. Entries
        /// matched and identical are dropped from VariablesToUpdate, entries matched but different
        /// take the existing properties, and stored variables with no imported match are queued for
        /// deletion.
        /// </summary>
        private async Task RemoveOrUpdateSelectedEquipmentVariablesAsync(VariableImportActionContext context)
        {
            // Without a selected equipment there is no folder scope, so nothing is deleted and
            // VariablesToUpdate is left as built.
            if (context.VariableImportInitializeData.SelectedEquipment is null)
                return;

            // every existing variable located under the selected equipment folders is either kept, updated or deleted
            List<Guid> folderIds = GetNestedFolders(context.VariableImportInitializeData.SelectedEquipment, context.VariableImportInitializeData.SymbolFolderByFullName)
                .Select(f => f.UniqueId)
                .ToList();

            // Variables with no folder can never match the filter, so only foldered variables
            // under the selected equipment are candidates for deletion.
            IAsyncEnumerable<Variable> existingVariables = _variableService.GetByFilterAsync<Variable>(
                v => v.FolderId != null && folderIds.Contains(v.FolderId.Value),
                new GetOptions() { IncludeChildren = true },
                default);

            // VariablesToUpdate is keyed by FullName, so an existing variable counts as matched
            // only when its full name is equal.
            await foreach (Variable existingVariable in existingVariables.ConfigureAwait(false))
            {
                // A stored variable found here is either removed from the update set or given the
                // existing properties, never both.
                if (context.VariablesToUpdate.TryGetValue(existingVariable.FullName, out Variable variableToUpdate))
                {
                    // Identical variables are removed from the update set so the later update
                    // skips them; removing during this loop is fine because the loop enumerates
                    // stored variables, not the dictionary.
                    if (VariableComparer.IsSameSymbolVariable(variableToUpdate, existingVariable))
                        context.VariablesToUpdate.Remove(variableToUpdate.FullName);
                    else
                        SetExistingProperties(variableToUpdate, existingVariable);
                }
                else
                {
                    // Any stored variable under the equipment that the import no longer names is
                    // deleted.
                    context.VariablesIdsToDelete.Add(existingVariable.UniqueId);
                }
            }
        }

        /// <summary>
        /// Fills the alarm and logging lookups keyed as "group.name". A service is queried only
        /// when its group dictionary is non-empty, so with no groups its lookup stays empty.
        /// </summary>
        private async Task LoadExistingAlarmsAndLoggingRecordsAsync(
            Dictionary<string, AlarmGroup> alarmGroupsByName,
            Dictionary<string, AlarmObject> alarmsByFullName,
            Dictionary<string, LoggingGroup> loggingGroupsByName,
            Dictionary<string, LoggingRecord> loggingRecordsByFullName,
            CancellationToken cancellationToken)
        {
            if (alarmGroupsByName.Count > 0)
            {
                await foreach (AlarmObject alarm in _alarmService.GetByFilterAsync<AlarmObject>(null, null, cancellationToken).ConfigureAwait(false))
                {
                    // Key format is "GroupName.Name"; with group "G1" and alarm "High" the key is
                    // "G1.High". A later alarm with the same key overwrites the earlier one.
                    string alarmFullName = string.Concat(alarm.AlarmGroupName, ".", alarm.Name);
                    alarmsByFullName[alarmFullName] = alarm;
                }
            }

            if (loggingGroupsByName.Count > 0)
            {
                await foreach (LoggingRecord record in _loggingService.GetByFilterAsync<LoggingRecord>(null, null, cancellationToken).ConfigureAwait(false))
                {
                    string recordName = record.Name;
                    // Records with a null or empty name are skipped and never get a key.
                    if (!string.IsNullOrEmpty(recordName))
                    {
                        string recordFullName = string.Concat(record.LoggingGroupName, ".", recordName);
                        loggingRecordsByFullName[recordFullName] = record;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the types by whether their full name is already known. Known ones get ids through
        /// UpdateUniqueIdRecursive and go through update, the rest are added.
        /// </summary>
        private async Task AddOrUpdateVariableTypesAsync(ICollection<VariableType> variableTypesToAdd, VariableImportInitializeData variableImportInitializeData, ProgressReporter progressReporter)
        {
            List<VariableType> newVariableTypes = new();
            List<VariableType> existingVariableTypes = new();

            foreach (VariableType variableType in variableTypesToAdd)
            {
                if (variableImportInitializeData.VariableTypesByFullName.TryGetValue(variableType.FullName, out VariableType _))
                {
                    // Ids must be set before UpdateRangeAsync so the update addresses the stored
                    // types rather than new ones.
                    UpdateUniqueIdRecursive(variableType, variableImportInitializeData);
                    existingVariableTypes.Add(variableType);
                }
                else
                {
                    newVariableTypes.Add(variableType);
                }
            }

            // Only additions pass IgnoreLimits; updates run under the normal limits.
            if (newVariableTypes.Any())
            {
                await _variableService.AddRangeAsync<VariableType>(newVariableTypes,
                    new AddOperationOptions()
                    {
                        ProgressReporter = progressReporter,
                        IgnoreLimits = true
                    },
                    default).ConfigureAwait(false);
            }

            // The add runs first, so new types are stored before existing ones are updated.
            if (existingVariableTypes.Any())
            {
                await _variableService.UpdateRangeAsync<VariableType>(existingVariableTypes,
                    new AddOperationOptions()
                    {
                        ProgressReporter = progressReporter,
                    },
                    default).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends all remaining variables in one update call; the cancellation token is default, so
        /// it can't be cancelled.
        /// </summary>
        private async Task UpdateVariablesAsync(ICollection<Variable> variablesToUpdate, ProgressReporter progressReporter)
        {
            await _variableService.UpdateRangeAsync<Variable>(variablesToUpdate,
                new AddOperationOptions()
                {
                    ProgressReporter = progressReporter,
                },
                default).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Lookup state shared across one import run; the doc comments below say which dictionaries are
    /// updated as items are added.
    /// </summary>
    internal class VariableImportInitializeData
    {
        /// <summary>
        /// Nothing here reads this flag.
        /// </summary>
        public bool IsSymbolUpdate { get; set; }
        /// <summary>
        /// Used when the import symbol option is launched from a specific equipment. In this situation, this selected equipment name
        /// is used in addition of the folder tree of the variable. This makes that folder structure custommer import is ignored
        ///  (in favor of the one that is constructed) and prevent them from bypassing the folder name limitation.
        ///  * In other situations, this is null
        /// </summary>
        public string SelectedEquipment { get; set; } = default;
        /// <summary>
        /// Holds all the variable names. Update when a variable or a folder is added.
        /// </summary>
        public Dictionary<string, Variable> VariablesByFullName { get; set; } = new();
        /// <summary>
        /// Hold all the scan rate. Update when a new scan rate is added.
        /// </summary>
        public Dictionary<string, ScanRate> ScanRatesByName { get; set; } = new();
        /// <summary>
        /// Holds all the folder names. Update when a folder is added
        /// </summary>
        public Dictionary<string, VariableFolder> VariableFolderByFullName { get; set; } = new();
        /// <summary>
        /// Used to find the folders under the selected equipment when scoping deletions.
        /// </summary>
        public Dictionary<string, VariableFolder> SymbolFolderByFullName { get; set; } = new();
        /// <summary>
        /// Holds all the variable type names. Update when a folder is added
        /// </summary>
        public Dictionary<string, VariableType> VariableTypesByFullName { get; set; } = new();
        /// <summary>
        /// Holds all the driver names. Update when a driver is added
        /// </summary>
        public Dictionary<Guid, Driver> DriversById { get; set; } = new();
        /// <summary>
        /// Holds all the equipment names. Update when a driver is added
        /// </summary>
        public Dictionary<string, Equipment> EquipmentsByName { get; set; } = new();
        /// <summary>
        /// Holds all the existing alarm group names. Update when an alarm group is added.
        /// </summary>
        public Dictionary<string, AlarmGroup> AlarmsGroupsByName { get; set; } = new();
        /// <summary>
        /// Holds all the existing alarm object names. Update when an alarm object is added.
        /// </summary>
        public Dictionary<string, AlarmObject> AlarmsByFullName { get; set; } = new();
        /// <summary>
        /// Holds all the existing logging group names. Update when a logging group is added.
        /// </summary>
        public Dictionary<string, LoggingGroup> LoggingGroupsByName { get; set; } = new();
        /// <summary>
        /// Holds all the existing logging object names. Update when an logging object is added.
        /// </summary>
        public Dictionary<string, LoggingRecord> LoggingRecordsByFullName { get; set; } = new();
        /// <summary>
        /// Holds all the existing unique file name generator and their corresponding variable parent folder unique id.
        /// </summary>
        public Dictionary<Guid, UniqueNameGenerator> NameGeneratorByFolderId { get; set; } = new();
        /// <summary>
        /// Holds all the existing variable name at the startup of the import operation.
        /// This doesn't update in real time since the variable and folder can ge use for further inspection in the import file.
        /// What is mostly important is to store the list of variable to delete duplicate in some corner cases
        /// since they have unique id.
        /// </summary>
        public HashSet<string> AllExistingVariableParentNames { get; set; } = new();
        /// <summary>
        /// Holds all the existing folder name at the startup of the import operation.
        /// This doesn't update in real time since the variable and folder can ge use for further inspection in the import file.
        /// What is mostly important is to store the list of folder to delete duplicate in some corner cases
        /// since they have unique id.
        /// </summary>
        public HashSet<string> AllExistingFolderNames { get; set; } = new();
    }
}
