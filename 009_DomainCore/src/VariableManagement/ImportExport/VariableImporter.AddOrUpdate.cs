/*
 * Applies the changes a variable import has worked out to the stored data. Each method reads one
 * kind of pending change from the shared VariableImportActionContext and passes it to the matching
 * service. Within a method, deletions run before additions and additions before updates, and any
 * empty collection is skipped without a service call. Additions of folders, logging items, alarm
 * groups and alarms pass IgnoreLimits, while logging record and alarm updates use default options.
 * Variable types take a separate path for AddToExisting, where renamed types are written back into
 * the context's variables.
 */
#region Using Directives

using Bellero.Shared;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.SystemArchitecture;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

#endregion

namespace Domain.Core.VariableManagement.ImportExport
{
    internal partial class VariableImporter : ImporterBase
    {
        /// <summary>
        /// Variables are deleted first, then added, then updated, so an update is never sent for an
        /// item removed in the same call.
        /// </summary>
        private async Task AddOrUpdateVariablesAsync(VariableImportActionContext context, ProgressReporter progressReporter)
        {
            if (context.VariablesIdsToDelete.Any())
            {
                var changeInfos = await _variableService.DeleteByIdsAsync<Variable>(context.VariablesIdsToDelete).ConfigureAwait(false);
            }

            if (context.VariablesToAdd.Any())
            {
                // Variable additions go through AddToExistingData together with the progress
                // reporter, not straight to the variable service as folder additions do.
                await AddToExistingData(context.VariablesToAdd, progressReporter).ConfigureAwait(false);
            }

            if (context.VariablesToUpdate.Any())
            {
                // Only the dictionary's values are passed to the update, so its keys never reach
                // the service.
                await UpdateVariablesAsync(context.VariablesToUpdate.Values, progressReporter).ConfigureAwait(false);
            }
        }

        private async Task AddOrUpdateVariableFoldersAsync(VariableImportActionContext context)
        {
            if (context.VariableFolderIdsToDelete.Any())
            {
                await _variableService.DeleteByIdsAsync<VariableFolder>(context.VariableFolderIdsToDelete).ConfigureAwait(false);
            }

            if (context.VariableFoldersToAdd.Any())
            {
                await _variableService.AddRangeAsync(context.VariableFoldersToAdd.Values.ToList(), new AddOperationOptions() { IgnoreLimits = true }).ConfigureAwait(false);
            }

            if (context.VariableFoldersToUpdate.Any())
            {
                // Each patch is addressed by the folder's UniqueId and replaces only
                // SymbolFilePath and SymbolFileFormat, so all other stored folder properties keep
                // their current values.
                var patches = context.VariableFoldersToUpdate.Values.Select(folder =>
                    _patchFactory.CreatePatch<VariableFolder>(folder.UniqueId)
                    .Replace(f => f.SymbolFilePath, folder.SymbolFilePath)
                    .Replace(f => f.SymbolFileFormat, folder.SymbolFileFormat)).ToList();

                await _variableService.ApplyPatchesAsync(patches).ConfigureAwait(false);
            }
        }

        private async Task AddOrUpdateLoggingGroupsAsync(VariableImportActionContext context)
        {
            if (context.LoggingGroupsToAdd.Any())
            {
                // Logging groups are added before logging records, in the same order that
                // AddOrUpdateAlarmsAsync uses for alarm groups and alarms.
                await _loggingService.AddRangeAsync(context.LoggingGroupsToAdd.Values.ToList(), new AddOperationOptions() { IgnoreLimits = true }).ConfigureAwait(false);
            }

            if (context.LoggingRecordsToAdd.Any())
            {
                await _loggingService.AddRangeAsync(context.LoggingRecordsToAdd, new AddOperationOptions() { IgnoreLimits = true }).ConfigureAwait(false);
            }

            if (context.LoggingRecordsToUpdate.Any())
            {
                // Record updates use AddOperationOptions.CreateDefault() instead of setting
                // IgnoreLimits as the additions above do.
                await _loggingService.UpdateRangeAsync(context.LoggingRecordsToUpdate, AddOperationOptions.CreateDefault()).ConfigureAwait(false);
            }
        }

        private async Task AddOrUpdateAlarmsAsync(VariableImportActionContext context)
        {
            if (context.AlarmGroupsToAdd.Any())
            {
                // Groups are added before alarms, so alarms can refer to groups created in the same
                // import.
                await _alarmService.AddRangeAsync(context.AlarmGroupsToAdd.Values.ToList(), new AddOperationOptions() { IgnoreLimits = true }).ConfigureAwait(false);
            }

            if (context.AlarmsToAdd.Any())
            {
                await _alarmService.AddRangeAsync(context.AlarmsToAdd, new AddOperationOptions() { IgnoreLimits = true }).ConfigureAwait(false);
            }

            if (context.AlarmsToUpdate.Any())
            {
                await _alarmService.UpdateRangeAsync(context.AlarmsToUpdate, AddOperationOptions.CreateDefault()).ConfigureAwait(false);
            }
        }

        private async Task AddOrUpdateVariableTypesAsync(VariableImportActionContext context, ProgressReporter progressReporter)
        {
            if (context.VariableTypesIdsToDelete.Any())
            {
                // Type deletion sets IgnoreDependentItems, unlike the variable and folder
                // deletions, which use the service's default delete options.
                var changeInfos = await _variableService.DeleteByIdsAsync<VariableType>(context.VariableTypesIdsToDelete, new DeleteOperationOption() { IgnoreDependentItems = true }).ConfigureAwait(false);
            }

            if (context.VariableTypesToAdd.Any())
            {
                // Only AddToExisting has to prepare the types and fix up renames. Any other option
                // hands the types to AddOrUpdateVariableTypesAsync together with the import's
                // initialize data.
                if (context.ImportOption == ImportOption.AddToExisting)
                {
                    // These three calls must stay in this order: the types are prepared first,
                    // ReplaceExistingData returns a new-to-old name mapping, and
                    // UpdateTypeNameInVariables needs that mapping to adjust the type names the
                    // context's variables refer to.
                    PrepareForAddToExisting(context.VariableTypesToAdd);
                    var newToOldNameMapping = await ReplaceExistingData(context.VariableTypesToAdd, progressReporter).ConfigureAwait(false);
                    UpdateTypeNameInVariables(context, newToOldNameMapping);
                }
                else
                {
                    // This calls the overload that takes the types, the import's initialize data
                    // and the progress reporter, not this method again.
                    await AddOrUpdateVariableTypesAsync(context.VariableTypesToAdd, context.VariableImportInitializeData, progressReporter).ConfigureAwait(false);
                }
            }
        }
    }
}
