/*
 * Builds the action object for a block that changes a value on a target, in one of three forms
 * chosen at construction: boolean, string or numeric. Every form first requires an Operator, turns
 * it into an operator name, and resolves the Target attachment, which must be a
 * ValueBlockActionItem. The string and numeric forms also resolve the Value attachment, and the
 * numeric form adds a wrap flag taken from WhenOver. Each result's action key is the target's
 * object type, followed by its object name when there is one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Its script descriptor is always null after argument checks, so this generator contributes
    /// only action objects.
    /// </summary>
    internal class ValueChangeOperationGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Compared against the OperationType constants in GetActionInfoInternalAsync. It is not
        /// null-checked, so a null or unknown value reaches the default case and throws.
        /// </summary>
        private readonly string _valueChangeType;

        public ValueChangeOperationGenerator(IScriptService scriptService,
             ScriptGeneratorFactory scriptGeneratorFactory, string valueChangeType)
        {
            _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
            _valueChangeType = valueChangeType;
        }

        /// <summary>
        /// scriptName is not read, and the result is always a completed task holding null.
        /// </summary>
        public Task<object?> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(paramName: nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(paramName: nameof(screenOutput));
            }

            return Task.FromResult<object?>(null);
        }

        /// <summary>
        /// The arguments are checked in this method, which is not async, so null arguments throw at
        /// the call instead of faulting the returned task.
        /// </summary>
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(paramName: nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(paramName: nameof(screenOutput));
            }

            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        /// <summary>
        /// Operator and Target are handled before the switch, so even an invalid value-change type
        /// reads the operator and awaits the target resolution before it throws in the default
        /// case.
        /// </summary>
        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.Operator, out string? valueChangeOperator))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock,
                    PropertyKeys.Operator, screenOutput);
            }
            // The operator name becomes the action name. The raw operator string is kept
            // separately because the boolean form derives its value from it.
            string operatorName = CodeGeneratorHelper.GetOperatorName(valueChangeOperator);

            object attachedObjectInfo =
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.Target, screenOutput).ConfigureAwait(false);

            // Any other result type, including null, is reported as a code-generation exception,
            // so the builders below can rely on ObjectType, ObjectName and PropertyNames.
            if (!(attachedObjectInfo is ValueBlockActionItem targetValueActionItem))
            {
                throw CodeGenerationExceptionHelper.CreateException("targetObjectActionInfo is not of the expected type",
                    scriptBlock, screenOutput);
            }
            switch (_valueChangeType)
            {
                case OperationType.ChangeBoolValue:
                    // The boolean form resolves no Value attachment, because the value comes from
                    // the operator itself.
                    return GetBoolValueChangeOperationInfo(targetValueActionItem, operatorName, valueChangeOperator);
                case OperationType.ChangeStringValue:
                {
                    // The Value attachment is resolved only in the string and numeric forms, and
                    // it is reduced to its value form before it is placed in the output.
                    object valueInfo =
                        await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                            _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.Value, screenOutput).ConfigureAwait(false);
                    object valueObject = CodeGeneratorHelper.GetValueInfoForAttachedBlock(valueInfo);
                    return GetStringValueChangeOperationInfo(targetValueActionItem, operatorName, valueObject);
                }
                case OperationType.ChangeValue:
                {
                    object valueInfo =
                        await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                            _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.Value, screenOutput).ConfigureAwait(false);
                    object valueObject = CodeGeneratorHelper.GetValueInfoForAttachedBlock(valueInfo);

                    // WhenOver must exist as a string and also be non-empty. A present but empty
                    // value gets its own exception message.
                    if (!scriptBlock.TryGetValue(PropertyKeys.WhenOver, out string? whenOver))
                    {
                        throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock,
                            PropertyKeys.WhenOver, screenOutput);
                    }
                    if (string.IsNullOrEmpty(whenOver))
                    {
                        throw CodeGenerationExceptionHelper.CreateException("Property WhenOver is null or empty", scriptBlock, screenOutput);
                    }
                    // Wrap is true only for the exact, case-sensitive string "Loop". Any other
                    // non-empty value gives false.
                    return GetValueChangeOperationInfo(targetValueActionItem, operatorName, valueObject,
                        whenOver.Equals("Loop", StringComparison.Ordinal));
                }
                default:
                    throw CodeGenerationExceptionHelper.CreateException(_valueChangeType + " is not a valid Value Change Operation", scriptBlock, screenOutput);
            }
        }

        /// <summary>
        /// The two branches differ only in the action key: it is [ObjectType] when ObjectName is
        /// null, and [ObjectType, ObjectName] otherwise.
        /// </summary>
        private static object GetValueChangeOperationInfo(ValueBlockActionItem targetValueActionItem, string operatorName, object valueInfo, bool wrap)
        {
            if (targetValueActionItem.ObjectName == null)
            {
                return new
                {
                    actionKey = new[] { targetValueActionItem.ObjectType },
                    actionNameInfo = new
                    {
                        name = operatorName,
                        propertyNames = targetValueActionItem.PropertyNames,
                        value = valueInfo,
                        wrap
                    },
                    actionNotes = OperationType.ValueChange
                };
            }
            return new
            {
                actionKey = new[] { targetValueActionItem.ObjectType, targetValueActionItem.ObjectName },
                actionNameInfo = new
                {
                    name = operatorName,
                    propertyNames = targetValueActionItem.PropertyNames,
                    value = valueInfo,
                    wrap
                },
                actionNotes = OperationType.ValueChange
            };
        }

        /// <summary>
        /// Has the same key rule as the numeric form but carries no wrap flag.
        /// </summary>
        private static object GetStringValueChangeOperationInfo(ValueBlockActionItem targetValueActionItem, string operatorName, object valueInfo)
        {
            if (targetValueActionItem.ObjectName == null)
            {
                return new
                {
                    actionKey = new[] { targetValueActionItem.ObjectType },
                    actionNameInfo = new
                    {
                        name = operatorName,
                        propertyNames = targetValueActionItem.PropertyNames,
                        value = valueInfo
                    },
                    actionNotes = OperationType.ValueChange
                };
            }
            return new
            {
                actionKey = new[] { targetValueActionItem.ObjectType, targetValueActionItem.ObjectName },
                actionNameInfo = new
                {
                    name = operatorName,
                    propertyNames = targetValueActionItem.PropertyNames,
                    value = valueInfo
                },
                actionNotes = OperationType.ValueChange
            };
        }

        /// <summary>
        /// Builds the key as a list holding at most two entries: the object type, plus the object
        /// name when it is not null. The value entry is left out entirely when the operator has no
        /// boolean meaning.
        /// </summary>
        private static object GetBoolValueChangeOperationInfo(ValueBlockActionItem targetValueActionItem,
            string operatorName, string valueChangeOperator)
        {
            object? valueObject = GetBoolValue(valueChangeOperator);
            var key = new List<string>(2) { targetValueActionItem.ObjectType };
            if (targetValueActionItem.ObjectName != null)
            {
                key.Add(targetValueActionItem.ObjectName);
            }

            // For an operator other than Set or Reset, the action carries only the name and
            // property names, with no value field.
            if (valueObject == null)
            {
                return new
                {
                    actionKey = key,
                    actionNameInfo = new
                    {
                        name = operatorName,
                        propertyNames = targetValueActionItem.PropertyNames
                    },
                    actionNotes = OperationType.ValueChange
                };
            }
            return new
            {
                actionKey = key,
                actionNameInfo = new
                {
                    name = operatorName,
                    propertyNames = targetValueActionItem.PropertyNames,
                    value = valueObject
                },
                actionNotes = OperationType.ValueChange
            };
        }

        /// <summary>
        /// Set maps to true and Reset maps to false. Every other operator, including null, maps to
        /// null, which tells the caller to leave out the value.
        /// </summary>
        private static object? GetBoolValue(string valueChangeOperator)
        {
            return valueChangeOperator switch
            {
                OperatorType.Set => true,
                OperatorType.Reset => false,
                _ => null,
            };
        }
    }
}
