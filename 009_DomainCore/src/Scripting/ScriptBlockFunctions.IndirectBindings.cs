/*
 * Validates indirect bindings and array-index expressions in script blocks, and works out the
 * primitive type that a value block produces. Binding-source checks go through every source of a
 * BindingValue except the primary one. They reject unsupported object types or a missing property,
 * then look up each source's type and add any mismatch to a shared error list. Script-node checks
 * flag boolean, character and string literals used as an indirect element, and flag local-variable
 * expressions that contain non-local member accesses. The type helpers resolve two operand
 * scripts, or a variable's declared type, into a TypeValidationResult; a value that can't be
 * resolved comes back as NONETYPE with no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Bellero.Shared.Extensions;

namespace Domain.Core.Scripting
{
    public static partial class ScriptBlockFunctions
    {
        /// <summary>
        /// ObjectType member names kept as strings via nameof, so entries can be compared against
        /// type names held as text rather than enum values.
        /// </summary>
        private static readonly IList<string> UnsupportedTouchTriggerObjectList = new List<string>()
        {
            nameof(ObjectType.AlarmSummary),
            nameof(ObjectType.IngredientViewer),
            nameof(ObjectType.PictureDisplay),
            nameof(ObjectType.WebBrowser),
            nameof(ObjectType.HardwareConfiguration),
            nameof(ObjectType.GroupObject),
            nameof(ObjectType.FileManager),
            nameof(ObjectType.ContentDisplay),
            nameof(ObjectType.SlideContentDisplay),
            nameof(ObjectType.UniformGrid),
            nameof(ObjectType.StackPanel),
            nameof(ObjectType.DockPanel),
            nameof(ObjectType.ScrollGrid),
            nameof(ObjectType.Grid),
            nameof(ObjectType.Canvas),
            nameof(ObjectType.ZoomCanvas),
            nameof(ObjectType.ScrollCanvas)
        };

        /// <summary>
        /// Binding sources outside the primary one must have one of these object types;
        /// GetIndividualBindingSourceError rejects a source of any other type with
        /// INVALID_INDIRECT_ELEMENT_TYPE.
        /// </summary>
        private static readonly HashSet<ObjectType> ArrayIndirectIndexSupportedTypes = new HashSet<ObjectType>()
        {
            ObjectType.GlobalVariable,
            ObjectType.LocalVariable,
            ObjectType.Symbol,
            ObjectType.Recipe,
            ObjectType.RecipeLocalVariable,
            ObjectType.Tag
        };

        /// <summary>
        /// The result is typed object because it has two shapes. It is a single ErrorInfo for the
        /// first unsupported type or missing property, or otherwise a List&lt;ErrorInfo&gt; of
        /// type-mismatch errors. That list is empty when every source passes or when the primary
        /// source is the only one.
        /// </summary>
        private static async Task<object> GetIndividualBindingSourceError(
            FunctionParameter props,
            BindingValue bindingValue,
            BindingSource primaryBindingSource)
        {
            // Capacity counts every source, including the primary one that is filtered out, so it
            // is only an upper bound.
            var errorInfos = new List<ErrorInfo>(bindingValue.BindingSources.Count);
            // Sources other than the primary one are validated here; the primary source is
            // excluded by a != comparison against the passed instance.
            var bindingSourcesToValidate = bindingValue
                .BindingSources
                .Where(source => source != primaryBindingSource);
            
            foreach (var bindingSource in bindingSourcesToValidate)
            {
                // Returning here stops at the first bad source and drops any mismatch errors
                // already gathered in errorInfos for earlier sources.
                if (!ArrayIndirectIndexSupportedTypes.Contains(bindingSource.ObjectType))
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Info,
                        ErrorMessageKey = nameof(LocalizationKeys.BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE),
                        Metadata = new Dictionary<string, object>
                        {
                            {
                                "Parameters", new List<string> { PrimitiveValueConverter.ConvertToString(bindingSource.ObjectType), bindingSource.ObjectFullName }
                            }
                        }
                    };
                }

                // Global and local variables may be bound as a whole without a property, but any
                // other supported type must name one. For example, a Tag source with an empty
                // PropertyFullName yields NO_PROPERTY.
                if (string.IsNullOrEmpty(bindingSource.PropertyFullName) &&
                    bindingSource.ObjectType != ObjectType.GlobalVariable &&
                    bindingSource.ObjectType != ObjectType.LocalVariable)
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Info,
                        ErrorMessageKey = nameof(LocalizationKeys.BUILD_ERROR_MESSAGE_NO_PROPERTY)
                    };
                }

                // Adds at most one error for this source; the shared list collects results across
                // the loop.
                await UpdateArrayIndirectIndexTypeMismatchError(props, bindingSource, bindingValue, errorInfos).ConfigureAwait(false);
            }
            return errorInfos;
        }
        
        /// <summary>
        /// Try-style check over the whole flattened subtree. It returns true with one error per
        /// boolean, character or string literal found anywhere in it, and false with null errors
        /// when there are none.
        /// </summary>
        private static bool ValidateIndirectElement(ScriptNode scriptNode, out IList<ErrorInfo> errors)
        {
            var constantLiterals = scriptNode.Flatten()
                .Where(x => x is TrueLiteralExpressionNode or FalseLiteralExpressionNode or CharacterLiteralExpressionNode or StringLiteralExpressionNode)
                .ToList();
            
            if (constantLiterals.Any())
            {
                var invalidIndirectElementError =  new List<ErrorInfo>(constantLiterals.Count);
                // Character literals are reported under the STRING type. For example, an
                // expression holding true and 'x' produces two errors, one with BOOLEAN and one
                // with STRING, each also showing the literal's text.
                invalidIndirectElementError.AddRange(constantLiterals.Select(item => new
                    {
                        item,
                        itemType = item is TrueLiteralExpressionNode or FalseLiteralExpressionNode ?
                            PrimitiveType.BOOLEAN.ToString() :
                            PrimitiveType.STRING.ToString()
                    }).Select(a => new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Info,
                        ErrorMessageKey = nameof(LocalizationKeys.BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE),
                        Metadata = new Dictionary<string, object>
                        {
                            {
                                "Parameters", new List<string> { a.itemType, a.item.ToString() }
                            }
                        }
                    }));
                errors = invalidIndirectElementError;
                return true;
            }

            errors = null;
            return false;
        }

        /// <summary>
        /// Immutable result of a type lookup; with all constructor defaults it carries no name,
        /// Undefined type and no error.
        /// </summary>
        private sealed class TypeValidationResult
        {
            internal TypeValidationResult(string displayName = null, PrimitiveType primitiveType = PrimitiveType.Undefined, ErrorInfo errorInfo = null)
            {
                DisplayName = displayName;
                PrimitiveType = primitiveType;
                ErrorInfo = errorInfo;
            }

            internal string DisplayName { get; }
            internal PrimitiveType PrimitiveType { get; }
            internal ErrorInfo ErrorInfo { get; }
        }
        
        /// <summary>
        /// Gets the source's primitive type and type name from the validation cache using the
        /// binding type. A type outside the supported numeric indexing types adds
        /// NONETYPE_NOTALLOWED when it is NONETYPE, or otherwise a mismatch error naming the type
        /// and the bound member.
        /// </summary>
        private static async Task UpdateArrayIndirectIndexTypeMismatchError(
            FunctionParameter props,
            BindingSource source,
            BindingValue variableValue,
            List<ErrorInfo> errorInfos)
        {
            var (primitiveType, dataTypeName) = await ExpressionHelper.GetTypeFromBindingSource(props.ValidationContext.Cache, source, variableValue.BindingType).ConfigureAwait(false);
            if (!ExpressionHelper.GetSupportedNumericTypeForIndexing().Contains(primitiveType))
            {
                // Object name joined with the property name so the message points at the exact
                // bound member.
                var fullName = source.ObjectFullName.AppendPropertyName(source.PropertyFullName);
                if (primitiveType == PrimitiveType.NONETYPE)
                {
                    errorInfos.Add(new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Info,
                        ErrorMessageKey = nameof(LocalizationKeys.BUILD_ERROR_MESSAGE_NONETYPE_NOTALLOWED)
                    });
                }
                else
                {
                    errorInfos.Add(new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Info,
                        ErrorMessageKey = nameof(LocalizationKeys.BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE),
                        Metadata = new Dictionary<string, object>
                        {
                            {
                                "Parameters", new List<string> { dataTypeName, fullName }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Each early exit returns NONETYPE. This happens when either operand property has no
        /// script, or when either side resolves to NONETYPE. An Info-level error on either side is
        /// passed on as the result's error. The source operand is fully resolved before the target
        /// script's type is requested, so a failing source means the target is never typed.
        /// </summary>
        private static async Task<TypeValidationResult> GetSourceValueBlockType(
            IScriptService scriptService,
            ScriptBlock scriptBlock,
            string leftOperandProperty,
            string rightOperandProperty,
            FunctionParameter props,
            Guid screenId)
        {
            var sourceScript = await scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, leftOperandProperty).ConfigureAwait(false);
            if (sourceScript == null)
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }

            var targetScript = await scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, rightOperandProperty).ConfigureAwait(false);
            if (targetScript == null)
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }

            var sourceResult = await GetScriptBlockTypeWithErrorInfoAsync(sourceScript, props, screenId).ConfigureAwait(false);
            // Only Info-level errors end the lookup here; a source error of any other level is
            // ignored and the source's type is used.
            if (sourceResult.ErrorInfo is { ErrorLevel: ErrorLevel.Info })
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, sourceResult.ErrorInfo);
            }

            if (sourceResult.PrimitiveType == PrimitiveType.NONETYPE)
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }
            
            var targetResult = await GetScriptBlockTypeWithErrorInfoAsync(targetScript, props, screenId).ConfigureAwait(false);
            if (targetResult.ErrorInfo is { ErrorLevel: ErrorLevel.Info })
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, targetResult.ErrorInfo);
            }
            
            if (targetResult.PrimitiveType == PrimitiveType.NONETYPE)
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }
            
            // A source/target mismatch does not stop the result: the error is returned alongside
            // the determined type.
            var error = ValidateSourceTargetTypeMatch(sourceScript, sourceResult, targetScript, targetResult, props);
            var determinedPrimitiveType = sourceResult.PrimitiveType;
            // The result takes whichever type has the larger PrimitiveType enum value, so that
            // enum's member order decides the outcome; the display name always comes from the
            // source.
            if (targetResult.PrimitiveType > sourceResult.PrimitiveType)
            {
                determinedPrimitiveType = targetResult.PrimitiveType;
            }

            return new TypeValidationResult(sourceResult.DisplayName, determinedPrimitiveType, error);
        }

        /// <summary>
        /// Resolves the type of the variable bound through the block's source property by reading
        /// the bound object's properties from the validation cache.
        /// </summary>
        private static async Task<TypeValidationResult> GetGlobalVariableBlockType(ScriptBlock scriptBlock, FunctionParameter props, string objectPropertyName)
        {
            var scriptBlockSourcePropertyName = CodeGeneratorHelper.GetValueBlockSourcePropertyName(scriptBlock.ScriptTypeName);
            if (!scriptBlock.TryGetValue(scriptBlockSourcePropertyName, out BindingValue dataBindingValue) || dataBindingValue.IsUndefined)
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }

            // The extra out flag from TryGetPrimarySource is not needed here; only the source
            // itself matters.
            var primaryBindingSource = BindingValidationHelper.TryGetPrimarySource(dataBindingValue, out bool _);
            if (primaryBindingSource?.ObjectId == null)
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }
            
            var objectPropertyValue = await props.ValidationContext.Cache.GetPropertiesAsync(primaryBindingSource.ObjectType, primaryBindingSource.ObjectId.Value,
                    primaryBindingSource.ScreenId)
                .ConfigureAwait(false);
            if (objectPropertyValue == null)
            {
                // Unlike the other unresolved cases, which return NONETYPE, a bound object missing
                // from the cache is treated as exceptional.
                throw new ObjectNotFoundException(primaryBindingSource.ObjectId.Value, primaryBindingSource.ObjectType);
            }
           
            if (string.IsNullOrEmpty(primaryBindingSource.PropertyFullName))
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }

            // A binding to the variable's "Value" takes its type from the objectPropertyName
            // property, read as a variable-type string and mapped by PropertyTypeMapper; that
            // string also becomes the display name.
            if (primaryBindingSource.PropertyFullName == "Value")
            {
                if (!objectPropertyValue.TryGetPropertyValue<string>(objectPropertyName, out var variableType))
                {
                    return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
                }
                var primitiveTypeInner = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(variableType);
                return new TypeValidationResult(variableType, primitiveTypeInner, null);
            }

            // For any other bound property, the property's own metadata gives the type name, which
            // must parse as a PrimitiveType.
            if (!objectPropertyValue.TryGetValue(primaryBindingSource.PropertyFullName ?? objectPropertyName,
                    out var valuePropertyInfo))
            {
                return new TypeValidationResult(null, PrimitiveType.NONETYPE, null);
            }
            // A type name that is not a PrimitiveType member is reported by throwing, not as a
            // validation error.
            if (!valuePropertyInfo.Type.TryParseToEnum(out PrimitiveType primitiveType))
            {
                throw new InvalidOperationException("Not able to convert to Primitive Type");
            }
            return new TypeValidationResult(valuePropertyInfo.Type, primitiveType, null);
        }

        /// <summary>
        /// Recursive, case-insensitive check. A node whose expression starts with "$Local" needs
        /// every member access in its subtree to start with "$Local" too; otherwise it yields an
        /// error naming LocalVariable and the node's expression. Other nodes pass the check to
        /// their children depth-first and return the first error found, or null when none is found.
        /// </summary>
        private static ErrorInfo ValidateForLocalVariableIndex(ScriptNode scriptNode)
        {
            if (scriptNode.Expression?.StartsWith("$Local", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                if (!scriptNode.Flatten().OfType<SimpleMemberAccessExpressionNode>().ToList().All(a =>
                    a.Expression?.StartsWith("$Local", StringComparison.InvariantCultureIgnoreCase) == true))
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Info,
                        ErrorMessageKey = nameof(LocalizationKeys.BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE),
                        Metadata = new Dictionary<string, object>
                        {
                            {
                                "Parameters", new List<string> { ObjectType.LocalVariable.ToString(), scriptNode.Expression }
                            }
                        }
                    };
                }
            }
            else
            {
                foreach (var childNode in scriptNode.Children)
                {
                    // Children that are not ScriptNode instances are skipped and never checked.
                    if (childNode is ScriptNode child)
                    {
                        var childError = ValidateForLocalVariableIndex(child);
                        if (childError != null)
                        {
                            return childError;
                        }
                    }
                }
            }
            return null;
        }
    }
}
