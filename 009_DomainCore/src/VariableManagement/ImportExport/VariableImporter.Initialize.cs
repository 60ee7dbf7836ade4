/*
 * Gathers the existing project data a variable import needs before any rows are processed and
 * returns it as one lookup bundle. Drivers, equipment, scan rates, folders, variable types,
 * variables, alarm groups and logging groups are read from their services into dictionaries keyed
 * by id, name or full name. Folders are split into plain and symbol folders, and each folder gets
 * a name generator seeded with names already used in it. The bundle is returned as a plain object
 * from the base importer's initialization hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Threads = System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Bellero.Shared;
using Domain.Core.VariableManagement.ImportExport;
using Domain.Core.AlarmManagement;
using Domain.Core.DataLoggingManagement;

namespace Domain.Core.VariableManagement.ImportExport {
    internal partial class VariableImporter : ImporterBase {
        protected override async Task<object> InitializeImportAsync(ImportParams args, CancellationToken cancellationToken) {
            // Each lookup below is fully awaited into a dictionary before the next query starts,
            // so the services are queried one after another.
            var driversById = await _driverService.GetByFilterAsync<Driver>(cancellationToken: cancellationToken).ToDictionaryAsync(driver => driver.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);
            var equipmentsByName = await _driverService.GetByFilterAsync<Equipment>(cancellationToken: cancellationToken).ToDictionaryAsync(equipment => equipment.Name, cancellationToken: cancellationToken).ConfigureAwait(false);
            var scanRateByName = await _variableService.GetByFilterAsync<ScanRate>(cancellationToken: cancellationToken).ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken).ConfigureAwait(false);
            var folderById = await _variableService.GetByFilterAsync<VariableFolder>(cancellationToken: cancellationToken).ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);
            var variableFoldersByFullName = new Dictionary<string, VariableFolder>();
            var symbolFolderByFullName = new Dictionary<string, VariableFolder>();
            var isSymbolUpdate = false;
            string selectedEquipment = null;
            // Only compact symbol imports that carry symbol parameters set the selected equipment
            // and the update flag; other imports leave them false and null.
            if(args.FileType == ImportFileType.CompactSymbol && args is SymbolImportParams symbolImportParams) {
                // The dictionary indexer throws KeyNotFoundException if the requested equipment
                // name does not match any loaded equipment.
                symbolImportParams.SetSelectedEquipment(equipmentsByName[symbolImportParams.EquipmentName]);
                isSymbolUpdate = symbolImportParams.IsSymbolUpdate;
                selectedEquipment = symbolImportParams.EquipmentName;
            }
            // Collects every taken folder-level name: equipment names plus each folder's short
            // name, not its full path.
            var allExistingFolderNames = new HashSet<string>();
            allExistingFolderNames.AddRange(equipmentsByName.Keys);
            var nameGeneratorByFolderId = new Dictionary<Guid, UniqueNameGenerator>();
            foreach (var variableFolder in folderById.Values) {
                // The full name is resolved by walking parents through folderById, so the
                // dictionary must hold every folder before this loop runs.
                var fullName = GetFolderFullName(variableFolder, folderById);
                if(!variableFolder.IsSymbol) {
                    // Add throws if two plain folders resolve to the same full name; symbol
                    // folders are checked separately in their own dictionary.
                    variableFoldersByFullName.Add(fullName, variableFolder);
                }
                else {
                    symbolFolderByFullName.Add(fullName, variableFolder);
                }
                allExistingFolderNames.Add(variableFolder.Name);
                var variableGen = new UniqueNameGenerator();
                // Each folder starts with an empty generator; used names are added after the full
                // variable scan below.
                nameGeneratorByFolderId[variableFolder.UniqueId] = variableGen;
            }

            // Runs before the variable scan, so it sees the generators while they hold no variable
            // names yet.
            UpdateNameGeneratorsByFolderId(nameGeneratorByFolderId, allExistingFolderNames);
            var variableTypesByFullName = await _variableService
                .GetByFilterAsync<VariableType>(options: new GetOptions { IncludeChildren = true }, cancellationToken: cancellationToken)
                .ToDictionaryAsync(x => x.FullName, cancellationToken: cancellationToken)
                .ConfigureAwait(false);
            // The variable query is streamed and consumed once by the loop below rather than
            // loaded into a dictionary up front.
            var variables = _variableService.GetByFilterAsync<Variable>(options: new GetOptions { IncludeChildren = true }, cancellationToken: cancellationToken);
            var allExistingVariableParentNames = new HashSet<string>();
            var existingVariablesByFullName = new Dictionary<string, Variable>();
            await foreach (var x in variables.ConfigureAwait(false)) {
                {
                    // Walks each top-level variable and all its descendant variables. With folder
                    // "Pumps" and name "Speed" the key is "Pumps.Speed"; without a folder it is
                    // just "Speed". Add throws on a repeated key.
                    foreach (var variable in x.EnumerateSelfAndAllChildren().OfType<Variable>()) {
                        var name = !string.IsNullOrEmpty(variable.FolderName)
                            ? $"{variable.FolderName}.{variable.Name}"
                            : variable.Name;

                        existingVariablesByFullName.Add(name, variable);
                    }
                }
                    // Only top-level names are registered. Variables without a folder use
                    // Guid.Empty, so the indexer throws unless a generator exists under that id.
                    nameGeneratorByFolderId[x.FolderId ?? Guid.Empty].AddUsedName(x.Name);
                    allExistingVariableParentNames.Add(x.Name);
            }

            var existingAlarmsGroupsByName = await _alarmService
                .GetByFilterAsync<AlarmGroup>(cancellationToken: cancellationToken)
                .ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            var existingLoggingGroupsByName = await _loggingService
                .GetByFilterAsync<LoggingGroup>(cancellationToken: cancellationToken)
                .ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // Both dictionaries start empty here; their contents come only from the call below,
            // since nothing else in this method writes them.
            var newAlarmPerFullName = new Dictionary<string, AlarmObject>();
            var newLoggingPerFullName = new Dictionary<string, LoggingRecord>();

            // ConfigureAwait(true) here, unlike the other awaits, resumes on the captured context.
            await LoadExistingAlarmsAndLoggingRecordsAsync(existingAlarmsGroupsByName, newAlarmPerFullName, existingLoggingGroupsByName, newLoggingPerFullName, cancellationToken).ConfigureAwait(true);

            // Callers cast the returned object to this type to reach the lookups built above.
            return new VariableImportInitializeData {
                VariablesByFullName = existingVariablesByFullName,
                VariableFolderByFullName = variableFoldersByFullName,
                SymbolFolderByFullName = symbolFolderByFullName,
                VariableTypesByFullName = variableTypesByFullName,
                ScanRatesByName = scanRateByName,
                DriversById = driversById,
                EquipmentsByName = equipmentsByName,
                AlarmsGroupsByName = existingAlarmsGroupsByName,
                AlarmsByFullName = newAlarmPerFullName,
                LoggingGroupsByName = existingLoggingGroupsByName,
                LoggingRecordsByFullName = newLoggingPerFullName,
                NameGeneratorByFolderId = nameGeneratorByFolderId,
                AllExistingVariableParentNames = allExistingVariableParentNames,
                AllExistingFolderNames = allExistingFolderNames,
                IsSymbolUpdate = isSymbolUpdate,
                SelectedEquipment = selectedEquipment,
            };
        }
    }
}
