using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Scripting
{
    public static partial class ScriptBlockFunctions
    {
        [CustomFunction(customErrorHandlingRequired: true)]
        public static async Task<object> ValidateSourceTargetTypeMatch(FunctionParameter props)
        {
            // The first argument names the target property, so a call with no arguments is
            // reported as a block that is not connected.
            if (props.Args == null || props.Args.Length == 0)
            {
                return new ErrorInfo { ErrorLevel = ErrorLevel.WarningAsError, ErrorMessageKey = LocalizationTexts.ChildBlockNotConnectedError };
            }

            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            var propertyName = props.Args[0].ToString();

            if (!props.PropertyValues.TryGetPropertyValue<ScriptBlock>(propertyFullName, out var sourceScriptBlock) ||
                !props.PropertyValues.TryGetPropertyValue<ScriptBlock>(propertyName, out var targetScriptBlock))
            {
                return new ErrorInfo { ErrorLevel = ErrorLevel.WarningAsError, ErrorMessageKey = LocalizationTexts.ChildBlockNotConnectedError };
            }

            // The validated source must pass both the connected check and the read-only source
            // check before any types are compared.
            var connectedScriptBlockError = ValidateObjectProperty(sourceScriptBlock);
            if (connectedScriptBlockError?.ErrorLevel == ErrorLevel.WarningAsError)
            {
                return connectedScriptBlockError;
            }

            connectedScriptBlockError = ValidateReadOnlyPropertyForSource(sourceScriptBlock);
            if (connectedScriptBlockError?.ErrorLevel == ErrorLevel.WarningAsError)
            {
                return connectedScriptBlockError;
            }

            if (!props.PropertyValues.TryGetPropertyValue<Guid>("ScreenId", out var screenId))
            {
                return null;
            }

            return await ValidateTargetAndSourceTypeMismatchAsync(props, targetScriptBlock, sourceScriptBlock, screenId).ConfigureAwait(false);
        }

        private static async Task<ErrorInfo> ValidateTargetAndSourceTypeMismatchAsync(FunctionParameter props, ScriptBlock targetScriptBlock, ScriptBlock sourceScriptBlock, Guid screenId)
        {
            // The source is resolved before the target, so when both fail with a None type the
            // source error is the one returned.
            var isSrcTypeMismatch =
                    await GetScriptBlockTypeWithErrorInfoAsync(sourceScriptBlock, props, screenId).ConfigureAwait(false);

            //Return validation result as is incase internal calls return any exception as warning as error.
            if (isSrcTypeMismatch.ErrorInfo?.ErrorLevel == ErrorLevel.WarningAsError &&
                isSrcTypeMismatch.PrimitiveType == PrimitiveType.None)
            {
                return isSrcTypeMismatch.ErrorInfo;
            }

            var isTargetTypeMismatch = await GetScriptBlockTypeWithErrorInfoAsync(targetScriptBlock, props, screenId)
                                      .ConfigureAwait(false);

            //Return validation as is incase internal calls return any exception as warning as error.
            if (isTargetTypeMismatch.ErrorInfo?.ErrorLevel == ErrorLevel.WarningAsError &&
                isTargetTypeMismatch.PrimitiveType == PrimitiveType.None)
            {
                return isTargetTypeMismatch.ErrorInfo;
            }

            //Skip validation if source type is None(it means script has any block other returns other then data as errors).
            if (isSrcTypeMismatch.PrimitiveType == PrimitiveType.None)
            {
                return null;
            }

            //Skip validation if target type is None(it means script has any block other returns other then data as errors).
            if (isTargetTypeMismatch.PrimitiveType == PrimitiveType.None)
            {
                return null;
            }

            return ValidateSourceTargetTypeMatch(targetScriptBlock, isTargetTypeMismatch, sourceScriptBlock, isSrcTypeMismatch, props);
        }

        /// <summary>
        /// isTarget chooses the access rule: a target must be read-write, while a source only has
        /// to be readable.
        /// </summary>
        private static async Task<object> ValidateBlockType(FunctionParameter props, bool isTarget)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;

            if (!props.PropertyValues.TryGetPropertyValue<ScriptBlock>(propertyFullName, out var scriptBlock))
            {
                return new ErrorInfo { ErrorLevel = ErrorLevel.WarningAsError, ErrorMessageKey = LocalizationTexts.ChildBlockNotConnectedError };
            }

            var connectedScriptBlockError = ValidateObjectProperty(scriptBlock);
            if (connectedScriptBlockError?.ErrorLevel == ErrorLevel.WarningAsError)
            {
                return connectedScriptBlockError;
            }

            connectedScriptBlockError = isTarget
                                            ? ValidateReadWritePropertyForTarget(scriptBlock)
                                            : ValidateReadOnlyPropertyForSource(scriptBlock);

            if (connectedScriptBlockError?.ErrorLevel == ErrorLevel.WarningAsError)
            {
                return connectedScriptBlockError;
            }

            // As in the public validators, a missing ScreenId skips the type check and passes.
            if (!props.PropertyValues.TryGetPropertyValue<Guid>("ScreenId", out var screenId))
            {
                return null;
            }

            return await ValidateBlockTypeAsync(props, scriptBlock, screenId).ConfigureAwait(false);
        }
    }
}
