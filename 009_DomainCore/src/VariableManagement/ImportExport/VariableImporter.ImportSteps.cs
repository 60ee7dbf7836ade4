using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal partial class VariableImporter : ImporterBase
    {
        /// <summary>
        /// Yields the named folder and then, depth first, every folder below it, found through
        /// ParentId links. An unknown name yields nothing. The folders are keyed by full name, and
        /// a cycle in the ParentId links would never end.
        /// </summary>
        private static IEnumerable<VariableFolder> GetNestedFolders(string parentFolderName,
            IDictionary<string, VariableFolder> symbolFolders)
        {
            if (symbolFolders.TryGetValue(parentFolderName, out var parentFolder))
            {
                yield return parentFolder;

                foreach (var nestedFolder in symbolFolders.Values.Where(f => f.ParentId == parentFolder.UniqueId)
                    .SelectMany(
                        c => GetNestedFolders(c.FullName, symbolFolders)))
                {
                    yield return nestedFolder;
                }
            }
        }

        /// <summary>
        /// Copies the settings the user may have changed from the stored variable onto the variable
        /// read from the file, recursing into children matched by full name. Children found on only
        /// one side are left as they are.
        /// </summary>
        private static void SetExistingProperties(Variable variable, Variable existingVariable)
        {
            variable.DataSharing = existingVariable.DataSharing;
            // The string encoding is kept only when the data type is unchanged, because an
            // encoding may not fit a new type.
            if (variable.DataType == existingVariable.DataType)
            {
                variable.StringEncode = existingVariable.StringEncode;
            }

            variable.InputRange = existingVariable.InputRange;
            // Min and Max are copied only while an input range is enabled.
            if (variable.InputRange)
            {
                SetMinMaxValues(variable, existingVariable);
            }

            var children = variable.Children.ToDictionary(c => c.FullName);
            existingVariable.Children.ForEach(existingChild =>
            {
                if (children.TryGetValue(existingChild.FullName, out var child))
                {
                    SetExistingProperties(child, existingChild);
                }
            });
        }

        private static void SetMinMaxValues(Variable variable, Variable existingVariable)
        {
            // Keeps the stored limits only if both still fit the possibly changed data type;
            // otherwise both are reset to the full range of that type, so a stored pair is never
            // split.
            if (Utils.IsMinAndMaxInRange(variable.DataType, existingVariable.Min, existingVariable.Max))
            {
                variable.Min = existingVariable.Min;
                variable.Max = existingVariable.Max;
            }
            else
            {
                variable.Min = Utils.GetMinValue(variable.DataType);
                variable.Max = Utils.GetMaxValue(variable.DataType);
            }
        }

        /// <summary>
        /// Returns true when there is anything to import. When there is nothing to import and no
        /// row was reported as invalid, the whole import is marked as failed; when invalid rows
        /// exist, the summary explains the result instead.
        /// </summary>
        private bool IsValidFile(VariableImportActionContext context)
        {
            if (context.VariablesToAdd.Any() || context.VariablesToUpdate.Any() || context.VariableTypesToAdd.Any())
            {
                return true;
            }

            if (!ImportSummary.Any())
            {
                context.IsImported = false;
                context.ErrorKey = "FILE_IMPORT_FAILED";
            }

            return false;
        }

        /// <summary>
        /// Index loop instead of foreach, because items are removed from the list while it is
        /// walked. After a RemoveAt the index stays the same, so the next item is not skipped.
        /// </summary>
        private void RemoveInvalidVariableTypes(VariableImportActionContext context)
        {
            int i = 0;
            // This lookup is built once and is not updated as types are removed, so the cycle
            // check still sees types that were removed earlier in this pass.
            Dictionary<string, VariableType> variableTypeToAdd = context.VariableTypesToAdd
                .ToDictionary(v => v.FullName);

            while (i < context.VariableTypesToAdd.Count)
            {
                var type = context.VariableTypesToAdd[i];
                if (CheckForCyclicReference(type, variableTypeToAdd))
                {
                    ImportSummary.InvalidItems.Add("DataType",
                        new ImportSummaryItem(type.FullName, "TXT_IMPORT_INVALID_DATA_TYPE"));
                    context.VariableTypesToAdd.RemoveAt(i);
                    continue;
                }

                // A UDT array whose element type is neither primitive nor still in the import list
                // is dropped without a summary entry.
                if (type.IsUdtArray &&
                    !VariableType.IsPrimitiveType(type.ElementTypeName) &&
                    context.VariableTypesToAdd.All(y => y.FullName != type.ElementTypeName))
                {
                    context.VariableTypesToAdd.RemoveAt(i);
                    continue;
                }

                // Children are collected first and removed afterwards, since the list cannot be
                // changed while ForEach runs over it.
                var childrenToRemove = new List<VariableType>();
                type.Children.ForEach(x =>
                {
                    if (!VariableType.IsPrimitiveType(x.ElementTypeName) &&
                        context.VariableTypesToAdd.All(y => y.FullName != x.ElementTypeName))
                    {
                        childrenToRemove.Add(x);
                        var typeName = x.ParentName + "." + x.Name + " - (" + x.ElementTypeName + ")";
                        ImportSummary.InvalidItems.Add("DataType",
                            new ImportSummaryItem(typeName, "TXT_IMPORT_INVALID_DATA_TYPE"));
                    }
                });

                foreach (var child in childrenToRemove)
                {
                    type.Children.Remove(child);
                }

                i++;
            }

            // Removing invalid children can leave structures empty. Those are removed next, and
            // each removal starts another full pass, because other types may refer to the types
            // just dropped. This repeats until no empty structure is left.
            RemoveStructureWithoutElements(context);
        }

        private void RemoveStructureWithoutElements(VariableImportActionContext context)
        {
            var structureWithoutElements =
                context.VariableTypesToAdd.Where(x => x.IsUdtStructure && x.Children.Count == 0).ToList();

            foreach (var item in structureWithoutElements)
            {
                ImportSummary.InvalidItems.Add("DataType",
                    new ImportSummaryItem(item.Name, "TXT_IMPORT_INVALID_DATA_TYPE"));
            }

            context.VariableTypesToAdd.RemoveAll(x => x.IsUdtStructure && x.Children.Count == 0);

            if (structureWithoutElements.Count > 0)
            {
                RemoveInvalidVariableTypes(context);
            }
        }

        /// <summary>
        /// Walks every type reachable from variableType, each referenced type name only once so
        /// that a cycle elsewhere cannot loop forever. The type is cyclic when a non-structure
        /// element points back to its own full name. Types that are not in the import list stop the
        /// walk.
        /// </summary>
        private static bool CheckForCyclicReference(VariableType variableType,
            IDictionary<string, VariableType> variableTypeToAdd)
        {
            var items = new[] { variableType };
            var alreadyAddedItems = new HashSet<string>();
            var childReferences = items
                .EnumerateHierarchy(
                    udtElement =>
                    {
                        if (udtElement.IsUdtStructure)
                        {
                            return udtElement.Children;
                        }

                        if (VariableType.IsPrimitiveType(udtElement.ElementTypeName))
                        {
                            return null;
                        }

                        if (!alreadyAddedItems.Contains(udtElement.ElementTypeName) &&
                            variableTypeToAdd.TryGetValue(udtElement.ElementTypeName, out var referenceVariable))
                        {
                            alreadyAddedItems.Add(udtElement.ElementTypeName);
                            // An array type is yielded as itself so that its element type is
                            // followed next; a structure yields its members.
                            return referenceVariable.IsUdtArray ? new[] { referenceVariable } : referenceVariable.Children;
                        }

                        return null;
                    });

            return childReferences.Any(udt => !udt.IsUdtStructure && udt.ElementTypeName == variableType.FullName);
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against a data source this code
        // base does not have (IServiceDependencies.DataSource, ImportAction, VariableImportAction, VariableTypeFolders).
        // ImportDataAsync uses AddOrUpdateVariableTypesAsync in VariableImporter.AddOrUpdate.cs for this job.
#if UNRESOLVED_API
        private async Task ImportVariableTypeDataAsync(VariableImportActionContext context, ProgressReporter progressReporter)
        {
            if (context.VariableTypesToAdd.Any())
            {
                var types = context.VariableTypesToAdd.ToList();
                foreach (var type in types)
                {
                    // The ID option decides whether stored types keep the IDs from the file or are
                    // given new ones.
                    type.ImportAction = context.ImportOption == ImportOption.PreserveUniqueIDsInSystem
                        ? VariableImportAction.AddWithIds
                        : VariableImportAction.AddWithNewIds;
                }

                var oldTypeNameNewNameMapping = new Dictionary<string, string>();
                var variableTypesFoldersToAdd = context.VariableTypeFolders.Add.Values.ToList();

                // The data source fills oldTypeNameNewNameMapping with types renamed to avoid
                // clashes; those names are then applied to the pending variables.
                await _serviceDependencies.DataSource
                    .UpdateAndAddTypeObjectsAsync(null, types, null, null, null, null, null,
                        variableTypesFoldersToAdd, false, true,
                        oldTypeNameNewNameMapping)
                    .ConfigureAwait(false);

                progressReporter.ReportOnComplete();

                // This must run before the variables are saved, or they would keep the type names
                // from the file.
                UpdateTypeNameInVariables(context, oldTypeNameNewNameMapping);
            }
        }
#endif

        private static void UpdateTypeNameInVariables(VariableImportActionContext context,
            IDictionary<string, string> oldTypeNameNewNameMapping)
        {
            if (context.VariablesToAdd.Any())
            {
                UpdateTypeNameInVariables(context.VariablesToAdd, oldTypeNameNewNameMapping);
            }

            if (context.VariablesToUpdate.Any())
            {
                UpdateTypeNameInVariables(context.VariablesToUpdate.Values, oldTypeNameNewNameMapping);
            }
        }

        /// <summary>
        /// Recurses through children, since members of UDT variables carry type names too.
        /// </summary>
        private static void UpdateTypeNameInVariables(ICollection<Variable> variables,
            IDictionary<string, string> oldTypeNameNewNameMapping)
        {
            foreach (var oldVariable in variables)
            {
                if (oldVariable.DataType != null &&
                    oldTypeNameNewNameMapping.TryGetValue(oldVariable.DataType, out var newTypeName))
                {
                    oldVariable.DataType = newTypeName;
                }

                if (oldVariable.Children.Any())
                {
                    UpdateTypeNameInVariables(oldVariable.Children, oldTypeNameNewNameMapping);
                }
            }
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against a data source this code
        // base does not have (IServiceDependencies.DataSource, VariableImportActionContext.VariableFolders).
        // ImportDataAsync uses AddOrUpdateVariableFoldersAsync in VariableImporter.AddOrUpdate.cs for this job.
#if UNRESOLVED_API
        /// <summary>
        /// After saving, each new folder is also added to its parent's Children so the folder tree
        /// in memory matches what was stored.
        /// </summary>
        private async Task ImportFolderData(VariableImportActionContext context)
        {
            if (context.VariableFolders.Add.Any())
            {
                await _serviceDependencies.DataSource.UpdateAndAddTypeObjectsAsync(null,
                    null,
                    null,
                    null,
                    context.VariableFolders.Add.Values, null, null, null).ConfigureAwait(false);

                context.VariableFolders.Add
                    .ForEach(kv =>
                    {
                        var folderChildPair = kv.Value;
                        if (folderChildPair.Parent != null)
                        {
                            folderChildPair.Parent.Children.Add(folderChildPair.Item);
                        }
                    });
            }
        }
#endif

        private async Task ImportScanRateDataAsync(VariableImportActionContext context)
        {
            if (context.ScanRatesToAdd.Any())
            {
                // IgnoreLimits allows an import to go past the usual count limits for scan rates.
                await _scanRateService.AddRangeAsync(context.ScanRatesToAdd.Values.ToList(),
                    new AddOperationOptions { IgnoreLimits = true }).ConfigureAwait(false);
            }

            if (context.ScanRatesToUpdate.Any())
            {
                await _scanRateService.UpdateRangeAsync(context.ScanRatesToUpdate.Values,
                    new AddOperationOptions { IgnoreLimits = true }).ConfigureAwait(false);
            }
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against a data source this code
        // base does not have (IServiceDependencies.DataSource, ImportAction, VariableImportAction, AlarmImportAction,
        // LoggerImportAction, OperationOption, LoggersToAdd...). ImportDataAsync uses AddOrUpdateVariablesAsync,
        // AddOrUpdateAlarmsAsync and AddOrUpdateLoggingGroupsAsync in VariableImporter.AddOrUpdate.cs for these jobs.
#if UNRESOLVED_API
        private async Task ImportVariableDataAsync(VariableImportActionContext context, ProgressReporter progressReporter)
        {
            if (context.VariablesToAdd.Any())
            {
                context.VariablesToAdd.ForEach(var =>
                {
                    var.ImportAction = context.ImportOption == ImportOption.PreserveUniqueIDsInSystem
                        ? VariableImportAction.AddWithIds
                        : VariableImportAction.AddWithNewIds;
                });

                var variablesToAdd = context.VariablesToAdd;

                await _serviceDependencies.DataSource.UpdateAndAddTypeObjectsAsync(null,
                    null,
                    variablesToAdd,
                    null,
                    context.VariableImportInitializeData.IndicatorImagesToAdd.Values.ToList(),
                    null, null, null).ConfigureAwait(false);

                progressReporter.ReportOnComplete();
            }

            if (context.VariablesToUpdate.Any())
            {
                progressReporter.ReportOnStart("TXT_MSG_IMPORTING_VARIABLES_PROGRESS", "TXT_UPDATE_VARIABLES");

                // Failures during the update are caught and reported through the context instead
                // of being thrown. Failures while adding variables above are not caught here.
                var actionResult =
                    await _serviceDependencies.DataSource.UpdateTypeObjectsAsync(null,
                            context.VariablesToUpdate.Values.ToList(),
                            null, null, null, null, null, null, null, false, null)
                        .TryCatchAsync(
                            _serviceDependencies.GetExceptionMessage("TXT_VARIABLES_IMPORT_ERROR", ObjectType.Empty));

                if (!actionResult.IsSuccess)
                {
                    context.IsImported = false;
                    context.ErrorKey = actionResult.Message;
                }

                progressReporter.ReportOnComplete();
            }
        }

        private async Task ImportAlarmDataAsync(VariableImportActionContext context)
        {
            if (context.AlarmsToAdd.Any())
            {
                context.AlarmsToAdd.ForEach(child =>
                {
                    child.ImportAction = context.ImportOption == ImportOption.PreserveUniqueIDsInSystem
                        ? AlarmImportAction.AddWithAlarmGroupAndParentIds
                        : AlarmImportAction.AddWithAlarmGroupAndParentIdsWithNewIds;
                });

                var options =
                    OperationOption.ResolveNameConflicts | OperationOption.AddFullReferences |
                    OperationOption.UpdateParentCollection;
                await _serviceDependencies.DataSource.UpdateAndAddTypeObjectsAsync(null,
                    null,
                    null,
                    context.AlarmsToAdd,
                    null,
                    context.AlarmGroupsToAdd.Values.ToList(),
                    null,
                    null,
                    false, false, null, options).ConfigureAwait(false);
            }

            if (context.AlarmsToUpdate.Any())
            {
                var options = OperationOption.ResolveNameConflicts | OperationOption.UpdateParentCollection;
                await _serviceDependencies.DataSource.UpdateTypeObjectsAsync(null,
                    null,
                    null,
                    context.AlarmsToUpdate,
                    null,
                    context.AlarmGroupsToUpdate.Values,
                    null,
                    null, null, false, null, options).ConfigureAwait(false);
            }
        }

        private async Task ImportLoggingDataAsync(VariableImportActionContext context)
        {
            if (context.LoggersToAdd.Any())
            {
                context.LoggersToAdd.ForEach(child =>
                {
                    child.ImportAction = context.ImportOption == ImportOption.PreserveUniqueIDsInSystem
                        ? LoggerImportAction.AddWithDataSetAndParentIds
                        : LoggerImportAction.AddWithDataSetAndParentIdsWithNewIds;
                });

                var options =
                    OperationOption.ResolveNameConflicts | OperationOption.AddFullReferences |
                    OperationOption.UpdateParentCollection;
                await _serviceDependencies.DataSource.UpdateAndAddTypeObjectsAsync( null, 
                    null,
                    null, null, null, null, null, null, false, false,
                    null, options).ConfigureAwait(false);
            }

            if (context.LoggersToUpdate.Any())
            {
                var options = OperationOption.ResolveNameConflicts | OperationOption.UpdateParentCollection;
                await _serviceDependencies.DataSource.UpdateTypeObjectsAsync(null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    context.LoggersToUpdate, context.DataSetsToUpdate, false,
                    null, options).ConfigureAwait(false);
            }
        }
#endif

        /// <summary>
        /// Returns false only when an alarm group name is invalid. Rows without a usable HasAlarm
        /// value or with HasAlarm false count as valid and add no alarms.
        /// </summary>
        private bool ConvertToAlarmData(RawData rawData, Variable variable, VariableImportActionContext actionContext)
        {
            var hasAlarm = rawData["HasAlarm"].TryParseToBoolean(out var hasAlarmValue);
            if (!hasAlarm || !hasAlarmValue)
            {
                return true;
            }

            var alarmType = rawData["AlarmType"];
            // A Limit alarm can create up to four alarms (Hi, HiHi, Lo, Lolo); any other value
            // creates one change alarm of the type named in ThresholdType.
            var isLimitAlrm = alarmType != null && alarmType.Equals("Limit", StringComparison.OrdinalIgnoreCase);

            if (isLimitAlrm)
            {
                if (!SetAlarmData(rawData, actionContext, variable, AlarmType.Hi, AlarmRecordType.Limit))
                {
                    return false;
                }
                if (!SetAlarmData(rawData, actionContext, variable, AlarmType.HiHi, AlarmRecordType.Limit))
                {
                    return false;
                }
                if (!SetAlarmData(rawData, actionContext, variable, AlarmType.Lo, AlarmRecordType.Limit))
                {
                    return false;
                }

                if (!SetAlarmData(rawData, actionContext, variable, AlarmType.Lolo, AlarmRecordType.Limit))
                {
                    return false;
                }
            }
            else
            {
                var thresholdType = rawData["ThresholdType"];
                AlarmType thresholdAlarmType;

                // When parsing fails, the result is the default AlarmType value, and the row is
                // still processed.
                thresholdType.TryParseToEnum(out thresholdAlarmType);

                if (!SetAlarmData(rawData, actionContext, variable, thresholdAlarmType, AlarmRecordType.Change))
                {
                    return false;
                }
            }

            return true;
        }

        private bool SetAlarmData(RawData rawData, VariableImportActionContext actionContext, Variable variable,
            AlarmType alarmType, AlarmRecordType recordType)
        {
            // Limit columns carry the alarm type as a prefix, for example HiThresholdValue. Change
            // alarms use the columns without a prefix.
            var statePrefix = recordType == AlarmRecordType.Limit ? alarmType.ToString() : string.Empty;
            if (alarmType == AlarmType.Lolo && recordType == AlarmRecordType.Limit)
            {
                // Lolo is spelled out directly so the column prefix does not depend on how the
                // enum name is written.
                statePrefix = "Lolo";
            }

            var thresholdState = rawData[statePrefix + "ThresholdState"];
            if (recordType == AlarmRecordType.Limit)
            {
                // A limit alarm is created only when its state column is set to Enabled. A change
                // alarm does not use this check; its state is stored in IsOnTrigger instead.
                if (thresholdState?.Equals("Enabled", StringComparison.OrdinalIgnoreCase) != true)
                {
                    return true;
                }
            }
        
            var thresholdAlarmGroup = rawData[statePrefix + "ThresholdAlarmGroup"];
            // An alarm without a group is skipped, but the row stays valid.
            if (string.IsNullOrEmpty(thresholdAlarmGroup))
            {
                return true;
            }            

            if (!NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.AlarmGroup, thresholdAlarmGroup))
            {
                return false;
            }

            // The alarm name is the variable full name plus the alarm type, so importing the same
            // row again finds the same alarm.
            var alarmName = $"{variable.FullName}.{alarmType}";

            var alarmObject = GetOrCreateAlarm(actionContext, variable, thresholdAlarmGroup, alarmName);
            SetAlarmProperties(alarmObject, rawData, alarmType, recordType, statePrefix);
            return true;
        }

        private AlarmObject GetOrCreateAlarm(VariableImportActionContext actionContext, Variable variable,
            string alarmGroupName, string alarmName)
        {
            AlarmObject alarmObject = null;
            // Existing alarms are looked up as "group.alarm". If the group does not exist yet, it
            // is created through the context, and a new alarm is always created for it.
            actionContext.VariableImportInitializeData.AlarmsGroupsByName.TryGetValue(alarmGroupName, out var alarmGroup);
            if (alarmGroup != null && actionContext.VariableImportInitializeData.AlarmsByFullName.TryGetValue(alarmGroupName + "." + alarmName, out var alarm))
            {
                alarmObject = alarm;
            }
            if (alarmGroup == null)
            {
                alarmGroup = actionContext.GetOrAddAlarmGroup(alarmGroupName);
            }

            if (actionContext.LastParentVariableImportScope == null)
            {
                throw Exceptions.InvalidOperation("LastParentVariableImportScope can not be null here");
            }
            if (alarmObject == null)
            {
                alarmObject = CreateAlarm(alarmGroup.UniqueId, alarmName);
                alarmObject.AlarmGroupName = alarmGroup.Name;
                alarmObject.VariableName = new BindingValue(BindingType.VariableFullName, variable.FullName);
                actionContext.LastParentVariableImportScope.AlarmsToAdd.Add(alarmObject);
            }
            else
            {
                actionContext.LastParentVariableImportScope.AlarmsToUpdate.Add(alarmObject);
            }

            return alarmObject;
        }

        private static void SetAlarmProperties(AlarmObject alarmObject, RawData rawData, AlarmType alarmType, AlarmRecordType recordType, string statePrefix)
        {
            alarmObject.AlarmType = alarmType;
            alarmObject.AlarmRecordType = recordType;

            if (recordType == AlarmRecordType.Change)
            {
                var thresholdState = rawData["ThresholdState"];
                alarmObject.IsOnTrigger = thresholdState?.Equals("Enabled", StringComparison.OrdinalIgnoreCase) ?? false;
            }
            else
            {
                alarmObject.Value = rawData[statePrefix + "ThresholdValue"];
            }

            if (rawData[statePrefix + "ThresholdDeadBand"].TryParseToInt32(out var deadBand))
            {
                alarmObject.Deadband = deadBand;
            }

            var messageMode = rawData[statePrefix + "ThresholdMessageMode"];
            var message = rawData[statePrefix + "ThresholdMessage"];
            // Language Text mode turns the message into a language key binding. If formatting
            // gives an empty result, the plain text is kept.
            var isLanguageTextMode = messageMode?.Equals("Language Text", StringComparison.OrdinalIgnoreCase) == true;

            object messageValue = message;
            if (isLanguageTextMode)
            {
                var formattedBindingText = GetFormattedBindingText(message);
                if (!string.IsNullOrEmpty(formattedBindingText))
                {
                    messageValue = new BindingValue(BindingType.LanguageKey, formattedBindingText);
                }
            }
            // A missing message is stored as an empty string, never as null.
            alarmObject.SetValue("Message", messageValue ?? string.Empty);

            if (rawData[statePrefix + "ThresholdSeverity"].TryParseToInt32(out var severity))
            {
                alarmObject.Severity = severity;
            }

            if (rawData[statePrefix + "ThresholdParameter"].TryParseToInt32(out var parameter))
            {
                alarmObject.Parameter = parameter;
            }
        }

        private AlarmObject CreateAlarm(Guid alarmGroupId, string name)
        {
            // Every new alarm gets a new UniqueId, whatever ID option is chosen.
            var alarmObject =  _propertyObjectFactory.CreatePropertyObject<AlarmObject>(ObjectType.Alarm, null, name);
            alarmObject.UniqueId = Guid.NewGuid();
            alarmObject.AlarmGroupId = alarmGroupId;
            return alarmObject;
        }

        private bool ConvertVariableData(RawData rawData, VariableImportActionContext actionContext,
            IDictionary<string, Equipment> equipments,
            IDictionary<Guid, Driver> drivers)
        {
            var parentVariable = actionContext.LastParentVariableImportScope?.Variable;
            var variableName = rawData["Name"];
            if (string.IsNullOrEmpty(variableName))
            {
                return false;
            }

            if (parentVariable == null &&
                !NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.Variable, variableName))
            {
                ImportSummary.InvalidItems.Add("Name",
                    new ImportSummaryItem(variableName, "TXT_IMPORT_INVALID_NAME"));
                return false;
            }

            var folderFromFile = rawData["FolderName"];
            var fullNameFromFile = string.IsNullOrEmpty(folderFromFile) ? variableName : folderFromFile + "." + variableName;

            // A repeated full name is rejected for top-level rows, but a repeated child row still
            // returns true so that the following child rows of the same parent keep being
            // processed.
            if (actionContext.VariablesFullNamesFromFile.Contains(fullNameFromFile))
            {
                // If name is duplicated but it's a child variable to be imported - process the row
                // in order to be able to continue importing the child variables
                return parentVariable != null;
            }

            Variable variable = null;
            // A missing or unparsable flag leaves isSymbolVariable false, so the folder is handled
            // as a non-symbol folder.
            rawData["IsSymbolVariable"].TryParseToBoolean(out var isSymbolVariable);
            var folderTuple = CreateOrUpdateFolder(rawData, actionContext, ObjectType.Variable, isSymbolVariable);
            var folder = folderTuple.Item1;
            
            // Item2 false means the folder could not be created or validated; the row is dropped
            // before any name is taken from the name generator.
            if (folderTuple.Item2 == false)
            {
                return false;
            }

            var folderId = folder?.UniqueId;
            var variableTypeFile = rawData["Type"];
            // Only the last space-separated word of the type text is used as the type name; a
            // value with no spaces is used as it is.
            variableTypeFile = variableTypeFile.Split(' ').Last();

            var dimensions = rawData["Dimensions"];
            var isExistingVariable = false;

            // A variable may not share its name with any existing folder name, whatever folder it
            // is placed in.
            if (!IsValidVariableName(variableName, actionContext))
            {
                ImportSummary.InvalidItems.Add("Name", new ImportSummaryItem(variableName));
                return false;
            }

            // With this option an existing top-level variable with the same full name is reused
            // rather than added under a new name. Child rows never reach this branch.
            if (actionContext.ImportOption == ImportOption.RemoveObjectReferencesAndGenerateNewIds && parentVariable == null)
            {
                var fullName = !string.IsNullOrEmpty(folderFromFile) ? folderFromFile + "." + variableName : variableName;

                if (actionContext.VariableImportInitializeData.VariablesByFullName.TryGetValue(fullName,
                    out var existingVariable))
                {
                    variable = existingVariable;
                    isExistingVariable = true;
                }

                if (variable != null)
                {
                    // When the row makes the existing variable a UDT or an array, a new variable
                    // is built, and the existing UniqueId and Order, including those of matching
                    // children, are copied onto it so the stored object is replaced in place.
                    if (VariableType.IsUdtType(variableTypeFile) || !string.IsNullOrEmpty(dimensions))
                    {
                        Variable newVariable = null;

                        if (VariableType.IsUdtType(variableTypeFile))
                        {
                            newVariable = ValidateAndCreateNewUdtVariable(actionContext, variableTypeFile,
                                variable.Name);
                        }
                        else if (!string.IsNullOrEmpty(dimensions))
                        {
                            newVariable = ValidateAndCreateArray(variableTypeFile, variable.Name,
                                dimensions);
                        }

                        if (newVariable == null)
                        {
                            return false;
                        }

                        int newOrder = 0;
                        newVariable.UniqueId = variable.UniqueId;
                        newVariable.Order = variable.Order;
                        // newOrder starts at 0 and is passed by reference so the order numbers
                        // given to children continue across recursive calls.
                        SetExistingUniqueIdAndOrderToNewVariable(variable, newVariable, ref newOrder);

                        variable = newVariable;
                    }
                }
            }

            // Child rows do not create variables themselves; they look up the child that was
            // already built from the parent's type or dimensions. A row naming an unknown child is
            // skipped but still counts as valid.
            if (parentVariable != null)
            {
                // This state cannot occur, because parentVariable was read from this same scope;
                // the check only guards the dereference below.
                if (actionContext.LastParentVariableImportScope == null)
                {
                    throw Exceptions.InvalidOperation("LastParentVariableImportScope will be never null here");
                }

                variable = actionContext.LastParentVariableImportScope.GetChildVariableByName(variableName);
                if (variable == null)
                {
                    return true;
                }
            }

            var isNewVariable = false;
            if (variable == null)
            {
                // Each creation path reserves a name from the generator first and gives it back on
                // failure, so a rejected row does not push later rows to the next suffixed name.
                if (!VariableType.IsUdtType(variableTypeFile) && !string.IsNullOrEmpty(dimensions))
                {
                    var availableName = GetNextName(variableName, folderId, actionContext.VariableImportInitializeData);
                    variable = ValidateAndCreateArray(variableTypeFile, availableName, dimensions);
                    
                    if (variable == null)
                    {
                        RemoveNextNameFromNameGenerator(availableName, folderId, actionContext.VariableImportInitializeData);
                        return false;
                    }
                }
                else if (VariableType.IsUdtType(variableTypeFile))
                {
                    var availableName = GetNextName(variableName, folderId, actionContext.VariableImportInitializeData);
                    variable = ValidateAndCreateNewUdtVariable(actionContext, variableTypeFile, availableName);
                    
                    if (variable == null)
                    {
                        RemoveNextNameFromNameGenerator(availableName, folderId, actionContext.VariableImportInitializeData);
                        return false;
                    }
                }
                else
                {
                    // WString rows are rejected when the target does not support that type, and
                    // are listed under their own summary key.
                    if (variableTypeFile == VariableTypes.WString.ToString() && !actionContext.WStringTypeSupported)
                    {
                        ImportSummary.InvalidItems.Add("WStringVariable",
                            new ImportSummaryItem(variableName,
                                "TXT_IMPORT_TYPE_NOT_SUPPORTED", new List<object> { "WString" }));
                        return false;
                    }

                    // Dimensions on a primitive row that is not a child row are only checked here:
                    // the element count must be between 1 and the configured variable limit.
                    // Colons are treated as commas before counting.
                    if (!string.IsNullOrEmpty(rawData["Dimensions"]) && rawData["RowType"] != RowTypeChildVariable)
                    {
                        if (!VariableHelper.TryGetArrayElementCount(rawData["Dimensions"].Replace(":", ","), out var dim) ||
                            dim <= 0 || dim > VariableHelper.GetVariableMaxLimit(_serviceDependencies.Limits))
                        {
                            ImportSummary.InvalidItems.Add("ArrayDimension",
                                new ImportSummaryItem(variableName + " : " + rawData["Dimensions"],
                                    "TXT_IMPORT_INVALID_ARRAY_DIMENSION"));
                            return false;
                        }
                    }

                    var availableName = GetNextName(variableName, folderId, actionContext.VariableImportInitializeData);
                    variable = _propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable, null, availableName);
                    variable.UniqueId = Guid.NewGuid();
                }

                isNewVariable = true;
            }

            // Only a top-level row opens a new parent scope; the child rows that follow attach to
            // it until the next top-level row.
            if (parentVariable == null)
            {
                actionContext.LastParentVariableImportScope = new ParentVariableImportScope(variable, variableName, isNewVariable);
            }

            // Properties are written as new unless an existing variable was reused above; a UDT or
            // array rebuilt from an existing variable still counts as existing.
            var isValidData = SetVariableProperties(variable, !isExistingVariable, rawData, actionContext, folderId, folder, equipments,
                drivers);

            // The full name is recorded only after the properties are accepted, so an invalid row
            // does not block a later row with the same name.
            if (isValidData)
            {
                actionContext.VariablesFullNamesFromFile.Add(fullNameFromFile);
            }
            else if (actionContext.LastParentVariableImportScope?.IsAdd ?? false)
            {
                RemoveNextNameFromNameGenerator(actionContext.LastParentVariableImportScope.Variable.Name, folderId,
                    actionContext.VariableImportInitializeData);
                return false;
            }

            return isValidData;
        }

        private static bool IsValidVariableName(string nameFromFile, VariableImportActionContext variableImportActionContext)
        {
            return !variableImportActionContext.VariableImportInitializeData.AllExistingFolderNames.Contains(nameFromFile);
        }

        /// <summary>
        /// During a symbol update the name from the file is used as it is. Otherwise the folder's
        /// generator may add a suffix to avoid a clash, and the name is reserved. The root folder
        /// is keyed by Guid.Empty.
        /// </summary>
        private static string GetNextName(string currentName, Guid? folderId, VariableImportInitializeData variableImportInitializeData)
        {
            if (variableImportInitializeData.IsSymbolUpdate)
            {
                return currentName;
            }
            var nextName = currentName;
            if (variableImportInitializeData.NameGeneratorByFolderId.TryGetValue(folderId ?? Guid.Empty, out var nameGenerator))
            {
                nextName = nameGenerator.GetNextName(currentName, "Var", AddOperationOption.RenameIfExists);
                variableImportInitializeData.AllExistingVariableParentNames.Add(nextName);
            }
            return nextName;
        }

        private static void RemoveNextNameFromNameGenerator(string nextName, Guid? folderId, VariableImportInitializeData variableImportInitializeData)
        {
            if (variableImportInitializeData.NameGeneratorByFolderId.TryGetValue(folderId ?? Guid.Empty, out var nameGenerator))
            {
                nameGenerator.UsedNames.Remove(nextName);
            }
        }
    }
}
