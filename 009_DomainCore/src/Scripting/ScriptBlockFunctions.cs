/*
 * Implements script-block validation rules as named functions, each registered with a Function
 * attribute under the "ScriptBlockFunctions" group. Every entry point receives a
 * FunctionParameter, reads the validated property's full name from PropertyToBeValidated, and
 * looks values up in PropertyValues. It returns null when the rule passes, or an ErrorInfo
 * carrying a level, a message key and sometimes metadata. Most entry points only check the
 * argument for null and pass it on to a helper. The composite rules run their checks in a fixed
 * order and return the first non-null result. None of these methods reads or writes a field, so
 * results depend only on the FunctionParameter passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Scripting
{
    /// <summary>
    ///     Validation Function class for ScriptBlock
    /// </summary>
    [CustomFunctionProvider(false)]
    public static partial class ScriptBlockFunctions
    {
        /// <summary>
        ///     Validate ScriptBlock Object Property.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateObjectProperty")]
        public static object ValidateObjectProperty(FunctionParameter props)
        {
            // The argument is checked before any property lookup, so a null argument throws
            // instead of producing an ErrorInfo.
            if (null == props)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The full name of the property under validation is the key used to fetch its value
            // from PropertyValues.
            var blockPropertyInfo = props.PropertyToBeValidated.PropertyFullName;
            // The block is handed to the ScriptBlock overload only when the value exists and can
            // be read as a ScriptBlock. That overload's result, null or an error, is returned
            // unchanged.
            if (props.PropertyValues.TryGetPropertyValue(blockPropertyInfo, out ScriptBlock scriptBlock))
            {
                return ValidateObjectProperty(scriptBlock);
            }

            // A missing value, or one that is not a ScriptBlock, is treated as an unconnected
            // child and reported at Error level.
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
            };
        }

        /// <summary>
        ///     Validate script block for generic cases.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        /// <returns>Error object in case value is invalid, else null</returns>
        [Function("ScriptBlockFunctions", "ValidateBlockForGenericCasesAsync")]
        public static Task<object> ValidateBlockForGenericCasesAsync(FunctionParameter props)
        {
            // This method is not async, so a null argument throws at the call itself instead of
            // being stored in the returned task.
            if (null == props)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The lookups and the awaited check run in the async implementation below, after the
            // argument check has already passed.
            return ValidateBlockForGenericCasesAsyncImplementation(props);
        }

        /// <summary>
        /// Resolves the connected block and the screen id, then returns only the ErrorInfo part of
        /// the combined type-and-error result.
        /// </summary>
        private static async Task<object> ValidateBlockForGenericCasesAsyncImplementation(FunctionParameter props)
        {
            string blockPropertyName = props.PropertyToBeValidated.PropertyFullName;
            // Without a connected ScriptBlock, the rule reports NOTCONNECTEDCHILD and stops before
            // reading the screen id.
            if (!props.PropertyValues.TryGetPropertyValue(blockPropertyName, out ScriptBlock scriptBlock))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };
            }

            // ScreenId must be readable as a Guid. Without it, the type check is skipped and null
            // is returned, which means no error rather than a failure.
            if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid screenId))
            {
                return null;
            }

            // ConfigureAwait(false) means the continuation does not need to resume on the caller's
            // synchronization context.
            var validationResultInfo = await GetScriptBlockTypeWithErrorInfoAsync(scriptBlock, props, screenId).ConfigureAwait(false);
            // A null result from the type lookup gives null, that is, no error, rather than a
            // NullReferenceException.
            return validationResultInfo?.ErrorInfo;
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateIfScreenObjectSupportedWithHoverAsync")]
        public static Task<object> ValidateIfScreenObjectSupportedWithHoverAsync(FunctionParameter props)
        {
            // As with the other non-async wrappers, a null argument throws on the call rather than
            // faulting the task.
            if (null == props)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The hover variant applies only ValidateIfBlockUsedInCondition. The non-hover variant
            // below runs a different pair of checks.
            return ValidateIfBlockUsedInCondition(props);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateIfScreenObjectSupportedAsync")]
        public static async Task<object> ValidateIfScreenObjectSupportedAsync(FunctionParameter props)
        {
            // This method is async, so the ArgumentNullException is placed in the returned task
            // and only surfaces when the task is awaited.
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The unsupported-block check runs first. Any result from it is returned without
            // running the trigger-connection check.
            var result = await ValidateIfBlockNotSupported(props).ConfigureAwait(false);

            if (result != null)
            {
                return result;
            }

            // This second check is synchronous, and whatever it returns, null included, becomes
            // the result of the task.
            result = ValidateUnsupportedTriggerConnections(props);
            return result;
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateIfScheduleTriggerMonthPropertyIsSet")]
        public static object ValidateIfScheduleTriggerMonthPropertyIsSet(FunctionParameter props)
        {
            // The month, date and day rules differ only in the warning key they pass to
            // ValidateScheduleTriggerProperty.
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The key names a missing schedule month. The shared helper decides whether the
            // property is set.
            return ValidateScheduleTriggerProperty(props,
                "BUILD_WARNING_MESSAGE_NOTSELECTED_SCHEDULEMONTH");
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateIfScheduleTriggerDatePropertyIsSet")]
        public static object ValidateIfScheduleTriggerDatePropertyIsSet(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The same shared helper is used here, with the key for a missing schedule date.
            return ValidateScheduleTriggerProperty(props,
                "BUILD_WARNING_MESSAGE_NOTSELECTED_SCHEDULEDATE");
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateIfScheduleTriggerDayPropertyIsSet")]
        public static object ValidateIfScheduleTriggerDayPropertyIsSet(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The same shared helper is used here, with the key for a missing schedule day.
            return ValidateScheduleTriggerProperty(props,
                "BUILD_WARNING_MESSAGE_NOTSELECTED_SCHEDULEDAY");
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateConditionTriggerAsync")]
        public static Task<object> ValidateConditionTriggerAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The argument is passed unchanged to ValidateConditionTrigger, whose task is returned
            // as is.
            return ValidateConditionTrigger(props);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateTargetAssignmentBlock")]
        public static object ValidateTargetAssignmentBlock(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The target of an assignment is the block connected to the validated property.
            string targetBlockPropertyName = props.PropertyToBeValidated.PropertyFullName;
            // A missing or non-ScriptBlock target is reported at Error level before any further
            // check runs.
            if (!props.PropertyValues.TryGetPropertyValue(targetBlockPropertyName, out ScriptBlock targetBlock))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };
            }

            // The general object-property check runs first on the target block.
            var result = ValidateObjectProperty(targetBlock);

            // The read/write check runs when the first result is null or below Error level.
            // Example: if the first check returns a Warning, it is dropped and the read/write
            // result, possibly null, is returned instead.
            if (result?.ErrorLevel != ErrorLevel.Error)
            {
                return ValidateReadWritePropertyForTarget(targetBlock);
            }

            // Only an Error-level result from the first check short-circuits and is returned as
            // is.
            return result;
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateSourceAssignmentBlockAsync")]
        public static Task<object> ValidateSourceAssignmentBlockAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The false flag selects the source side of ValidateBlockType.
            return ValidateBlockType(props, false);
        }


        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateTypeSpecificTargetBlockAsync")]
        public static Task<object> ValidateTypeSpecificTargetBlockAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The type-specific target and source rules share one helper. Here true marks the
            // target side.
            return ValidateTypeSpecificBlockAsync(props, true);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateTypeSpecificSourceBlockAsync")]
        public static Task<object> ValidateTypeSpecificSourceBlockAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // Here false marks the source side of the same helper used by the target rule.
            return ValidateTypeSpecificBlockAsync(props, false);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateSearchStringPropertyAsync")]
        public static Task<object> ValidateSearchStringPropertyAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The search-string operand check is delegated unchanged.
            return ValidateSearchStringOperand(props);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateSearchResultPropertyAsync")]
        public static Task<object> ValidateSearchResultPropertyAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The search-result type check is delegated unchanged.
            return ValidateSearchResultType(props);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateSearchStringArrayPropertyAsync")]
        public static Task<object> ValidateSearchStringArrayPropertyAsync(
            FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The string-array source of a search is validated by ValidateSearchStringArraySource.
            return ValidateSearchStringArraySource(props);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateArrayOperatorTargetPropertyAsync")]
        public static Task<object> ValidateArrayOperatorTargetPropertyAsync(
            FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The target of an array operator is checked by ValidateArrayOperatorArrayType.
            return ValidateArrayOperatorArrayType(props);
        }

        /// <summary>
        /// Validate Block.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateArrayOperatorSourcePropertyAsync")]
        public static Task<object> ValidateArrayOperatorSourcePropertyAsync(
            FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The source of an array operator is checked by
            // ValidateArrayOperatorSourcePropertyInternalAsync.
            return ValidateArrayOperatorSourcePropertyInternalAsync(props);
        }

        /// <summary>
        /// Validate Selected Object, region pinned text.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateSelectedObject")]
        public static object ValidateSelectedObject(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The validated property holds the selection, either as a BindingValue or as a plain
            // string.
            var propertyName = props.PropertyToBeValidated.PropertyFullName;

            // Without a SubType there is no expected kind of object, so the rule passes with null.
            if (!props.PropertyValues.TryGetPropertyValue("SubType", out string subType))
            {
                return null;
            }

            // The string lookup is tried only when the BindingValue lookup fails. The error is
            // raised only when the value can be read in neither form.
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out BindingValue bindingValue) &&
               !props.PropertyValues.TryGetPropertyValue(propertyName, out string stringPropValue))
            {
                // The SubType is passed as the single message parameter, so the message can name
                // the kind of object that is missing.
                var errorMetadata = new Dictionary<string, object>
                {
                    { ValidationConstants.MetadataParameters, new List<string> { subType } }
                };
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTSELECTEDOBJECT",
                    Metadata = errorMetadata
                };
            }

            // Reached with a null bindingValue when the value was read as a string, or when the
            // stored BindingValue itself is null. In both cases no binding check applies.
            if (bindingValue == null)
            {
                return null;
            }
            // A binding marked undefined is reported as an undefined selection before its source
            // is resolved.
            if (bindingValue.IsUndefined)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_UNDEFINEDSELECTION"
                };
            }

            // Only the primary source of the binding is checked against the expected SubType.
            var binding = BindingValidationHelper.TryGetPrimarySource(bindingValue);
            // This also fails when no primary source could be resolved, because IsValidObjectType
            // rejects a null source.
            if (!IsValidObjectType(subType, binding))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_OBJECT"
                };
            }

            return null;
        }

        /// <summary>
        /// Maps a SubType name to the ObjectType values it accepts. A null source always fails, and
        /// an unlisted SubType accepts any resolved source.
        /// </summary>
        private static bool IsValidObjectType(string subType, BindingParticipant primarySource)
        {
            bool result = primarySource != null;
            if (result)
            {
                // The string match is exact and case-sensitive. Example: "AlarmGroup" accepts
                // StandardAlarm, AlarmUnit or AlarmGroup sources, while "alarmgroup" falls to the
                // discard arm and accepts every type.
                result = subType switch
                {
                    "Recipe" => primarySource.ObjectType == ObjectType.Recipe,
                    "RecipeControl" => primarySource.ObjectType == ObjectType.RecipeControl,
                    "Alarm" => primarySource.ObjectType == ObjectType.Alarm,
                    "AlarmGroup" => (primarySource.ObjectType == ObjectType.StandardAlarm
                                                        || primarySource.ObjectType == ObjectType.AlarmUnit
                                                        || primarySource.ObjectType == ObjectType.AlarmGroup),
                    "OperationLog" => primarySource.ObjectType == ObjectType.OperationLogType,
                    "Variable" => primarySource.ObjectType == ObjectType.InteractiveObject,
                    "LocalVariable" => primarySource.ObjectType == ObjectType.LocalVariable,
                    "ScreenObject" => (
                        primarySource.ObjectType == ObjectType.TunnelObject
                        || primarySource.ObjectType == ObjectType.GraphicalObject
                        || primarySource.ObjectType == ObjectType.RegionObject),
                    _ => true
                };
            }

            return result;
        }

        /// <summary>
        /// Validate whether Property of graphical Object is intialized. 
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateSelectedObjectWithSpecificGraphicObjectProperty")]
        public static object ValidateSelectedObjectWithSpecificGraphicObjectProperty(FunctionParameter props)
        {
            // When props is null, the ArgumentNullException comes from this first call, because
            // this method has no null check of its own.
            var result = ValidateSelectedObjectWithProperty(props);

            if (result != null)
            {
                return result;
            }

            // The graphical-object type match runs only after the selection itself has passed
            // every check.
            result = ValidateMismatchTypeObjectWithProperty(props);
            return result;
        }


        /// <summary>
        /// Validate Selected Object, region pinned text and property type Graphical Object.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateSelectedObjectWithProperty")]
        public static object ValidateSelectedObjectWithProperty(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The lookups below follow ValidateSelectedObject up to the undefined check. After
            // that, this rule checks source resolution and property use instead of the object
            // type.
            var propertyName = props.PropertyToBeValidated.PropertyFullName;

            // A missing SubType skips the whole rule. When present, SubType is used only as the
            // message parameter below.
            if (!props.PropertyValues.TryGetPropertyValue("SubType", out string subType))
            {
                return null;
            }

            // The string lookup is reached only when the BindingValue lookup fails.
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out BindingValue bindingValue) &&
                !props.PropertyValues.TryGetPropertyValue(propertyName, out string stringPropValue))
            {
                var errorMetadata = new Dictionary<string, object>
                {
                    { ValidationConstants.MetadataParameters, new List<string> { subType } }
                };
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTSELECTEDOBJECT",
                    Metadata = errorMetadata
                };
            }

            // A value held as a string, or a null BindingValue, passes without binding checks.
            if (bindingValue == null)
            {
                return null;
            }
            if (bindingValue.IsUndefined)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_UNDEFINEDSELECTION"
                };
            }

            // The out flag records whether resolution failed because of unresolved references,
            // which selects the message key below.
            var binding = BindingValidationHelper.TryGetPrimarySource(bindingValue, out bool hasUnresolvedReferences);

            // No primary source is reported as an undefined selection when references are
            // unresolved, and otherwise as an invalid expression.
            if (binding == null)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = hasUnresolvedReferences ? "BUILD_ERROR_MESSAGE_UNDEFINEDSELECTION" : "ERROR_MESSAGE_INVALID_EXPRESSION"
                };
            }

            // The source must refer to the object itself. Example: a binding whose primary source
            // has a non-empty PropertyFullName is rejected as an unnecessary property.
            if (!string.IsNullOrEmpty(binding.PropertyFullName))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_UNNECESSARY_PROPERTY"
                };
            }

            return null;
        }

        /// <summary>
        /// Validate whether the selected equipment is supported by the save equipment block.
        /// </summary>
        [Function("ScriptBlockFunctions", "ValidateSaveEquipmentBlock")]
        public static async Task<object> ValidateSaveEquipmentBlock(FunctionParameter props)
        {
            // When props is null, the exception comes from this call and, because this method is
            // async, it faults the returned task.
            object result = ValidateSelectedObjectWithProperty(props);

            if (result != null)
            {
                return result;
            }

            // The equipment lookup runs only after the selection has passed every check in
            // ValidateSelectedObjectWithProperty.
            result = await ValidateSupportedEquipmentsForSaveEquipmentBlock(props).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Checks the selected equipment's internal name against
        /// ScriptBlockHelper.SupportedSaveActionsEquipmentInternalNames. Any data it cannot find
        /// yields null instead of an error.
        /// </summary>
        private static async Task<object> ValidateSupportedEquipmentsForSaveEquipmentBlock(FunctionParameter props)
        {
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            // Only a BindingValue can name equipment. A string value passes here.
            if (!props.PropertyValues.TryGetPropertyValue<BindingValue>(propertyName, out var bindingValue))
            {
                return null;
            }

            var primarySource = BindingValidationHelper.TryGetPrimarySource(bindingValue);
            // The null-conditional leaves objectId null when no primary source resolves. The
            // HasValue check therefore also guarantees primarySource is non-null on the next line.
            var objectId = primarySource?.ObjectId;
            if (!objectId.HasValue)
            {
                return null;
            }

            // Properties are read from the validation context's cache by object type Equipment,
            // the object id and the source's screen id.
            var properties = await props.ValidationContext.Cache.GetPropertiesAsync(Common.ObjectType.Equipment, objectId.Value, primarySource.ScreenId)
                .ConfigureAwait(false);

            if (properties == null)
            {
                return null;
            }

            // Equipment without a readable InternalName string passes, since there is nothing to
            // compare.
            if (!properties.TryGetPropertyValue("InternalName", out string equipmentInternalName))
            {
                return null;
            }

            // Only an internal name found in the supported set passes. Any other name is reported
            // as an invalid object.
            if (!ScriptBlockHelper.SupportedSaveActionsEquipmentInternalNames.Contains(equipmentInternalName))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_OBJECT"
                };
            }

            return null;
        }

        /// <summary>
        /// Validate whether source attribute type mismatch with expected type.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        public static object ValidateMismatchTypeObjectWithProperty(FunctionParameter props)
        {
            // This method has no Function attribute. In this class it is reached through
            // ValidateSelectedObjectWithSpecificGraphicObjectProperty.
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            var propertyName = props.PropertyToBeValidated.PropertyFullName;

            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out BindingValue bindingValue) &&
               !props.PropertyValues.TryGetPropertyValue(propertyName, out string stringPropValue) &&
                bindingValue == null)
            {
                return null;
            }

            // Values held only as strings, and undefined bindings, pass here without a type check.
            if (bindingValue == null)
            {
                return null;
            }
            if (bindingValue.IsUndefined)
            {
                return null;
            }
            // A mismatch is reported only when the primary source resolves to a GraphicalObject
            // whose SubType differs from the validated property's full name. Sources of any other
            // kind pass.
            var binding = BindingValidationHelper.TryGetPrimarySource(bindingValue, out bool hasUnresolvedReferences);
            if (binding != null
                && binding.ObjectType == ObjectType.GraphicalObject
                && !IsTypeValidGraphicalObject(binding.SubType, propertyName))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = hasUnresolvedReferences
                        ? "BUILD_ERROR_MESSAGE_UNDEFINEDSELECTION"
                        : "ERROR_MESSAGE_INVALID_EXPRESSION"
                };
            }

            return null;
        }

        /// <summary>
        /// The match is plain string equality, which is ordinal and case-sensitive. Example: a
        /// SubType of "Text" against a property name of "text" counts as a mismatch.
        /// </summary>
        private static bool IsTypeValidGraphicalObject(string bindingSourceSubType, string propertyFullName)
        {
            return bindingSourceSubType == propertyFullName;
        }

        /// <summary>
        /// Validate Color property - ColortoCancel
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateColorPropertyInCancelBlink")]
        public static object ValidateColorPropertyInCancelBlink(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The binding produced by the colour check is not used by this rule.
            var result = ValidateColorProperty(props, out var binding);
            // Only Error-level results are kept. A Warning or any lower level from
            // ValidateColorProperty is turned into null.
            if (result == null || result.ErrorLevel != ErrorLevel.Error)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Validate Color property - ColorListInBlink
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateColorPropertyInColorBlinkAsync")]
        public static Task<object> ValidateColorPropertyInColorBlinkAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The colour-list check for blinking is delegated unchanged.
            return ValidateColorPropertyInColorBlinkInternalAsync(props);
        }

        /// <summary>
        /// Validate the object exe path property
        /// </summary>
        /// <param name="props">Function Parameter.</param>
        /// <returns>Error Info with BUILD_WARNING_MESSAGE_LAUNCH_APPLICATION if command line parameters are set, else returns null.</returns>
        [Function("ScriptBlockFunctions", "ValidateLaunchApplicationExePath")]
        public static object ValidateLaunchApplicationExePath(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The first function argument is expected to be a PropertyInfo that holds the exe
            // path. A missing value, or one that is not a PropertyInfo, becomes an empty string,
            // so the warning text never receives null.
            var objectExePath = ((props.Args[0] as PropertyInfo)?.Value)?.ToString() ?? "";
            // This property holds the command-line parameters, while the exe path comes from the
            // first argument above.
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            // A missing value, a null string or an empty string produces no warning.
            if (props.PropertyValues.TryGetPropertyValue(propertyName, out string commandLineParams) &&
               !string.IsNullOrEmpty(commandLineParams))
            {
                // The warning is raised at SecurityWarning level. The message parameters are
                // ordered with the command-line parameters first and the exe path second.
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.SecurityWarning,
                    ErrorMessageKey = "BUILD_WARNING_MESSAGE_LAUNCH_APPLICATION",
                    Metadata = new Dictionary<string, object>
                    {
                        { ValidationConstants.MetadataParameters, new List<string>() { commandLineParams, objectExePath } }
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Validate the recipe operation value.
        /// </summary>
        /// <param name="props">Function Parameter.</param>
        /// <returns>Error Info with Warning if valid else returns null.</returns>
        [Function("ScriptBlockFunctions", "ValidateRecipeImportOperation")]
        public static object ValidateRecipeImportOperation(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // Only the exact, case-sensitive value "Import" raises the warning. Example: "import"
            // or "Export" returns null.
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            if (props.PropertyValues.TryGetPropertyValue(propertyName, out string stringPropValue) &&
               stringPropValue.Equals("Import", StringComparison.Ordinal))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Warning,
                    ErrorMessageKey = "WARNING_MESSAGE_RECIPE_IMPORT_OPERATION",
                };
            }

            return null;
        }

        /// <summary>
        /// Validate whether source attribute type mismatch with expected type
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateTypeMismatchAsync")]
        public static Task<object> ValidateTypeMismatchAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            return ValidateTypeMismatchInternalAsync(props);
        }

        /// <summary>
        /// Validate the file management operation value.
        /// </summary>
        /// <param name="props">Function Parameter.</param>
        /// <returns>Error Info with Warning if valid else returns null.</returns>
        [Function("ScriptBlockFunctions", "ValidateFileManagementOperation")]
        public static object ValidateFileManagementOperation(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            // The warning is raised when the value cannot be read as a string, as well as when it
            // equals "Delete" exactly.
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out string stringPropValue) ||
                stringPropValue == "Delete")
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Warning,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_Validate_Delete_Storage",
                };
            }

            return null;
        }

        /// <summary>
        /// Validate if source storage is set equal to destination storage.
        /// </summary>
        /// <param name="props">Function Parameter.</param>
        /// <returns>Error Info with Error if both are equal else returns null.</returns>
        [Function("ScriptBlockFunctions", "ValidateIfEqualToSourceStorage")]
        public static object ValidateIfEqualToSourceStorage(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The validated property is the destination. It is compared with the SourceStorage
            // value of the same owner.
            var destination = props.PropertyToBeValidated.PropertyFullName;
            // If either storage cannot be read as a string, there is nothing to compare and the
            // rule passes.
            if (!props.PropertyValues.TryGetPropertyValue(destination, out string destinationStorage) ||
                !props.PropertyValues.TryGetPropertyValue("SourceStorage", out string sourceStorage))
            {
                return null;
            }

            // The comparison is ordinal and case-sensitive, so values that differ only in case are
            // not reported.
            if (destinationStorage == sourceStorage)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "ERROR_MESSAGE_STORAGE",
                };
            }

            return null;
        }

        /// <summary>
        /// Validate If Block has  connection
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateIfActionBlock")]
        public static object ValidateIfActionBlock(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            var blockPropertyInfo = props.PropertyToBeValidated.PropertyFullName;
            // Only the presence of a connected ScriptBlock is checked. The block itself is not
            // validated here.
            if (props.PropertyValues.TryGetPropertyValue(blockPropertyInfo, out ScriptBlock scriptBlock))
            {
                return null;
            }

            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOIFSTATEMENT"
            };
        }

        /// <summary>
        /// Validate Else Block has  connection
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateElseActionBlock")]
        public static object ValidateElseActionBlock(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            var blockPropertyInfo = props.PropertyToBeValidated.PropertyFullName;
            // As in the If rule, only a connection is required. The missing case uses the
            // else-specific message key.
            if (props.PropertyValues.TryGetPropertyValue(blockPropertyInfo, out ScriptBlock _))
            {
                return null;
            }

            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOELSESTATEMENT"
            };
        }

        /// <summary>
        /// Validate If Condition has  connection
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateIfConditionBlockAsync")]
        public static Task<object> ValidateIfConditionBlockAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The If condition and the expression operand rules share
            // ValidateConditionBlockInternalAsync, so both apply the same check.
            return ValidateConditionBlockInternalAsync(props);
        }

        /// <summary>
        /// Validate Expression Operand has connection and type matching functionality.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>   
        [Function("ScriptBlockFunctions", "ValidateExpressionBlockOperandAsync")]
        public static Task<object> ValidateExpressionBlockOperandAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // This call uses the same helper as the If-condition rule.
            return ValidateConditionBlockInternalAsync(props);
        }

        /// <summary>
        /// Validate Not Operand has connection and type matching functionality.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateNotBlockOperandAsync")]
        public static Task<object> ValidateNotBlockOperandAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The NOT operand check is delegated unchanged to its async helper.
            return ValidateNotBlockOperandInternalAsync(props);
        }

        /// <summary>
        /// Validate Comparison Left Operand has connection and type matching functionality.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateComparisonBlockLeftOperand")]
        public static object ValidateComparisonBlockLeftOperand(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // Unlike the right operand, the left operand is validated synchronously.
            return ValidateComparisonBlockLeftOperandImplementation(props);
        }

        /// <summary>
        /// Follows the same steps as ValidateObjectProperty(FunctionParameter): a connected
        /// ScriptBlock is passed to the ScriptBlock overload, and a missing one is reported as an
        /// unconnected child.
        /// </summary>
        private static object ValidateComparisonBlockLeftOperandImplementation(FunctionParameter props)
        {
            var blockPropertyInfo = props.PropertyToBeValidated.PropertyFullName;
            if (props.PropertyValues.TryGetPropertyValue(blockPropertyInfo, out ScriptBlock operationBlock))
            {
                return ValidateObjectProperty(operationBlock);
            }

            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
            };
        }

        /// <summary>
        /// Validate Comparison Right Operand has connection and type matching functionality.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateComparisonBlockRightOperandAsync")]
        public static Task<object> ValidateComparisonBlockRightOperandAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The right operand uses an async helper, unlike the synchronous left-operand rule.
            return ValidateComparisonBlockRightOperandInternalAsync(props);
        }

        /// <summary>
        /// Validate Math Right Operand has connection and type matching functionality.
        /// </summary>
        /// <param name="props">FunctionParameter.</param>
        [Function("ScriptBlockFunctions", "ValidateMathBlockRightOperandAsync")]
        public static Task<object> ValidateMathBlockRightOperandAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // The right operand of a math block is validated by its own async helper.
            return ValidateMathBlockRightOperandInternalAsync(props);
        }
    }
}
