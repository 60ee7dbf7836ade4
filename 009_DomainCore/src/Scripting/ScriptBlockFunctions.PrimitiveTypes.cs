/*
 * Build-time checks for script blocks, each returning null when nothing is wrong, an ErrorInfo
 * identified by a message key, or, for binding-value checks, a list of ErrorInfo. The public
 * checks take a FunctionParameter that carries arguments, property values and a ValidationContext.
 * That context's Cache loads the property collection of a bound object by object type, object id
 * and screen id. Most checks follow the same path: resolve the primary binding source behind a
 * script block, load that object's properties, then compare types, primitive flags or color
 * settings. Within a check, an Error-level result from an earlier step is returned at once and the
 * later steps do not run.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.CodeGeneration;
using Domain.Core.BindingSystem;
using Domain.Core.ValidationSystem;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Domain.Core.Scripting
{
    public static partial class ScriptBlockFunctions
    {
        #region Validation Function
        /// <summary>
        /// Args[0] is the expected type name and any further arguments are extra accepted names.
        /// With Args ["a", "b"], a resolved type named "A" passes through the case-insensitive
        /// first comparison. A type named "B" fails that comparison and also fails the later
        /// Contains check, which uses default object equality and so matches strings
        /// case-sensitively. With no arguments, nothing is checked.
        /// </summary>
        public static async Task<ErrorInfo> ValidatePrimitiveType(FunctionParameter props, ScriptBlock scriptBlock, Guid screenId)
        {
            if (props.Args == null || props.Args.Length == 0)
            {
                return null;
            }

            string expectedTypeString = props.Args[0].ToString();

            IEnumerable<object> args = null;
            if (props.Args.Length > 1)
            {
                args = props.Args.Skip(1);
            }

            var typeInfo = await GetScriptBlockTypeWithErrorInfoAsync(scriptBlock: scriptBlock,
                props: props, screenId: screenId).ConfigureAwait(false);

            // Only an Error-level result from the type lookup stops here; warnings fall through to
            // the type comparison.
            if (typeInfo?.ErrorInfo?.ErrorLevel == ErrorLevel.Error)
            {
                return typeInfo.ErrorInfo;
            }

            // An undefined resolved type cannot be judged, so it is accepted rather than reported
            // as a mismatch.
            if (typeInfo.PrimitiveType == PrimitiveType.Undefined || expectedTypeString == null)
            {
                return null;
            }

            if (typeInfo.PrimitiveType.ToString().Equals(expectedTypeString, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (args != null && args.Contains(typeInfo.PrimitiveType.ToString()))
            {
                return null;
            }

            // The expected type name is passed in Metadata under "Parameters" so the message can
            // show it.
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
                Metadata = new Dictionary<string, object>
                {
                    { "Parameters", expectedTypeString},
                }
            };
        }

        /// <summary>
        /// Resolves the object bound to the block's value and reads the type of that object's
        /// property named objectPropertyName. An empty TypeValidationResult means the type could
        /// not be determined. A missing IsPrimitiveType flag yields the Any type, and a missing
        /// object in the cache throws instead of returning an error.
        /// </summary>
        private static async Task<TypeValidationResult> ValidatePropertyInfoType(
            ScriptBlock scriptBlock,
            FunctionParameter props,
            string objectPropertyName)
        {
            // The key holding the block's binding is derived from its ScriptTypeName, so blocks of
            // different script types read different keys.
            var scriptTypeName = CodeGeneratorHelper.GetValueBlockSourcePropertyName(scriptBlock.ScriptTypeName);

            if (!scriptBlock.TryGetValue(scriptTypeName, out BindingValue value) || value.IsUndefined)
            {
                return new TypeValidationResult();
            }

            var primarySource = BindingValidationHelper.TryGetPrimarySource(value,out _);

            if (primarySource == null || primarySource.ObjectId == null)
            {
                return new TypeValidationResult();
            }

            var propCollection = await props.ValidationContext.Cache
                                .GetPropertiesAsync(primarySource.ObjectType, primarySource.ObjectId.Value, primarySource.ScreenId)
                                .ConfigureAwait(false);

            if (propCollection == null)
            {
                throw new ObjectNotFoundException(primarySource.ObjectId.Value, primarySource.ObjectType);
            }

            // This check runs before the SubType lookup, so objects without the flag get Any even
            // when SubType is absent.
            if (!propCollection.TryGetPropertyValue<bool>("IsPrimitiveType", out var isPrimitiveType))
            {
                return new TypeValidationResult(VariableTypes.Any.ToString());
            }

            if (!props.PropertyValues.TryGetPropertyValue<string>("SubType", out var subType))
            {
                return new TypeValidationResult();
            }

            // Non-primitive sources are allowed only for the "ChangeArray" and
            // "FindStringAndSetIndexTo" subtypes; every other subtype gets an error here.
            if (!isPrimitiveType && subType != "ChangeArray" && subType != "FindStringAndSetIndexTo")
            {
                return new TypeValidationResult(errorInfo: new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NONETYPE_NOTALLOWED",
                });
            }

            // A "Quality" source takes its type from the Quality property's Type text, parsed as a
            // PrimitiveType name. Any other source reads a variable-type string and maps it to a
            // PrimitiveType.
            if (primarySource.PropertyFullName != "Quality")
            {
                if (!propCollection.TryGetPropertyValue<string>(objectPropertyName, out var valueBlockType))
                {
                    return new TypeValidationResult();
                }
                var primitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(valueBlockType);
                return new TypeValidationResult(valueBlockType, primitiveType);
            }
            else
            {
                if (!propCollection.TryGetValue("Quality", out var property))
                {
                    return new TypeValidationResult();
                }
                // Type text that is not a PrimitiveType name is an invalid state and throws rather
                // than returning a build error.
                if (!property.Type.TryParseToEnum<PrimitiveType>(out var primitiveType))
                {
                    throw new InvalidOperationException("Not able to convert to Primitive Type");
                }

                return new TypeValidationResult(property.Type, primitiveType);
            }
        }

        /// <summary>
        /// The source block is stored under the validated property's full name and the target block
        /// under "Target". The return type is object because the result can be a single ErrorInfo,
        /// a List of ErrorInfo, or null.
        /// </summary>
        public static async Task<object> ToBindingValueTypeValidation(FunctionParameter props)
        {
            var sourcePropertyName = props.PropertyToBeValidated.PropertyFullName;

            if (!props.PropertyValues.TryGetPropertyValue<ScriptBlock>(sourcePropertyName, out var source)
                || !props.PropertyValues.TryGetPropertyValue<ScriptBlock>("Target", out var target))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };
            }

            // The array and object-property checks short-circuit on Error. Their non-Error results
            // are discarded and not added to the returned list.
            var arrayValidationResult = await ValidateArraySourceAsync(props, source).ConfigureAwait(false);

            if (arrayValidationResult?.ErrorLevel == ErrorLevel.Error)
            {
                return arrayValidationResult;
            }

            var propertyObjectExist = ValidateObjectProperty(source);

            if (propertyObjectExist?.ErrorLevel == ErrorLevel.Error)
            {
                return propertyObjectExist;
            }

            var validationErrorMessages = new List<ErrorInfo>();
            // Without a ScreenId the struct and type mismatch checks cannot run, so the method
            // reports no error at all.
            if (!props.PropertyValues.TryGetPropertyValue("ScreenId", out Guid screenId))
            {
                return null;
            }

            var structMismatchInfo = await ValidateStructTypeMismatchAsync(
                props: props,
                scriptBlock: source,
                targetScriptBlock: target,
                screenId).ConfigureAwait(false);

            // Unlike the earlier checks, any non-null result is collected whatever its level. Both
            // mismatch checks always run, so the list can hold up to two entries.
            if (structMismatchInfo != null)
            {
                validationErrorMessages.Add(structMismatchInfo);
            }

            var typeMismatchInfo = await ValidateTargetAndSourceTypeMismatchAsync(
                props: props,
                targetScriptBlock: target,
                sourceScriptBlock: source,
                screenId).ConfigureAwait(false);

            if (typeMismatchInfo != null)
            {
                validationErrorMessages.Add(typeMismatchInfo);
            }

            return validationErrorMessages.Any() ? validationErrorMessages : null;
        }

        /// <summary>
        /// The connected block is read under the validated property's name. A non-Error result from
        /// the array check is dropped, and the read/write check's result is what gets returned.
        /// </summary>
        public static async Task<object> ValidateArrayOperatorArrayType(FunctionParameter props)
        {
            if (!props.PropertyValues.TryGetPropertyValue<ScriptBlock>(props.PropertyToBeValidated.PropertyFullName,
                out var target))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD"
                };
            }

            var arrayMismatchInfo = await ValidateArrayOperatorArrayTypeAsync(props, target).ConfigureAwait(false);

            if (arrayMismatchInfo?.ErrorLevel == ErrorLevel.Error)
            {
                return arrayMismatchInfo;
            }

            var propertyErrorInfo = ValidateReadWritePropertyForTarget(target);

            return propertyErrorInfo;
        }

        /// <summary>
        /// ValidateColorProperty also returns Color2's primary source. When Color2 is not bound to
        /// an object there is nothing more to compare.
        /// </summary>
        public static async Task<object> ValidateColor(FunctionParameter props)
        {
            var colorError = ValidateColorProperty(props, out var color2PrimarySource);

            if (colorError?.ErrorLevel == ErrorLevel.Error)
            {
                return colorError;
            }

            if (color2PrimarySource == null || color2PrimarySource.ObjectId == null)
            {
                return null;
            }

            // Both index-enabled flags must be present and equal. For example, Color1 true and
            // Color2 false fails here, before the cache lookup.
            if (!props.PropertyValues.TryGetPropertyValue<bool>("Color1.ColorIndexEnabled", out var isColor1IndexEnabled)
                || !props.PropertyValues.TryGetPropertyValue<bool>("Color2.ColorIndexEnabled", out var isColor2IndexEnabled)
                || isColor1IndexEnabled != isColor2IndexEnabled)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_COLORVALUETYPENOTMATCH"
                };
            }

            var propCollection = await props.ValidationContext.Cache
                                .GetPropertiesAsync(color2PrimarySource.ObjectType, color2PrimarySource.ObjectId.Value, color2PrimarySource.ScreenId)
                                .ConfigureAwait(false);

            if (propCollection == null)
            {
                throw new ObjectNotFoundException(color2PrimarySource.ObjectId.Value, color2PrimarySource.ObjectType);
            }

            // Keys are built from the bound property's name. For a source property "Background",
            // this reads "Background.Type" and then "Background.Color.ColorIndexEnabled".
            if (!propCollection.TryGetPropertyValue<int>($"{color2PrimarySource.PropertyFullName}.Type", out var brushType)
                || brushType != (int)BrushType.Solid)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_BRUSHPROPERTYTYPENOTSOLID"
                };
            }
            else
            {
                // Only a Solid brush reaches this check, and its color's index mode must match
                // Color1's.
                if (!propCollection.TryGetPropertyValue<bool>($"{color2PrimarySource.PropertyFullName}.Color.ColorIndexEnabled",
                    out var isBoundColorIndexEnabled)
                    || isBoundColorIndexEnabled != isColor1IndexEnabled)
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Error,
                        ErrorMessageKey = "BUILD_ERROR_MESSAGE_COLORPROPERTYTYPENOTMATCH"
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the default tuple, with both items null, when the block has no defined Value
        /// binding or its source has no object id. A non-null source can still come with a null
        /// collection, so callers must check both.
        /// </summary>
        private static async Task<(BindingSource primarySource, PropertyInfoCollection properties)> GetPropertyInfoCollection(PropertyObject scriptBlock, FunctionParameter props)
        {
            if (!scriptBlock.TryGetValue("Value", out BindingValue bindingValue)
               && !scriptBlock.TryGetValue("Value", out bindingValue))
            {
                return default;
            }

            if (bindingValue.IsUndefined)
            {
                return default;
            }

            var primarySource = BindingValidationHelper.TryGetPrimarySource(bindingValue, out _);

            if (primarySource == null || primarySource.ObjectId == null)
            {
                return default;
            }

            var propCollection = await props.ValidationContext.Cache
                .GetPropertiesAsync(primarySource.ObjectType, primarySource.ObjectId.Value, primarySource.ScreenId)
                .ConfigureAwait(false);

            return (primarySource, propCollection);
        }
        #endregion
    }
}
