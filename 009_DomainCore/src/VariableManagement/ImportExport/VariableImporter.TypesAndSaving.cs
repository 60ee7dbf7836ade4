using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.VariableManagement.ImportExport
{
    /// <summary>
    /// Provides methods to import data into variable entities
    /// </summary>
    internal partial class VariableImporter : ImporterBase
    {
        /// <summary>
        /// create symbol or UDT variable type. set the folder path and element type name from raw data
        /// </summary>
        private VariableType ConvertVariableTypeData(RawData rawData, VariableImportActionContext actionContext)
        {
            // A structure element row is only meaningful after a structure header row; without one
            // the element is dropped.
            if (rawData[0] == "StructureElement" && actionContext.LastStructureName == null)
            {
                return null;
            }

            var variableTypeType = rawData["Type"];
            if (rawData[0] == "VariableType" && (variableTypeType != "Array" && variableTypeType != "Structure"))
            {
                // Every rejected row clears LastStructureName so that later structure element rows
                // are not attached to a stale structure.
                actionContext.LastStructureName = null;
                return null;
            }

            // if there is no element type specified or the official Structure type definitions should be imported, the variable should not be imported
            var elementType = rawData["ElementType"];
            // For Structure rows, only the Structure element type is imported; any other element
            // type ends the current structure.
            if (string.IsNullOrEmpty(elementType) || (variableTypeType == "Structure" && elementType != "Structure"))
            {
                actionContext.LastStructureName = null;
                return null;
            }

            rawData["IsSymbolType"].TryParseToBoolean(out var isSymbolType);

            // get the folder with the specified name for this import action/task
            var (folderEntity, folderInCurrentVersion) = CreateOrUpdateFolder(rawData, actionContext, ObjectType.VariableType, isSymbolType);
            if (!folderInCurrentVersion)
            {
                actionContext.LastStructureName = null;
                return null;
            }

            var variableTypeName = rawData["Name"];
            // Array type import uses two importer, variable type importer so variable type using structure name and then later shared udt type importer
            var fullName = GetVariableTypeName(rawData, variableTypeName, actionContext.LastStructureName);

            // Only top-level type rows are checked against names already read from the file; a
            // clash between a UDT and a symbol or shared UDT type of the same name is reported and
            // the row is skipped.
            if (rawData[0] == "VariableType" && actionContext.VariableTypesFullNamesFromFile.Contains(fullName))
            {
                // two types with the same name but one is UDT and other one is symbol/shared UDT
                ImportSummary.InvalidItems.Add("DataType",
                                               new ImportSummaryItem(fullName, "TXT_IMPORT_INVALID_DATA_TYPE"));
                actionContext.LastStructureName = null;
                return null;
            }

            var vtEntity = _propertyObjectFactory.CreatePropertyObject<VariableType>(ObjectType.VariableType);
            vtEntity.Name = fullName;
            if (rawData["Size"].TryParseToInt32(out var size))
            {
                vtEntity.StringLength = size;
            }
            vtEntity.Dimension = rawData["Dimensions"];
            // An empty dimension is stored as null so that IsValidDataType treats it as having no
            // dimension.
            if (vtEntity.Dimension == string.Empty)
            {
                vtEntity.Dimension = null;
            }
            if (isSymbolType)
            {
                vtEntity.IsSymbolType = isSymbolType;
            }

            // Non-symbol types store only the last segment of the element type; symbol types keep
            // the full name here, which is rebuilt further below once the folder ids are set.
            vtEntity.ElementTypeName = !vtEntity.IsSymbolType ? elementType.Split('.').Last() : elementType;
            vtEntity.FolderId = folderEntity?.UniqueId;
            vtEntity.FolderName = folderEntity?.Name ?? string.Empty;
            
            if (rawData[0] == "StructureElement")
            {
                UpdateParentStructWithElement(vtEntity, actionContext);
            }

            if (folderEntity != null)
            {
                var folderIds = new List<Guid>();
                // The folder chain runs from the outermost parent down to the folder itself, so
                // the folder's own id goes last.
                folderIds.AddRange(folderEntity.ParentIds);
                folderIds.Add(folderEntity.UniqueId);
                vtEntity.SetFolderIds(folderIds);
            }

            // This runs after SetFolderIds because the full element type name is built from the
            // entity after its folder data is in place.
            if (vtEntity.IsSymbolType)
            {
                vtEntity.ElementTypeName = VariableModelFactory.GetFullElementTypeName(vtEntity);
            }

            return vtEntity;
        }

        /// <summary>
        /// returns full type name for element variable type 
        /// </summary>
        private static string GetVariableTypeName(RawData rawData, string variableTypeName, string structureName)
        {
            if (rawData[0] == "StructureElement")
            {
                // A name with more than two dot-separated parts drops its first segment, e.g.
                // "A.B.C" becomes "B.C"; the structure name is not prefixed in this case.
                if (variableTypeName.Split('.').Length > 2)
                {
                    return variableTypeName.Substring(variableTypeName.IndexOf('.') + 1);
                }

                // Prefixes the current structure name unless the element name already carries it,
                // e.g. structure "S" and element "X" give "S.X", while "S.X" stays as it is.
                if (!string.IsNullOrEmpty(structureName) && !variableTypeName.StartsWith(structureName + ".", StringComparison.Ordinal))
                {
                    return structureName + "." + variableTypeName;
                }

                return variableTypeName;
            }
            // Top-level types keep only the last segment, e.g. "Lib.Types.Motor" becomes "Motor".
            return variableTypeName.Split('.').Last();
        }

        /// <summary>
        /// returns installed variable type => new/modified variable type name
        /// </summary>
        private async Task<IDictionary<string, string>> ReplaceExistingData(IList<VariableType> variableTypes,
                                                                            ProgressReporter progressReporter)
        {
            // variable type full name == variable type name for global ones
            var variableTypeNameMapper = variableTypes.ToDictionary(x => x, x => x.Name);

            // create relations so that datalogger dependency check works
            await _variableService.AddRangeAsync(variableTypes, new AddOperationOptions
            {
                ProgressReporter = progressReporter,
                AddOperationOption = AddOperationOption.AddIfFolderContainsName,
                IgnoreLimits = true
            }).ConfigureAwait(false);

            var newlyAddedVariableTypes = new Dictionary<string, string>();
            foreach (var variableType in variableTypes)
            {
                // check after add operation if the name was modified or not
                var mapperVariableTypeName = variableTypeNameMapper[variableType];
                if (mapperVariableTypeName != variableType.Name)
                {
                    // Maps the original name to the new name, e.g. "Motor" to "Motor_1", for the
                    // types that were renamed.
                    newlyAddedVariableTypes[mapperVariableTypeName] = variableType.Name;
                }
            }

            // need to update imported variable types element type name if the element variable type name is modified during the import
            if (newlyAddedVariableTypes.Any())
            {
                var updatedVariableTypes = new List<VariableType>();
                // Element type names that point to a renamed type are rewritten so that references
                // stay consistent after the rename.
                foreach (var variableTypeToProcess in variableTypes)
                {
                    var isVariableTypeUpdated = false;
                    UpdateElementTypeNameWithNewName(variableTypeToProcess, newlyAddedVariableTypes, ref isVariableTypeUpdated);
                    if (isVariableTypeUpdated)
                    {
                        updatedVariableTypes.Add(variableTypeToProcess);
                    }
                }

                if (updatedVariableTypes.Any())
                {
                    // The whole list is passed to the update, not only updatedVariableTypes.
                    await _variableService.UpdateRangeAsync(variableTypes, new AddOperationOptions { ProgressReporter = progressReporter }).ConfigureAwait(false);
                }
            }

            return newlyAddedVariableTypes;
        }

        private async Task ReplaceExistingData(ICollection<Variable> variablesToUpdate,
                                               ProgressReporter progressReporter)
        {
            await _variableService.AddRangeAsync(variablesToUpdate.ToList(), new AddOperationOptions
            {
                ProgressReporter = progressReporter,
                AddOperationOption = AddOperationOption.AddIfFolderContainsName,
                IgnoreLimits = true
            }).ConfigureAwait(false);
        }

        private async Task AddToExistingData(IList<Variable> variables,
                                             ProgressReporter progressReporter)
        {
            await _variableService.AddRangeAsync(variables, new AddOperationOptions
            {
                ProgressReporter = progressReporter,
                AddOperationOption = AddOperationOption.AddIfFolderContainsName,
                IgnoreLimits = true
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// create a udt type variable for this variable type
        /// </summary>
        private Variable CreateUdtVariable(VariableType udtType, Dictionary<string, VariableType> allAvailableUdtTypes, string variableName)
        {
            var variableEntity = _propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable, name: variableName);

            // get udt children
            var childNames = VariablePatcher.GetChildrenInfo(variableEntity.Name, udtType, allAvailableUdtTypes, VariableHelper.GetVariableMaxLimit(_serviceDependencies.Limits));
            UpdateArrayElements(variableEntity, childNames);
            return variableEntity;
        }

        /// <summary>
        /// creates the child variables of the udt variable
        /// sets the name, data type and dimension of each child variable
        /// </summary>
        private void UpdateArrayElements(Variable variableEntity, IList<UdtChild> childNames)
        {
            foreach (var child in childNames)
            {
                var childVariable = _propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable, name: child.Name);
                childVariable.DataType = child.DataType;
                childVariable.Dimension = child.Dimension;
                variableEntity.Children.Add(childVariable);
                // Recurses so that nested UDT members and array elements become a child tree of
                // the same depth.
                if (child.Children.Count > 0)
                {
                    UpdateArrayElements(childVariable, child.Children);
                }
            }
        }

        private bool IsValidDataType(VariableType variableType)
        {
            // Only UDT arrays are checked: they need a dimension that passes ValidateDimension
            // against MaxArrayElements; every other type is accepted.
            return !variableType.IsUdtArray || (variableType.Dimension != null
                                                && variableType.Dimension.ValidateDimension(_serviceDependencies.Limits.MaxArrayElements, true));
        }

        private void SaveSymbolAgLinkFile(IDictionary<Equipment, string> symbolEquipmentFilePathList)
        {
            foreach (var item in symbolEquipmentFilePathList)
            {
                // A missing source file or project temp folder stops the whole loop, so the
                // remaining entries are not copied either.
                if (!File.Exists(item.Value) ||
                    !Directory.Exists(_appEnvService.ProjectTempPath))
                {
                    return;
                }

                string path;
                // SL_EXTERNALFILENAME takes precedence when it is non-empty; otherwise the
                // equipment name plus ".AGLink" is used.
                var name = item.Key.ChecksumValues.TryGetValue("SL_EXTERNALFILENAME", out var value) && !string.IsNullOrEmpty(value) ? value : item.Key.Name + ".AGLink";
                path = Path.Combine(_appEnvService.ProjectTempPath, name);
                try
                {
                    // An existing file of the same name is overwritten; copy errors are ignored so
                    // that the import can go on.
                    File.Copy(item.Value, path, true);
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// reports the alarm group of the alarm as invalid if it is not imported
        /// </summary>
        private void AddInvalidAlarmGroupUpdate(AlarmObject alarmRecordToUpdate, VariableImportActionContext context)
        {
            if (!context.AlarmGroupsToAdd.ContainsKey(alarmRecordToUpdate.AlarmGroupName))
            {
                ImportSummary.InvalidItems.TryGetValue("AlarmGroupUpdate", out var invalidItems);
                // Each missing alarm group is reported once, using an ordinal name match, however
                // many alarms refer to it.
                if (invalidItems == null || !invalidItems.Any(x => string.Equals(x.Name, alarmRecordToUpdate.AlarmGroupName, StringComparison.Ordinal)))
                {
                    ImportSummary.InvalidItems.Add("AlarmGroupUpdate", new ImportSummaryItem(alarmRecordToUpdate.AlarmGroupName));
                }
            }
        }

        /// <summary>
        /// reports the logging group of the logging record as invalid if it is not imported
        /// </summary>
        private void AddInvalidLoggingGroupUpdate(LoggingRecord loggingRecordToAdd, VariableImportActionContext context)
        {
            if (!context.LoggingGroupsToAdd.ContainsKey(loggingRecordToAdd.LoggingGroupName))
            {
                ImportSummary.InvalidItems.TryGetValue("LoggingGroupUpdate", out var invalidItems);
                // Each missing logging group is reported once, using an ordinal name match,
                // however many logging records refer to it.
                if (invalidItems == null || !invalidItems.Any(x => string.Equals(x.Name, loggingRecordToAdd.LoggingGroupName, StringComparison.Ordinal)))
                {
                    ImportSummary.InvalidItems.Add("LoggingGroupUpdate", new ImportSummaryItem(loggingRecordToAdd.LoggingGroupName));
                }
            }
        }

        /// <summary>
        /// creates a patch that replaces the symbol file path and format of the folder
        /// </summary>
        private IPatch<VariableFolder> CreateSymbolFilePatch(VariableFolder folder)
        {
            // The patch replaces only the symbol file path and format, so other folder properties
            // remain untouched.
            return _patchFactory.CreatePatch<VariableFolder>(folder.UniqueId)
                                .Replace<string>(f => f.SymbolFilePath, folder.SymbolFilePath)
                                .Replace<string>(f => f.SymbolFileFormat, folder.SymbolFileFormat);
        }
    }
}
