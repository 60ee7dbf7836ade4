using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Microsoft.EntityFrameworkCore;
using PropertyExtensions = Domain.Core.PropertySystem.PropertyExtensions;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal partial class VariableImporter : ImporterBase
    {
        private Variable ValidateAndCreateNewUdtVariable(VariableImportActionContext actionContext, string dataType, string variableName)
        {
            var dataTypeToClone = actionContext.VariableTypesToAdd.FirstOrDefault(v => v.FullName == dataType);
            if (dataTypeToClone == null)
            {
                ImportSummary.InvalidItems.Add(nameof(Variable.DataType), new ImportSummaryItem($"{variableName} - ({dataType})", "TXT_IMPORT_TYPE_NOT_FOUND"));
                return null;
            }

            if (!IsValidDataType(dataTypeToClone))
            {
                ImportSummary.InvalidItems.Add(nameof(ErrorTypes.VariableDataType), new ImportSummaryItem($"{variableName} - ({dataType})", "TXT_IMPORT_INVALID_VARIABLE_DATA_TYPE"));
                return null;
            }

            try
            {
                // A type that is found but exceeds an application limit is reported with the same
                // message as an invalid data type.
                return CreateUdtVariable(dataTypeToClone, actionContext.VariableTypesToAdd.ToDictionary(v => v.FullName), variableName);
            }
            catch (ApplicationLimitExceededException)
            {
                ImportSummary.InvalidItems.Add(nameof(ErrorTypes.VariableDataType), new ImportSummaryItem($"{variableName} - ({dataType})", "TXT_IMPORT_INVALID_VARIABLE_DATA_TYPE"));
                return null;
            }
        }

        private Variable ValidateAndCreateArray(string dataType, string variableName, string dimension)
        {
            // The dimension is checked against MaxArrayElements before any element is created, so
            // the enumeration below stays within that bound.
            if (!VariableHelper.ValidateDimension(dimension, _serviceDependencies.Limits.MaxArrayElements, true))
            {
                ImportSummary.InvalidItems.Add("ArrayDimension", new ImportSummaryItem(variableName, "TXT_IMPORT_INVALID_ARRAY_DIMENSION"));
                return null;
            }

            var variable = _propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable, null, variableName);
            variable.DataType = dataType;
            variable.Dimension = dimension;

            foreach (var elementName in VariableHelper.EnumerateElementNames(variableName, dimension, _serviceDependencies.Limits.MaxArrayElements))
            {
                var element = _propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable, null, elementName);
                element.DataType = dataType;
                variable.Children.Add(element);
            }

            return variable;
        }

        /// <summary>
        /// Numbers the new tree in pre-order with one counter shared across all levels. Example:
        /// new children A (holding A1) and B, where only A exists in dbVar, give A=1, A1=2, B=3.
        /// Only children found by name in dbVar keep the old UniqueId, and only those are descended
        /// into.
        /// </summary>
        private static void SetExistingUniqueIdAndOrderToNewVariable(Variable dbVar, Variable newVar, ref int order)
        {
            foreach (var newChildVar in newVar.Children)
            {
                newChildVar.Order = ++order;
                var oldChildVar = dbVar.Children[newChildVar.Name];
                if (oldChildVar != null)
                {
                    newChildVar.UniqueId = oldChildVar.UniqueId;
                    SetExistingUniqueIdAndOrderToNewVariable(oldChildVar, newChildVar, ref order);
                }
            }
        }

        private bool SetVariableProperties(Variable variable, bool assignNewId, RawData rawData, VariableImportActionContext actionContext, Guid? folderId, VariableFolder folder, IDictionary<string, Equipment> equipments, IDictionary<Guid, Driver> drivers)
        {
            if (assignNewId)
            {
                variable.UniqueId = Guid.NewGuid();
            }
            variable.FolderId = folderId;
            var variableFullName = variable.Name;
            if (folder != null && !string.IsNullOrEmpty(folder.FullName))
            {
                variable.FolderName = folder.FullName;
                variableFullName = folder.FullName + "." + variable.Name;
                var LabelFolderIds = new List<Guid>();
                LabelFolderIds.AddRange(folder.ParentIds);
                LabelFolderIds.Add(folder.UniqueId);
                variable.SetFolderIds(LabelFolderIds);
            }
            variable.SetFullName(variableFullName);
            if (rawData["RetentiveEnabled"].TryParseToBoolean(out var retentiveEnabled))
            {
                variable.Retentive = retentiveEnabled;
            }

            if (rawData["VariableLength"].TryParseToBoolean(out var isVariableLength))
            {
                variable.EnableVariableLength = isVariableLength;
            }

            variable.Source = GetVariableSourceValue(rawData, equipments, drivers);
            if (variable.Source is BindingValue)
            {
                // The address column applies only to device-bound variables. Internal variables
                // always end with no DeviceAddress.
                var address = rawData["Address"];
                variable.DeviceAddress = RemoveCsvText(address);
            }
            else
            {
                variable.DeviceAddress = null;
            }
            if (rawData["DataSharing"].TryParseToEnum<DataSharing>(out var dataSharing))
            {
                variable.DataSharing = dataSharing;
            }
            variable.Comments = rawData["Comments"];

            if (rawData["AddressEnabled"].TryParseToBoolean(out var isBaseAddress))
            {
                variable.BaseAddress = isBaseAddress;
            }

            var initialValue = rawData["InitialValue"];
            variable.InitialValue = initialValue;
            if (rawData["HasInputRange"].TryParseToBoolean(out var hasInputRange))
            {
                variable.InputRange = hasInputRange;
            }

            var min = RemoveCsvText(rawData["MinValue"]);
            var max = RemoveCsvText(rawData["MaxValue"]);

            variable.Min = min;
            variable.Max = max;
            // A row that leaves HasInputRange false or unparsable but fills in Min or Max still
            // ends up with the range enabled.
            if (variable.InputRange == false)//If min/max value is configured, make Limits Enabled
            {
                if (!string.IsNullOrEmpty(min.ConvertToString()) || !string.IsNullOrEmpty(max.ConvertToString()))
                {
                    variable.InputRange = true;
                }
            }

            variable.IsSymbolVariable = folder?.IsSymbol ?? false;
            // Child-variable rows take their type and dimension from their parent, so those
            // columns are read only for other rows.
            if (rawData["RowType"] != RowTypeChildVariable)
            {
                var type = rawData["Type"];
                // Keeps the last space-separated token of the type. Non-symbol variables also drop
                // any dotted prefix. Example: "ARRAY OF Lib.MyType" becomes "Lib.MyType" for a
                // symbol variable and "MyType" otherwise.
                type = type.Split(' ').Last();
                variable.DataType = variable.IsSymbolVariable ? type : type.Split('.').Last();
                variable.Dimension = rawData["Dimensions"];
            }

            // Size is reset on every call and set only for STRING and WSTRING with a parsable byte
            // count. A non-numeric count leaves 0.
            variable.Size = 0;
            if (variable.DataType == VariableTypes.STRING.ToString() || variable.DataType == VariableTypes.WSTRING.ToString())
            {
                if (rawData["NumberOfBytes"].TryParseToInt32(out var bytesToRead))
                {
                    // A length over MaxStringLength rejects the whole variable, not just its size.
                    if (bytesToRead > MaxStringLength)
                    {
                        ImportSummary.InvalidItems.Add(nameof(ErrorTypes.InvalidStringLength), new ImportSummaryItem(variable.FullName, string.Empty));
                        return false;
                    }

                    variable.Size = bytesToRead;
                }
            }

            // Date and time values are normalised after Min and Max are copied, so the raw text
            // remains whenever parsing fails.
            switch (variable.DataType)
            {
                case nameof(VariableTypes.DATE_AND_TIME):
                    variable.InitialValue = GetDateTimeValueInCorrectFormat(initialValue, "MM/dd/yyyy hh:mm tt", variable.DataType);
                    variable.Min = GetDateTimeValueInCorrectFormat(min, "MM/dd/yyyy hh:mm tt", variable.DataType);
                    variable.Max = GetDateTimeValueInCorrectFormat(max, "MM/dd/yyyy hh:mm tt", variable.DataType);
                    break;

                case nameof(VariableTypes.DATE):
                    variable.InitialValue = GetDateTimeValueInCorrectFormat(initialValue, "MM/dd/yyyy", variable.DataType);
                    variable.Min = GetDateTimeValueInCorrectFormat(min, "MM/dd/yyyy", variable.DataType);
                    variable.Max = GetDateTimeValueInCorrectFormat(max, "MM/dd/yyyy", variable.DataType);
                    break;

                case nameof(VariableTypes.TIME):
                case nameof(VariableTypes.TIME_OF_DAY):
                    variable.InitialValue = GetTimeValueInCorrectFormat(initialValue, variable.DataType);
                    variable.Min = GetTimeValueInCorrectFormat(min, variable.DataType);
                    variable.Max = GetTimeValueInCorrectFormat(max, variable.DataType);
                    break;
            }

            // IsArray follows Dimension. Child rows keep whatever Dimension they already had.
            variable.IsArray = !string.IsNullOrEmpty(variable.Dimension);

            variable.Value = UpdateBinding(rawData);

            // Scan rate, alarm and logging conversion run in this order and stop at the first
            // failure. Logging goes last, so no logging record is queued for a variable that fails
            // earlier.
            if (ConvertToScanRateData(rawData, variable, actionContext) == false)
            {
                return false;
            }

            if (ConvertToAlarmData(rawData, variable, actionContext) == false)
            {
                return false;
            }

            if (ConvertToLoggingData(rawData, variable, actionContext) == false)
            {
                return false;
            }

            return true;
        }

        private static string RemoveCsvText(string inputText)
        {
            if (inputText != null && 
                inputText.StartsWith("=\"", StringComparison.InvariantCulture) && 
                inputText.EndsWith("\"", StringComparison.InvariantCulture))
            {
                // Strips the spreadsheet text-forcing wrapper. Example: ="0x10" becomes 0x10,
                // because the 2 leading and 1 trailing characters are removed.
                return inputText.Substring(2, inputText.Length - 3);//Remove start =" and end "
            }

            return inputText;
        }

        private static string GetDateTimeValueInCorrectFormat(string dateTime, string customFormat, string dataType)
        {
            // A DATE value that already contains a time part is passed through untouched rather
            // than reformatted.
            if(dateTime != null && (dataType == nameof(VariableTypes.DATE) && dateTime.Contains(":")))
            {
                return dateTime;
            }
            else if (dateTime.TryParseToDateTime(out var value))
            {
                return value.ToString(customFormat, CultureInfo.InvariantCulture);
            }
            else if (uint.TryParse(dateTime, NumberStyles.None, CultureInfo.InvariantCulture, out var unixUtcDateTime))
            {
                return UnixTime.FromUnixUtcTime(unixUtcDateTime).ToString(customFormat, CultureInfo.InvariantCulture);
            }
            return dateTime;
        }

        private static string GetTimeValueInCorrectFormat(string value, string dataType)
        {
            // A bare integer is read as a number of seconds. Values containing ':' are taken as
            // already formatted.
            if (value != null && !value.Contains(':')
                && int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var timeInSeconds))
            {
                if (dataType == nameof(VariableTypes.TIME_OF_DAY))
                {
                    // Example: 3661 gives "01:01:01". From 86400 seconds upward, TimeSpan adds a
                    // day part, so 90000 gives "1.01:00:00".
                    return new TimeSpan(0, 0, timeInSeconds).ToString();
                }
                else
                {
                    // The TIME form carries a leading day count and milliseconds. Example: 3661
                    // gives "0 01:01:01.000".
                    return $"0 {new TimeSpan(0, 0, timeInSeconds).ToString("hh\\:mm\\:ss\\.fff")}";
                }
            }
            else if (dataType == nameof(VariableTypes.TIME))
            {
                // If the converter returns null, the original text is kept.
                var formattedTimeSpan = PrimitiveValueConverter.TryConvertTimeToTimeSpanString(value);
                if (formattedTimeSpan != null)
                {
                    return formattedTimeSpan;
                }
            }
            return value;
        }

        private static object GetVariableSourceValue(RawData rawData, IDictionary<string, Equipment> equipments, IDictionary<Guid, Driver> drivers)
        {
            // "[undefined]" is stripped before the checks. A source made only of that text
            // therefore counts as empty and becomes Internal.
            var source = rawData["Source"];
            source = GetFormattedBindingText(source);

            if (source == null)
            {
                return "Internal";
            }

            if (string.IsNullOrEmpty(source) || source == "Internal")
            {
                return "Internal";
            }

            Driver driver = null;
            if (equipments.TryGetValue(source, out var equipment))
            {
                // Once the equipment is found, its parent driver has to be in drivers, because the
                // indexer throws when the key is absent.
                driver = drivers[equipment.ParentId];
            }

            // A name that is not yet a device path gets the $Device prefix. If the equipment
            // resolved, the path is rebuilt from the current driver and equipment names, so
            // renamed drivers are picked up.
            if (!source.StartsWith("$Device", StringComparison.Ordinal))
            {
                //Changing the previous name with the new Driver and Equipment.
                source = equipment is null || driver is null
                    ? PropertyExtensions.JoinPropertyNames("$Device", source)
                    : PropertyExtensions.JoinPropertyNames("$Device", driver.Name, equipment.Name);
            }
            // Device sources are always written as Write bindings. Any other value here means the
            // variable is internal.
            return new BindingValue(Core.BindingSystem.BindingType.Equipment, source, BindingMode.Write, null, null, string.Empty);
        }

        private static object UpdateBinding(RawData rawData)
        {
            var bindType = rawData[BindType];
            var bindObject = rawData[BindObject];
            var bindDirection = rawData[BindDirection];
            var bindConverter = rawData[BindConverter];
            var bindField = rawData[BindField];

            if (string.IsNullOrEmpty(bindType) || string.IsNullOrEmpty(bindObject) || string.IsNullOrEmpty(bindDirection))
            {
                return null;
            }

            // Variables cannot hold a two-way binding, so Both is imported as Read.
            if (bindDirection == nameof(BindingMode.Both))
            {
                bindDirection = BindingMode.Read.ConvertToString(); //for variable, binding mode not available so only read chosen
            }

            var parsedBindingMode = bindDirection.TryParseToEnum<BindingMode>(out var bindingMode);
            if (!bindType.TryParseToEnum<Core.BindingSystem.BindingType>(out var bindingType) || !parsedBindingMode)
            {
                return null;
            }

            var text = GetBindingText(bindingType, bindObject, bindField);
            text = GetFormattedBindingText(text);

            // A binding whose text is empty after "[undefined]" is removed is dropped rather than
            // stored.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return new BindingValue(bindingType, text, bindingMode, bindConverter, null, string.Empty);
        }

        private static string GetBindingText(Core.BindingSystem.BindingType bindingType, string bindingObjectData, string bindingFieldData)
        {
            // Older exports started with the property name without prefix for the binding property.
            // To Support Old Binding syntax. ex. Target.* / Device.* / RecipeControl.* / AlarmGroup.* / Alarm.* / Ingredient.*
            if (!bindingObjectData.StartsWith("$", StringComparison.InvariantCulture))
            {
                bindingObjectData = bindingType switch
                {
                    Core.BindingSystem.BindingType.Target => "$Target." + bindingObjectData,
                    Core.BindingSystem.BindingType.Equipment => "$Device." + bindingObjectData,
                    Core.BindingSystem.BindingType.Recipe => bindingObjectData.Split('.').Length == 1 ? "$RecipeControl." + bindingObjectData : "$Ingredient." + bindingObjectData,
                    Core.BindingSystem.BindingType.Alarm => bindingObjectData switch
                    {
                        "OperationLog" => "$" + bindingObjectData,
                        "Alarm" => "$AllAlarm",
                        _ => bindingObjectData.Split('.').Length == 1 ? "$AlarmGroup." + bindingObjectData : "$Alarm." + bindingObjectData,
                    }, 
                    _ => bindingObjectData
                };
            }

            // The field name is appended after the prefixing, giving object.field.
            if (!string.IsNullOrEmpty(bindingFieldData))
            {
                bindingObjectData = bindingObjectData + "." + bindingFieldData;
            }

            return bindingObjectData;
        }

        private static string GetFormattedBindingText(string text)
        {
            return text?.Replace("[undefined]", string.Empty);
        }

        private static (VariableFolder, bool) CreateOrUpdateFolder(RawData rawData, VariableImportActionContext actionContext,
           ObjectType rowObjectType, bool isSymbolType, string filePathInfo = null, string fileFormat = null)
        {
            var folderName = rawData["FolderName"];

            // A row without a folder is still valid, so success is true with a null folder. A
            // false second item means the row is rejected.
            if (string.IsNullOrEmpty(folderName))
            {
                return (null, true);
            }

            // Symbol types skip the root check, since their folders sit under symbol roots.
            if (!isSymbolType && !IsValidFolder(folderName, actionContext))
            {
                return (null, false);
            }

            var folder = actionContext.GetOrAddFolderByFullName(folderName, rowObjectType, filePathInfo, fileFormat);

            if (folder == null)
            {
                return (null, false);
            }

            return (folder, true);
        }

        private static bool IsValidFolder(string folderName, VariableImportActionContext actionContext)
        {
            // Only the first dotted segment is checked. Example: "Eq1.Sub.X" is tested as "Eq1".
            var rootFolderOrEquipment = folderName.Split('.').FirstOrDefault() ?? string.Empty;
            if (actionContext.IgnoredVariableFolders.Contains(rootFolderOrEquipment))
            {
                //If equipment or symbol folder exist in ignored folders, no need to check again and again
                return false;
            }

            if (actionContext.VariableImportInitializeData.SymbolFolderByFullName.ContainsKey(rootFolderOrEquipment) ||
                actionContext.VariableImportInitializeData.EquipmentsByName.ContainsKey(rootFolderOrEquipment))
            {
                // Caches the rejected root so later rows under it fail on the cheaper set lookup.
                actionContext.IgnoredVariableFolders.Add(rootFolderOrEquipment);
                return false;
            }

            return true;
        }

        private static bool ConvertToScanRateData(RawData rawData, Variable variable, VariableImportActionContext actionContext)
        {
            // Only device-bound variables carry a scan rate, so any other source clears it.
            if (!(variable.Source is BindingValue))
            {
                variable.ScanRate = null;
                return true;
            }

            var scanRateName = rawData["ScanRate"];
            scanRateName = GetFormattedBindingText(scanRateName);

            // A device variable with no scan rate named falls back to DefaultScanRate.
            if (scanRateName == null || string.IsNullOrEmpty(scanRateName))
            {
                if (variable.Source is BindingValue)
                {
                    variable.ScanRate = new BindingValue(Core.BindingSystem.BindingType.ScanRate, "DefaultScanRate");
                }
                else
                {
                    variable.ScanRate = null;
                }

                return true;
            }

            // Invalid ScanRate length Check
            if (!NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.ScanRate, scanRateName))
            {
                return false;
            }

            if (rawData.ColumnInfo.Columns.Contains("ScanRateInterval"))
            {
                // An empty or non-numeric interval leaves the out value at 0, which is still
                // registered.
                rawData["ScanRateInterval"].TryParseToInt32(out var scanRateTimeInMilliseconds);

                actionContext.AddOrUpdateScanRate(scanRateName, scanRateTimeInMilliseconds);

                variable.ScanRate = new BindingValue(Core.BindingSystem.BindingType.ScanRate, scanRateName);
            }
            else
            {
                //Keeping backward compatibility for 3.1.3 GA exported versions
                var scanRate = actionContext.TryGetScanRate(scanRateName);
                if (scanRate != null)
                {
                    variable.ScanRate = new BindingValue(Core.BindingSystem.BindingType.ScanRate, scanRateName);
                }
            }

            return true;
        }
        private bool ConvertToLoggingData(RawData rawData, Variable variable, VariableImportActionContext actionContext)
        {
            var loggingGroup = rawData["LoggingGroup"];
            if (string.IsNullOrEmpty(loggingGroup))
            {
                return true;
            }

            // Duplicate group names in one cell produce a single record. Names are not trimmed, so
            // "A, A" still yields "A" and " A".
            foreach (var loggingGroupName in loggingGroup.Split(',').Distinct())
            {
                LoggingRecord loggingRecord = null;
                // Invalid LoggingGroup length Check
                if (!NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.LoggingGroup, loggingGroupName))
                {
                    return false;
                }

                actionContext.VariableImportInitializeData.LoggingGroupsByName.TryGetValue(loggingGroupName, out var loggingGroupDetails);
                if (loggingGroupDetails != null)
                {
                    // Existing records are keyed by group name followed by the variable's full
                    // name.
                    var loggedRecordKey = loggingGroupName + "." + variable.FullName;
                    if (actionContext.VariableImportInitializeData.LoggingRecordsByFullName.TryGetValue(loggedRecordKey, out var loggingRecordDetails))
                    {
                        //Update the existing logged reocrd                            
                        loggingRecord = loggingRecordDetails;
                    }
                }
                else
                {
                    //v 3.1.5 Backward campatibality
                    loggingGroupDetails = actionContext.GetOrAddLoggingGroup(loggingGroupName);
                }

                // Records are collected on the current parent scope, so a parent variable must
                // have been opened before any logging data is converted.
                if (actionContext.LastParentVariableImportScope == null)
                {
                    throw Exceptions.InvalidOperation("LastParentVariableImportScope can not be null here");
                }

                if (loggingRecord == null)
                {
                    // Add new Logging Record
                    loggingRecord = CreateLoggingRecord(loggingGroupDetails.UniqueId);
                    loggingRecord.LoggingGroupName = loggingGroupDetails.Name;
                    loggingRecord.VariableName = new BindingValue(Core.BindingSystem.BindingType.Variable, variable.FullName);
                    actionContext.LastParentVariableImportScope.LoggingRecordsToAdd.Add(loggingRecord);
                }
                else
                {
                    actionContext.LastParentVariableImportScope.LoggingRecordsToUpdate.Add(loggingRecord);
                }
            }

            return true;
        }

        private LoggingRecord CreateLoggingRecord(Guid loggingGroupId)
        {
            var loggingRecord =_propertyObjectFactory.CreatePropertyObject<LoggingRecord>(ObjectType.LoggingRecord);

            loggingRecord.UniqueId = Guid.NewGuid();
            loggingRecord.LoggingGroupId = loggingGroupId;
            return loggingRecord;
        }

        private bool ConvertErrorDataAndCheckImportFailed(RawData rawData, VariableImportActionContext actionContext)
        {
            // Returns true only when the import has to stop. Rows that only report an invalid item
            // return false, and so do rows with an unknown type or empty value.
            if (rawData["ErrorType"].TryParseToEnum<ErrorTypes>(out var errType) == false)
            {
                return false;
            }

            var errValue = rawData["Value"];
            if (string.IsNullOrEmpty(errValue))
            {
                return false;
            }

            switch (errType)
            {
                case ErrorTypes.DataType:
                case ErrorTypes.DataTypeInvalid:
                    ImportSummary.InvalidItems.Add("DataType", new ImportSummaryItem(errValue, "TXT_IMPORT_INVALID_DATA_TYPE"));
                    break;

                case ErrorTypes.VariableDataType:
                case ErrorTypes.DataTypeNotSupported:
                    ImportSummary.InvalidItems.Add(nameof(ErrorTypes.VariableDataType), new ImportSummaryItem(errValue, "TXT_IMPORT_INVALID_VARIABLE_DATA_TYPE"));
                    break;

                case ErrorTypes.XsyVariable:
                case ErrorTypes.AppendMembersToAddress:
                    ImportSummary.InvalidItems.Add(nameof(ErrorTypes.XsyVariable), new ImportSummaryItem(errValue, "TXT_IMPORT_INVALID_XSY_VARIABLE"));
                    break;

                case ErrorTypes.UnityProVariable:
                case ErrorTypes.BooleanVariablesNotAllowed:
                    ImportSummary.InvalidItems.Add(nameof(ErrorTypes.UnityProVariable), new ImportSummaryItem(errValue, "TXT_IMPORT_INVALID_UNITY_PRO_VARIABLE"));
                    break;

                case ErrorTypes.WStringVariable:
                case ErrorTypes.FileImportFailedVersionNotSupported:
                    // A WSTRING error, or a symbol file the reader could not open, marks the whole
                    // import as not imported and keeps the value as its error key.
                    actionContext.ErrorKey = errValue;
                    actionContext.IsImported = false;
                    return true;

                default:
                    return false;
            }

            return false;
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base does
        // not have (_dbSet, LoadAllDescendingsAsync, Repopulate, RemoveAndAddToModelCollection, ToVariable).
        // ReplaceExistingData(IList<VariableType>, ProgressReporter) in VariableImporter.TypesAndSaving.cs adds the types and
        // returns the renames, which AddOrUpdateVariableTypesAsync in VariableImporter.AddOrUpdate.cs uses.
#if UNRESOLVED_API
        private async Task<IDictionary<string, string>> AddToExistingData(IList<VariableType> variableTypes, ProgressReporter progressReporter)
        {
            progressReporter.UpdateProgression();

            var oldNameNewName = new Dictionary<string, string>();
            var i = 1;
            foreach (var existingTypeName in variableTypes.Select(x => x.FullName).ToList())
                {
                    var isUpdated = false;
                    await _dbSet
                        .Where(x => x.FullName == existingTypeName).LoadAllDescendingsAsync(_serviceDependencies.Limits.MaxFolderDepth, _dbSet);

                    var existingVariableTypes = await _dbSet.Where(x => x.FullName == existingTypeName).IncludeAllAscendings().ToListAsync();
                    // The type with no FolderId is the struct definition itself. Returning without
                    // it leaves this name out of the merge.
                    var existingVariableInStructType = existingVariableTypes.FirstOrDefault(x => x.FolderId == null);

                    if (existingVariableInStructType == null)
                    {
                        i++;
                        continue;
                    }

                    //This is to populate the structVariable.Children
                    _dbSet.GetTreeNode(false);
                    var existingVariable = existingVariableInStructType.ToVariable(_serviceDependencies.Limits.MaxFolderDepth);
                    Repopulate(existingVariable.Children);

                    var newVariableType = variableTypes.First(x => x.FullName == existingVariable.Name);

                    PrepareForAddToExisting(newVariableType.Children);

                    if (existingVariable != null)
                    {
                        int order = 0;
                        // The order counter starts at 0 and is pre-incremented, so the first child
                        // gets 1.
                        SetExistingUniqueIdAndOrderToNewVariable(existingVariable, newVariableType, ref order); //new order start from 1
                        RemoveAndAddToModelCollection(newVariableType.Children, existingVariable.Children);
                    }
                    else
                    {
                        newVariableType.Children.First().Order = 1;
                    }

                    foreach (var updatedVariableType in variableTypes)
                    {
                        UpdateElementTypeNameWithNewName(updatedVariableType, oldNameNewName, ref isUpdated);
                        if (!isUpdated)
                        {
                            continue;
                        }

                        // Scales progress to a 0..10 band over the number of types.
                        progressReporter.UpdateProgression((int)(((decimal)i++ / (decimal)variableTypes.Count) * 10));
                    }
                }

            return oldNameNewName;
        }
#endif

        private static void UpdateElementTypeNameWithNewName(VariableType type, IDictionary<string, string> oldNameNewName, ref bool isUpdated)
        {
            if (oldNameNewName.TryGetValue(type.ElementTypeName, out var newName))
            {
                type.ElementTypeName = newName;
                isUpdated = true;
            }

            if (type.Children.Count == 0)
            {
                return;
            }

            foreach (var child in type.Children)
            {
                UpdateElementTypeNameWithNewName(child, oldNameNewName, ref isUpdated);
            }
        }

        /// <summary>
        /// Clears ids and order on the whole incoming tree first, so
        /// SetExistingUniqueIdAndOrderToNewVariable decides both from scratch. Unmatched types are
        /// left with Guid.Empty.
        /// </summary>
        private static void PrepareForAddToExisting(ICollection<VariableType> newVariableTypes)
        {
            foreach (var type in newVariableTypes)
            {
                type.UniqueId = Guid.Empty;
                type.Order = 0;
                if (type.Children.Any())
                {
                    PrepareForAddToExisting(type.Children);
                }
            }
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base does
        // not have (_eventPublisher, RemoveEntityRequestsEvent, ImportReplaceEnities). AddOrUpdateVariableTypesAsync
        // in VariableImporter.ExistingData.cs does this job.
#if UNRESOLVED_API
        private async Task ReplaceExistingData(ICollection<VariableType> variableTypesToAdd, VariableImportInitializeData variableImportInitializeData, ProgressReporter progressReporter)
        {
            progressReporter.UpdateProgression();
            var i = 1;
            foreach (var variableType in variableTypesToAdd)
            {
                UpdateUniqueIdRecursive(variableType, variableImportInitializeData);
                // Scales progress to a 0..5 band. Example: the 2nd of 4 types gives (2/4)*5 = 2.5,
                // which the cast turns into 2.
                progressReporter.UpdateProgression((int)(((decimal)i++ / (decimal)variableTypesToAdd.Count) * 5));
            }

            await _eventPublisher.Publish(new RemoveEntityRequestsEvent(ImportReplaceEnities));
            progressReporter.UpdateProgression(6 + variableTypesToAdd.Count + 5);
        }
#endif

        /// <summary>
        /// Gives incoming types the UniqueId of the existing type with the same FullName, at every
        /// depth. The replace then overwrites those rows instead of adding duplicates.
        /// </summary>
        private static void UpdateUniqueIdRecursive(VariableType variableType, VariableImportInitializeData variableImportInitializeData)
        {
            if (variableImportInitializeData.VariableTypesByFullName.TryGetValue(variableType.FullName, out var existingVariable))
            {
                variableType.UniqueId = existingVariable.UniqueId;
            }

            variableType.Children.ForEach(c => UpdateUniqueIdRecursive(c, variableImportInitializeData));
        }

        private void UpdateParentStructWithElement(VariableType variableType, VariableImportActionContext actionContext)
        {
            // Only names of the form Struct.Member are handled. Any other number of dots leaves
            // the type unchanged.
            var names = variableType.Name.Split('.');
            if (names.Length != 2)
            {
                return;
            }

            var structName = names.First();
            var nameWithoutParentName = names.Last();
            if (NameValidationHelper.ValidateName(ObjectType.StructVariable, nameWithoutParentName).Any())
            {
                ImportSummary.InvalidItems.Add("DataType", new ImportSummaryItem(variableType.Name, "TXT_IMPORT_INVALID_NAME"));
                return;
            }

            if (variableType.ElementTypeName == VariableTypes.WSTRING.ToString() && !actionContext.WStringTypeSupported)
            {
                ImportSummary.InvalidItems.Add(nameof(ErrorTypes.WStringVariable), new ImportSummaryItem(nameWithoutParentName, "TXT_IMPORT_TYPE_NOT_SUPPORTED", new List<object>() { "WString" }));
                // An unsupported WSTRING member removes its whole parent struct from the types
                // being added, not just the member.
                actionContext.VariableTypesToAdd.RemoveAll(x => x.Name == structName && x.FolderId == variableType.FolderId);
                return;
            }
            var structVarType = actionContext.VariableTypesToAdd.FirstOrDefault(x => x.Name == structName);
            if (structVarType != null)
            {
                variableType.ParentId = structVarType.UniqueId;
                variableType.Name = nameWithoutParentName;
                variableType.ParentName = structVarType.Name;
                // Removing by name before adding replaces an earlier member of the same name, so
                // the last row wins.
                structVarType.Children.RemoveByKey(variableType.Name);
                structVarType.Children.Add(variableType);
            }
            else
            {
                // With no parent struct yet, the type takes the struct's name.
                variableType.Name = structName;
            }
        }
    }
}
