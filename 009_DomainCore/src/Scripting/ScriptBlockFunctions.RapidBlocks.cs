/*
 * Build-time validators for script blocks that each check one connected operand of a block and
 * return null when it passes, or a Critical ErrorInfo when it fails; the assignment validator can
 * also return a list of them. Each public validator follows the same path. It reads the operand
 * stored under the name of the property being validated, runs ValidateObjectProperty on it, and
 * then needs a ScreenId in the property values. With that id, GetScriptBlockTypeWithErrorInfoAsync
 * resolves the operand's primitive type, which is compared with the type the block expects. When
 * ScreenId is absent, every validator skips the type checks and reports nothing for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Newtonsoft.Json;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// ScriptBlock validation functions for Rapid Blocks
    /// </summary>
    public static partial class ScriptBlockFunctions
    {
        /// <summary>
        /// Validates the assignment 1 equals.
        /// </summary>
        /// <param name="props">The props.</param>
        /// <returns>Task&lt;System.Object&gt;.</returns>
        public static async Task<object> ValidateAssignment_(FunctionParameter props)
        {
            // The left operand is whatever block is connected to the property under validation,
            // while the right operand always comes from the fixed "RightOperand" property; either
            // one missing ends validation with a single error, not a list.
            var propName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetPropertyValue(propName, out ScriptBlock leftOperand) ||
                !props.PropertyValues.TryGetPropertyValue("RightOperand", out ScriptBlock rightOperand))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };
            }

            // A Critical structural error on the left operand is returned on its own, so later
            // checks never run on a malformed target; the right operand gets no such check here.
            var leftErrorInfo = ValidateObjectProperty(leftOperand);
            if (leftErrorInfo != null && leftErrorInfo.ErrorLevel == ErrorLevel.Critical)
            {
                return leftErrorInfo;
            }

            var result = new List<ErrorInfo>();

            // Because of the else-if, at most one Bool-constant error is recorded: if both
            // operands are Bool constants, only the left one is reported.
            if ((leftOperand.ScriptTypeName == "Constant" &&
                 leftOperand.TryGetValue("DataType", out string leftDataType) && leftDataType.Equals("Bool", StringComparison.OrdinalIgnoreCase)))
            {
                result.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
                    Metadata = new Dictionary<string, object>() { { "Parameters", "Number" } }

                });
            }
            else if ((rightOperand.ScriptTypeName == "Constant" &&
                 rightOperand.TryGetValue("DataType", out string rightDataType) && rightDataType.Equals("Bool", StringComparison.OrdinalIgnoreCase)))
            {
                result.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
                    Metadata = new Dictionary<string, object>() { { "Parameters", "Number" } }

                });
            }

            // Without a ScreenId the types cannot be resolved, so only the constant checks count;
            // an empty list is turned into null so that the caller sees success.
            if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid screenId))
            {
                return result.Any() ? result : null;
            }

            // The source (right) type is resolved before the target (left), so a source resolution
            // error is the one reported when both sides fail.
            var sourceResult = await GetScriptBlockTypeWithErrorInfoAsync(rightOperand, props, screenId).ConfigureAwait(false);

            if (sourceResult.PrimitiveType == PrimitiveType.Void && sourceResult.ErrorInfo != null)
            {
                result.Add(sourceResult.ErrorInfo);
                return result;
            }

            var targetResult = await GetScriptBlockTypeWithErrorInfoAsync(leftOperand, props, screenId).ConfigureAwait(false);

            if (targetResult.PrimitiveType == PrimitiveType.Void && targetResult.ErrorInfo != null)
            {
                result.Add(targetResult.ErrorInfo);
                return result;
            }

            // A Void type without an ErrorInfo means the type could not be determined and was not
            // flagged; validation stops with null here, and any Bool-constant error already in
            // result is not returned.
            if (sourceResult.PrimitiveType == PrimitiveType.Void)
            {
                return null;
            }

            if (targetResult.PrimitiveType == PrimitiveType.Void)
            {
                return null;
            }

            // Only a Critical mismatch is kept; a lower-level result from
            // ValidateSourceTargetTypeMatch is dropped.
            var mismatchErrorInfo = ValidateSourceTargetTypeMatch(rightOperand,sourceResult,leftOperand,  targetResult,props);

            if (mismatchErrorInfo != null && mismatchErrorInfo.ErrorLevel == ErrorLevel.Critical)
            {
                result.Add(mismatchErrorInfo);
            }

            // The error is added if the Operator property is missing, or if both sides are Boolean
            // and the operator is anything but "+". For example, Boolean "+" Boolean passes, while
            // Boolean "-" Boolean fails. Short-circuiting keeps value from being read when the
            // lookup fails.
            if(!props.PropertyValues.TryGetValue("Operator",out PropertyInfo value)|| (sourceResult.PrimitiveType == PrimitiveType.Boolean && targetResult.PrimitiveType == PrimitiveType.Boolean && value.Value?.ToString()!="+"))
                result.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_RIGHTOPERATORTYPE"
                });
            // From this point the result is always a list, possibly empty, rather than null.
            return result;
        }


        /// <summary>
        /// Validates the search string array condition1 1.
        /// </summary>
        /// <param name="props">The props.</param>
        /// <returns>Task&lt;System.Object&gt;.</returns>
        public static async Task<object> ValidateSearchStringOperand(FunctionParameter props)
        {
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock scriptBlock))
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };

            var error = ValidateObjectProperty(scriptBlock);
            if (error != null && error.ErrorLevel == ErrorLevel.Critical)
            {
                return error;
            }

            // With no Operator set there is nothing to compare the operand type against, so the
            // operand passes.
            if (!props.PropertyValues.TryGetPropertyValue("Operator", out string name))
            {
                return null;
            }

            if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid screenId)) return null;

            var result = await GetScriptBlockTypeWithErrorInfoAsync(scriptBlock, props, screenId).ConfigureAwait(false);

            if (result.ErrorInfo !=null && result.ErrorInfo.ErrorLevel == ErrorLevel.Critical)
            {
                return result.ErrorInfo;
            }

            // An unresolved (Void) type without a Critical error is accepted here, unlike in
            // ValidateSearchStringArraySource.
            if (result.PrimitiveType == PrimitiveType.Void) return null;

            // For "~", every resolved type except Boolean passes, and a Boolean operand is
            // rejected with "Number" as the expected-type parameter. For example, a String or
            // Number operand returns null here.
            if (name == "~")
            {
                if (result.PrimitiveType != PrimitiveType.Boolean) return null;

                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
                    Metadata = new Dictionary<string, object>() { { "Parameters", "Number" } }

                };
            }
            // For every other operator the operand must resolve to String, and the error names
            // String through the enum's own name.
            if (result.PrimitiveType != PrimitiveType.String)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
                    Metadata = new Dictionary<string, object>() { { "Parameters", PrimitiveType.String.ToString() } }

                };
            }

            return null;
        }


        /// <summary>
        /// Validates the search string array source 1.
        /// </summary>
        /// <param name="props">The props.</param>
        /// <returns>Task&lt;System.Object&gt;.</returns>
        public static async Task<object> ValidateSearchStringArraySource(FunctionParameter props)
        {
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock scriptBlock))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };
            }

            var error = ValidateObjectProperty(scriptBlock);
            if (error != null && error.ErrorLevel == ErrorLevel.Critical)
            {
                return error;
            }

            if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid screenId)) return null;

            var result = await GetScriptBlockTypeWithErrorInfoAsync(scriptBlock, props, screenId).ConfigureAwait(false);

            if (result.ErrorInfo !=null && result.ErrorInfo.ErrorLevel == ErrorLevel.Critical)
            {
                return result.ErrorInfo;
            }

            // An array source must have a known type, so an unresolved Void type is itself an
            // error here.
            if (result.PrimitiveType == PrimitiveType.Void)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NONETYPE_NOTALLOWED"
                };

            }

            // Any non-Array type is rejected, with the error parameter taken from
            // VariableTypes.Text rather than from PrimitiveType.
            if (result.PrimitiveType!=PrimitiveType.Array)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
                    Metadata = new Dictionary<string, object>() { { "Parameters", VariableTypes.Text.ToString() } }

                };

            }

            // Only an operand that resolves to an Array reaches this read/write property check,
            // and its result becomes the validator's result.
            return ValidateReadWritePropertyForTarget(scriptBlock);
        }


        /// <summary>
        /// Validates the array source block.
        /// </summary>
        /// <param name="props">The props.</param>
        /// <returns>Task&lt;System.Object&gt;.</returns>
        public static async Task<object> ValidateArraySource(FunctionParameter props)
        {
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock scriptBlock))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };
            }

            // The checks run in a fixed order and each one stops at its first Critical error. A
            // non-Critical result is overwritten by the next check and never reported.
            var error = ValidateObjectProperty(scriptBlock);
            if (error != null && error.ErrorLevel == ErrorLevel.Critical)
            {
                return error;
            }

            // The block-kind and bound-property checks run before the ScreenId lookup, so they
            // apply even when the screen is unknown.
            error = await ValidateSearchStringArrayTypeAsync(props, scriptBlock).ConfigureAwait(false);
            if (error != null && error.ErrorLevel == ErrorLevel.Critical)
            {
                return error;
            }

            error = ValidateReadOnlyPropertyForSource(scriptBlock);
            if (error != null && error.ErrorLevel == ErrorLevel.Critical)
            {
                return error;
            }

            // Only the final block-type check depends on the screen; without a ScreenId the source
            // passes once the earlier checks have passed.
            if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid screenId)) return null;

            return await ValidateBlockTypeAsync(props, scriptBlock, screenId).ConfigureAwait(false);
        }


        /// <summary>
        /// Validates that the bound variable has writable array properties.
        /// </summary>
        /// <param name="props">The props.</param>
        /// <param name="scriptBlock">The script block.</param>
        /// <returns>Task&lt;ErrorInfo&gt;.</returns>
        private static async Task<ErrorInfo> ValidateSearchStringArrayTypeAsync(FunctionParameter props, ScriptBlock scriptBlock)
        {
            // Only Variable and LocalVariable blocks, matched case-insensitively, can serve here;
            // any other block kind is rejected outright.
            if (!scriptBlock.ScriptTypeName.Equals("Variable", StringComparison.OrdinalIgnoreCase) &&
                !scriptBlock.ScriptTypeName.Equals("LocalVariable", StringComparison.OrdinalIgnoreCase))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Critical,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_CHILDBLOCK"
                };
            }

            // A missing, undefined or unbound value, or a source without an ObjectId, leaves
            // nothing to inspect, so the block passes this check.
            if (!scriptBlock.TryGetValue("Value", out BindingValue bindingValue)) return null;

            if (bindingValue.IsUndefined) return null;

            // The out flag from TryGetPrimarySource is discarded; only the returned source matters
            // here.
            var source = BindingValidationHelper.TryGetPrimarySource(bindingValue, out bool _);
            if (source == null || !source.ObjectId.HasValue) return null;

            // The properties are fetched through the validation context's cache using the bound
            // source's own ObjectType, ObjectId and ScreenId, not the ScreenId from the validated
            // block's values.
            var properties = await props.ValidationContext.Cache
                .GetPropertiesAsync(source.ObjectType, source.ObjectId.Value, source.ScreenId)
                .ConfigureAwait(false);

            return ValidateArrayVariableProperties(properties);
        }


        /// <summary>
        /// Validates the search string array with show position text 1.
        /// </summary>
        /// <param name="props">The props.</param>
        /// <returns>Task&lt;System.Object&gt;.</returns>
        public static async Task<object> ValidateSearchResultType(FunctionParameter props)
        {
            // Any exception thrown by the lookups or the type resolution is caught and turned into
            // null, so a failure inside this validator lets the operand pass.
            try
            {

                var propertyName = props.PropertyToBeValidated.PropertyFullName;
                if (!props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock scriptBlock))
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Critical,
                        ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                    };
                }

                
                var error = ValidateObjectProperty(scriptBlock);
                if (error != null && error.ErrorLevel == ErrorLevel.Critical)
                {
                    return error;
                }
     
                if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid screenId)) return null;



                var result = await GetScriptBlockTypeWithErrorInfoAsync(scriptBlock, props, screenId).ConfigureAwait(false);

                if (result.ErrorInfo !=null && result.ErrorInfo.ErrorLevel == ErrorLevel.Critical)
                {
                    return result.ErrorInfo;
                }

                // An unresolved Void type without a Critical error is accepted, as in
                // ValidateSearchStringOperand.
                if (result.PrimitiveType == PrimitiveType.Void)
                {
                    return null;

                }

                // Both MultipleValue and Text are accepted, but the error message names only
                // MultipleValue as the expected type.
                if (result.PrimitiveType != PrimitiveType.MultipleValue && result.PrimitiveType !=PrimitiveType.Text)
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Critical,
                        ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
                        Metadata = new Dictionary<string, object>() { { "Parameters", PrimitiveType.MultipleValue.ToString() } }

                    };

                }


                return null;
            }
            catch (Exception)
            {
                return  null;
            }
        }
    }
}
