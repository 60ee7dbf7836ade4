/*
 * Turns an alarm-related value block into a ValueBlockActionItem that holds an object type mapped
 * by CodeGeneratorHelper, an optional object name and a chain of property names. The block kind
 * fixed at construction selects one of three readers. "Alarm" and "OperationLog" work from the
 * block's first binding source alone. "AlarmGroup" also looks up the bound alarm group in the
 * property value cache and hands its variable to a helper along with the screen output. The
 * script-info half of the generator contributes nothing and yields null. Bad or incomplete
 * bindings raise exceptions, most of them built by CodeGenerationExceptionHelper from the block
 * and the screen output.
 */
using static Bellero.Shared.Exceptions;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    internal class AlarmValueGenerator : IScriptGenerator
    {
        private readonly IPropertyValueCache _propertyValueCache;
        /// <summary>
        /// This value is compared by exact, case-sensitive string in GetActionInfoInternalAsync. It
        /// is not checked here, so an unknown value only fails when action info is requested.
        /// </summary>
        private readonly string _alarmBlockType;

        public AlarmValueGenerator(CodeGenerationContext codeGenerationContext, string alarmBlockType)
        {
            if (codeGenerationContext == null)
            {
                throw ArgumentNull(nameof(codeGenerationContext));
            }

            // Only the cache is kept from the context, and only the alarm group path uses it.
            _propertyValueCache = codeGenerationContext.PropertyValueCache ?? throw ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
            _alarmBlockType = alarmBlockType;
        }

        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // After the same argument checks as the action path, this yields a completed task
            // whose result is null.
            object scriptInfo = default;
            return Task.FromResult(scriptInfo);
        }

        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // The argument checks run in this non-async method, so null arguments throw at the
            // call itself rather than inside the returned task.
            return GetActionInfoInternalAsync(scriptBlock, screenOutput);
        }

        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            object actionInfo;
            switch (_alarmBlockType)
            {
                case "Alarm":
                    actionInfo = GetAlarmInfo(scriptBlock, screenOutput);
                    break;
                case "AlarmGroup":
                    actionInfo = await GetAlarmGroupInfoAsync(scriptBlock, screenOutput).ConfigureAwait(false);
                    break;
                case "OperationLog":
                    actionInfo = GetOperationLogInfo(scriptBlock, screenOutput);
                    break;
                default:
                    // Any block type other than the three exact names ends here, including null.
                    throw CodeGenerationExceptionHelper.CreateException(_alarmBlockType + " is not a valid Alarm Block", scriptBlock, screenOutput);
            }

            return actionInfo;
        }

        private async Task<object> GetAlarmGroupInfoAsync(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Value", out BindingValue pValue))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value", screenOutput);
            }

            var bindingSources = pValue.BindingSources;

            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }

            // Only the first binding source is read, even when there are several.
            var bindingSource = bindingSources.First();

            if (!bindingSource.ObjectId.HasValue)
            {
                throw CodeGenerationExceptionHelper.CreateException("ObjectId of BindingSource cannot be null in code generation", scriptBlock, screenOutput);
            }

            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null", scriptBlock, screenOutput);
            }

            var objectFullName = bindingSource.ObjectFullName;
            if (objectFullName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("objectFullName cannot be null", scriptBlock, screenOutput);
            }

            // Result objects skip the alarm group lookup. The object's full name and the property
            // are joined and split on dots, so object "A.B" with property "C" gives the names [A,
            // B, C] and no object name.
            if (bindingSource.ObjectType == ObjectType.OperationModeResult || bindingSource.ObjectType == ObjectType.ProductStorageTransferResult)
            {
                var resultObjectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(bindingSource.ObjectType.ToString());
                var resultPropertyFullName = $"{objectFullName!}.{propertyFullName!}";
                var resultActionInfo = new ValueBlockActionItem
                {
                    ObjectType = resultObjectType,
                    ObjectName = null
                };

                resultActionInfo.PropertyNames.AddRange(resultPropertyFullName.Split('.'));
                return resultActionInfo;
            }

            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(bindingSource.ObjectType.ToString());

            // The text after the last dot is prefixed to the property name below.
            var index = objectFullName.LastIndexOf('.');
            if (index == -1)
            {
                throw CodeGenerationExceptionHelper.CreateException("Object name is not in the expected format. ObjectFullName: " + objectFullName, scriptBlock, screenOutput);
            }

            // A BoolAlarm's Message property maps to "AlarmMessage". Any other property gets the
            // last object segment prepended with no separator, so object "A.B.C" with property
            // "State" becomes "CState".
            propertyFullName = bindingSource.SubType == "BoolAlarm" && propertyFullName == "Message"
                ? "AlarmMessage"
                : objectFullName.Substring(index + 1) + propertyFullName;

            var firstDotIndex = objectFullName.IndexOf('.');
            // The object name needs at least two dots. With only one, as in "A.C", the first and
            // last dot are the same and this check rejects it.
            if (firstDotIndex == -1 || firstDotIndex >= index)
            {
                throw CodeGenerationExceptionHelper.CreateException("Object name is not in the expected format. ObjectFullName: " + objectFullName, scriptBlock, screenOutput);
            }

            // The object name is everything between the first and the last dot. "A.B.C" gives "B"
            // (start 2, length 3 - 1 - 1 = 1), and "A.B.C.D" gives "B.C".
            var objectName = objectFullName.Substring(firstDotIndex + 1, index - firstDotIndex - 1);

            var propertyNames = propertyFullName.Split('.');

            // Properties are read from the alarm group whose id is the binding source's object id,
            // which was checked above. A null result becomes an ObjectNotFoundException.
            var propertiesInfoCollection = await _propertyValueCache.GetPropertiesAsync(ObjectType.AlarmGroup, bindingSource.ObjectId!.Value, null).ConfigureAwait(false)
                ?? throw new ObjectNotFoundException(bindingSource.ObjectId.Value, ObjectType.AlarmGroup);

            if (!propertiesInfoCollection.TryGetPropertyValue("VariableName", out BindingValue variablePValue))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "VariableName", screenOutput);
            }

            // The variable is the first binding source of the group's VariableName property. An
            // empty source list gives a null id, which leads to the exception below.
            var variableId = variablePValue.BindingSources.FirstOrDefault()?.ObjectId;

            if (!variableId.HasValue)
            {
                throw CodeGenerationExceptionHelper.CreateException("Variable Id cannot be null", scriptBlock, screenOutput);
            }

            // The helper receives the screen output, the cache, the variable id and the object
            // name extracted above. It is awaited before the action item is built.
            await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(screenOutput, _propertyValueCache, variableId.Value, objectName).ConfigureAwait(false);

            var actionInfo = new ValueBlockActionItem
            {
                ObjectType = objectType,
                ObjectName = objectName
            };

            actionInfo.PropertyNames.AddRange(propertyNames);
            return actionInfo;
        }

        /// <summary>
        /// Builds the item from the first binding source alone, with no object name and no cache
        /// lookup. The object type comes from the source's ObjectType.
        /// </summary>
        private static object GetAlarmInfo(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Value", out BindingValue pValue))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value", screenOutput);
            }

            var bindingSources = pValue.BindingSources;

            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }

            var bindingSource = bindingSources.First();

            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(bindingSource.ObjectType.ToString());
            var split = propertyFullName.Split('.');
            // Only the first segment is renamed: "ExportStatus.State" becomes [ExportData, State].
            if (split[0] == "ExportStatus")
            {
                split[0] = "ExportData";
            }

            var actionInfo = new ValueBlockActionItem
            {
                ObjectType = objectType,
                ObjectName = null
            };

            actionInfo.PropertyNames.AddRange(split);
            return actionInfo;
        }

        /// <summary>
        /// Unlike GetAlarmInfo, this method derives the object type from the block's own
        /// ScriptTypeName, not from the binding source.
        /// </summary>
        private static object GetOperationLogInfo(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Value", out BindingValue pValue))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value", screenOutput);
            }

            var bindingSources = pValue.BindingSources;

            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }

            var bindingSource = bindingSources.First();

            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            // The match ignores case, so "exportdata.foldername" is replaced too. The replacement
            // is always "ExportData.OutputFolderName", which then splits into two names.
            if (propertyFullName.Equals("ExportData.FolderName", StringComparison.OrdinalIgnoreCase))
            {
                propertyFullName = "ExportData.OutputFolderName";
            }

            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);
            var split = propertyFullName.Split('.');

            var actionInfo = new ValueBlockActionItem
            {
                ObjectType = objectType,
                ObjectName = null
            };

            actionInfo.PropertyNames.AddRange(split);
            return actionInfo;
        }
    }
}
