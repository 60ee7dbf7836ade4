/*
 * Validates script blocks, conditions and bound objects; each public method is an uncached custom
 * function that reads its inputs from the FunctionParameter's PropertyValues and returns an
 * ErrorInfo, a list of ErrorInfo, or null. The script-block validators check the validated block
 * first and compare types only when a "ScreenId" value is present. ValidateConditionTrigger
 * resolves the condition block's primitive type once and passes it to ValidateConditionSide for
 * the left operand and then the right one, combining their results. The two binding-source
 * validators share the same graphic-object, no-property and supported-object checks, and the
 * condition variant adds a Hover check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Scripting;

public static partial class ScriptBlockFunctions
{
    /// <summary>
    /// Args[0] names a second property whose value is the side block, so missing args or either
    /// block failing to resolve as a ScriptBlock yields a NOTCONNECTEDCHILD error.
    /// </summary>
    [CustomFunction(CacheEnabled = false)]
    public static async Task<object> ValidateScriptBlockProperty(FunctionParameter props)
    {
        var propName = props.PropertyToBeValidated.PropertyFullName;
        if (props.Args == null || props.Args.Length == 0)
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD
            };
        }
        // The argument is used as a property key, not as a value to compare.
        string sideDropDown = props.Args[0].ToString();
        if (!props.PropertyValues.TryGetPropertyValue(propName, out ScriptBlock objectBlock) ||
            !props.PropertyValues.TryGetPropertyValue(sideDropDown, out ScriptBlock sideBlock))
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD
            };
        }

        // Only an Error level stops here; a Warning from ValidateObjectProperty is discarded
        // because the later type check's result is returned instead.
        ErrorInfo errorInfo = ValidateObjectProperty(objectBlock);
        if (errorInfo != null && errorInfo.ErrorLevel == ErrorLevel.Error)
        {
            return errorInfo;
        }


        // The type mismatch check needs a screen id; without one the method returns null after the
        // block has passed the object check.
        if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid currentScreenId))
        {
            return null;
        }

        return await ValidateTargetAndSourceTypeMismatchAsync(props, objectBlock,
                sideBlock, currentScreenId)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Works like ValidateScriptBlockProperty with a single block: resolve it, run the object
    /// check, then validate its type on the current screen.
    /// </summary>
    [CustomFunction(CacheEnabled = false)]
    public static async Task<object> ValidateScriptBlockSide(FunctionParameter props)
    {
        var propName = props.PropertyToBeValidated.PropertyFullName;
        if (!props.PropertyValues.TryGetPropertyValue(propName, out ScriptBlock objectBlock))
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD
            };
        }

        ErrorInfo errorInfo = ValidateObjectProperty(objectBlock);
        if (errorInfo != null && errorInfo.ErrorLevel == ErrorLevel.Error)
        {
            return errorInfo;
        }

        if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid currentScreenId))
        {
            return null;
        }

        return await ValidateBlockTypeAsync(props, objectBlock, currentScreenId)
            .ConfigureAwait(false);
    }


    /// <summary>
    /// Resolves the condition block's type, rejects Unknown types, checks that enough operands are
    /// connected, then validates the left and right sides. Warnings and errors from both sides are
    /// collected into one list.
    /// </summary>
    [CustomFunction(CacheEnabled = false)]
    public static async Task<object> ValidateConditionTrigger(FunctionParameter props)
    {
        var propName = props.PropertyToBeValidated.PropertyFullName;
        if (!props.PropertyValues.TryGetPropertyValue(propName,
            out ScriptBlock conditionScriptBlock))
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD
            };
        }

        if (!props.PropertyValues.TryGetPropertyValue("ScreenId",
            out Guid screenId))
        {
            return null;
        }

        var conditionObjectTypeValidationResult
            = await GetScriptBlockTypeWithErrorInfoAsync(conditionScriptBlock, props, screenId)
                .ConfigureAwait(false);

        if (conditionObjectTypeValidationResult.ErrorInfo != null &&
            conditionObjectTypeValidationResult.ErrorInfo.ErrorLevel == ErrorLevel.Error)
        {
            return conditionObjectTypeValidationResult.ErrorInfo;
        }

        if (conditionObjectTypeValidationResult.PrimitiveType == PrimitiveType.Unknown)
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_CONDITIONTRIGGER_NOTSUPPORTED_TYPE
            };
        }

        // conditionBlockFull is true when LeftObject resolves as a ScriptBlock, and
        // conditionBlockConnected is true when RightObject does; an operator counts as connected
        // only when its object is present too.
        var conditionBlockFull = props.PropertyValues.TryGetPropertyValue("LeftObject", out ScriptBlock leftObjectBlock);
        var conditionBlockConnected = props.PropertyValues.TryGetPropertyValue("RightObject",
            out ScriptBlock rightObjectBlock);

        props.PropertyValues.TryGetPropertyValue("LeftOperator", out string leftOperatorString);
        props.PropertyValues.TryGetPropertyValue("RightOperator", out string rightOperatorString);
        var leftOperatorConnected = conditionBlockFull && !string.IsNullOrEmpty(leftOperatorString);
        var rightOperatorConnected = conditionBlockConnected && !string.IsNullOrEmpty(rightOperatorString);

        // Fails when there is no right operand and either the left operator is missing or the
        // right operator is "==". Example: LeftObject with LeftOperator ">" and no RightObject
        // gives (false || false) && true, which is false, so only the left side is validated.
        if ((!leftOperatorConnected || rightOperatorString == "==") && !rightOperatorConnected)
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_CONDITIONBLOCK_NOTCONNECTED
            };
        }

        var validationErrors = new List<ErrorInfo>();
        // With a right operator of "==", the left side is skipped even when LeftObject is set.
        if (conditionBlockFull && rightOperatorString != "==")
        {
            var warningErrorInfos = await ValidateConditionSide(
                    props,
                    conditionScriptBlock,
                    conditionObjectTypeValidationResult,
                    leftOperatorString,
                    leftObjectBlock,
                    ErrorMessageKey.BUILD_WARNING_MESSAGE_LEFTOPERATOR_BLANK,
                    ErrorMessageKey.BUILD_ERROR_MESSAGE_INVALID_LEFTOPERATORTYPE,
                    screenId)
                .ConfigureAwait(false);
            // The null-coalescing keeps a list for the right side's AddRange, since
            // ValidateConditionSide can return null.
            validationErrors = warningErrorInfos ?? new List<ErrorInfo>();
        }

        // Without a RightObject, only the left results are returned, and this may be an empty
        // list.
        if (conditionBlockConnected == false)
        {
            return validationErrors;
        }



        // The right side is validated whenever RightObject resolves; a blank RightOperator then
        // yields its warning key.
        var rightErrorInfos = await ValidateConditionSide(props, conditionScriptBlock,
                conditionObjectTypeValidationResult, rightOperatorString,
                rightObjectBlock, ErrorMessageKey.BUILD_WARNING_MESSAGE_RIGHTOPERATOR_BLANK,
                ErrorMessageKey.BUILD_ERROR_MESSAGE_INVALID_RIGHTOPERATORTYPE, screenId)
            .ConfigureAwait(false);
        if (rightErrorInfos != null)
        {
            validationErrors.AddRange(rightErrorInfos);
        }

        return validationErrors;
    }

    /// <summary>
    /// A blank operator gives one Warning. Otherwise the operator is checked against the
    /// condition's primitive type, and the operand's type is resolved only when that check passes.
    /// A resolved Unknown operand type returns null, because nothing has been added to the list at
    /// that point.
    /// </summary>
    private static async Task<List<ErrorInfo>> ValidateConditionSide(FunctionParameter props,
        ScriptBlock conditionScriptBlock, TypeValidationResult conditionObjectTypeValidationResult,
        string operatorString, ScriptBlock operandBlock, string warningMessageKey, string errorMessageKey, Guid screenId)
    {
        List<ErrorInfo> validationErrors = new List<ErrorInfo>();

        if (string.IsNullOrEmpty(operatorString))
        {
            validationErrors.Add(new ErrorInfo { ErrorLevel = ErrorLevel.Warning, ErrorMessageKey = warningMessageKey });
            return validationErrors;
        }

        ErrorInfo errorInfo
            = ValidateConditionOperator(conditionObjectTypeValidationResult.PrimitiveType, operatorString,
                errorMessageKey);

        // When the operator is invalid, errorInfo already holds that error, the operand is not
        // resolved, and the error is added below.
        if (errorInfo == null || errorInfo.ErrorLevel == ErrorLevel.Valid)
        {
            var targetObjectTypeWithErrorInfo = await GetScriptBlockTypeWithErrorInfoAsync(operandBlock, props, screenId)
                .ConfigureAwait(false);

            if (targetObjectTypeWithErrorInfo.ErrorInfo != null &&
                targetObjectTypeWithErrorInfo.ErrorInfo.ErrorLevel == ErrorLevel.Error)
            {
                validationErrors.Add(targetObjectTypeWithErrorInfo.ErrorInfo);
            }
            else if (targetObjectTypeWithErrorInfo.PrimitiveType != PrimitiveType.Unknown)
            {
                // The match result replaces the operator result and is added below when it is not
                // null.
                errorInfo = ValidateSourceTargetTypeMatch(conditionScriptBlock, conditionObjectTypeValidationResult,
                    operandBlock, targetObjectTypeWithErrorInfo, props);
            }
            else
            {
                return validationErrors.Any() ? validationErrors : null;
            }
        }

        // Any non-null errorInfo is added, including one at Valid level left over from the
        // operator check.
        if (errorInfo != null)
        {
            validationErrors.Add(errorInfo);
        }

        return validationErrors;
    }

    /// <summary>
    /// Returns null when the binding source has no object id. Otherwise it requires a GraphicObject
    /// bound without a property and then checks the object's cached properties for support.
    /// </summary>
    [CustomFunction(CacheEnabled = false)]
    public static async Task<object> ValidateIfBlockNotSupported(FunctionParameter props)
    {
        var bindingSource = GetBindingSource(props);
        if (bindingSource?.ObjectId == null)
        {
            return null;
        }

        if (bindingSource.ObjectType != ObjectType.GraphicObject)
        {
            // The object's full name goes into Metadata under "Parameters" so the message can show
            // it.
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_UNSUPPORTED_OBJECT,
                Metadata = new Dictionary<string, object>
                    {{"Parameters", bindingSource.ObjectFullName}}
            };
        }

        if (!string.IsNullOrEmpty(bindingSource.PropertyFullName))
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_UNNECESSARY_PROPERTY
            };
        }

        // Here a null cache result is passed directly to ValidateIfObjectSupported, while
        // ValidateIfBlockUsedInCondition throws for it.
        var propertyInfos = await props.ValidationContext
            .Cache.GetPropertiesAsync(bindingSource.ObjectType, bindingSource.ObjectId.Value,
                bindingSource.ScreenId)
            .ConfigureAwait(false);
        return ValidateIfObjectSupported(propertyInfos, bindingSource.ObjectFullName);
    }

    /// <summary>
    /// Runs the same checks as ValidateIfBlockNotSupported, then also requires the object's Hover
    /// property not to be false.
    /// </summary>
    [CustomFunction(CacheEnabled = false)]
    public static async Task<object> ValidateIfBlockUsedInCondition(FunctionParameter props)
    {
        var bindingSource = GetBindingSource(props);
        if (bindingSource?.ObjectId == null)
        {
            return null;
        }

        if (bindingSource.ObjectType != ObjectType.GraphicObject)
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_UNSUPPORTED_OBJECT,
                Metadata = new Dictionary<string, object>
                    {{"Parameters", bindingSource.ObjectFullName}}
            };
        }

        if (!string.IsNullOrEmpty(bindingSource.PropertyFullName))
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_UNNECESSARY_PROPERTY
            };
        }

        // A missing property set throws ObjectNotFoundException rather than returning an
        // ErrorInfo.
        var propertyInfos = await props.ValidationContext
            .Cache.GetPropertiesAsync(bindingSource.ObjectType, bindingSource.ObjectId.Value,
                bindingSource.ScreenId)
            .ConfigureAwait(false)
            ?? throw new ObjectNotFoundException(bindingSource.ObjectId.Value, bindingSource.ObjectType);
        var errorInfo = ValidateIfObjectSupported(propertyInfos, bindingSource.ObjectFullName);
        // A Valid-level result does not return here; the Hover check still runs.
        if (errorInfo != null && errorInfo.ErrorLevel != ErrorLevel.Valid)
        {
            return errorInfo;
        }
        // Only an existing Hover value of false fails; a missing Hover or a true value returns
        // null.
        if (propertyInfos.TryGetPropertyValue("Hover", out bool hasCondition) &&
            !hasCondition)
        {
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = ErrorMessageKey.BUILD_ERROR_MESSAGE_NOTALLOWHOVER,
                Metadata = new Dictionary<string, object>
                    {{"Parameters", bindingSource.ObjectFullName}}
            };
        }

        return null;
    }
}
