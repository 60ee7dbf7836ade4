/*
 * Supplies the validation and predicate functions that a screen designer's property rules call by
 * attribute. Each function receives a FunctionParameter that carries the validated property, the
 * sibling property values, a binding validation result and a validation context for services,
 * cache and store. Results are either plain predicate values (usually booleans), null when nothing
 * is wrong, or ErrorInfo objects built through props.CreateError with a message key, a level and
 * format arguments. Several checks share private helpers: parent layout parsing, click trigger
 * type mapping, digit limits per number format, header and footer values, and the range-state
 * binding test. Checks that scan navigation folders compare computed heights against one shared
 * scroll threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Helpers;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Modules.ScreenDesign;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.ScreenDesign.System.Enums;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Domain.Core.Widgets;
using Objects = Domain.Core.Widgets;
using StringExtensions = Bellero.Shared.Extensions.StringExtensions;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// The custom functions for screen validation.
    /// </summary>
    [CustomFunctionProvider(false)]
    internal static class ScreenFunctions
    {
        /// <summary>
        /// Largest width or height, in pixels, that ValidateImageResolution accepts; it is also
        /// passed twice as the message arguments.
        /// </summary>
        private const int MaxImageResolutionLimit = 3000;
        /// <summary>
        /// Upper bound shared by the left-navigation and icon-navigation checks; a folder whose
        /// computed scroll height is greater than this is reported, and the value itself is the
        /// first message argument.
        /// </summary>
        private const int ScrollHeightThreshold = 5000;

        /// <summary>
        /// Equal to 1024 * 1024 bytes; ValidateImageSize accepts a size exactly equal to it and
        /// rejects anything larger.
        /// </summary>
        public const int TargetImageSizeMax = 1048576; // 1 MB

        /// <summary>
        /// Built once when the class is first used; lookups use ordinal, case-sensitive comparison,
        /// so a type name must match the nameof spelling exactly.
        /// </summary>
        private static readonly HashSet<string> PrimitiveObjectTypes = GetPrimitiveObjectTypes();

        /// <summary>
        /// Reads the "IsRootLayout" flag from the parameter, giving false when it is absent;
        /// CanChangeDimension also calls it and casts the boxed result to bool.
        /// </summary>
        [Function]
        public static object IsRootLayout(FunctionParameter props)
        {
            return props.GetValueOrDefault("IsRootLayout", false);
        }

        /// <summary>
        /// Private companion to IsRootLayout with the same false default, used only by
        /// CanChangeDimension.
        /// </summary>
        private static object IsRootContent(FunctionParameter props)
        {
            return props.GetValueOrDefault("IsRootContent", false);
        }

        /// <summary>
        /// True for canvas-like parents (Canvas, Canvas2, ConnectCanvas, Menu, Popup); a missing or
        /// unparsable parent type yields null from GetParentLayoutType and so false.
        /// </summary>
        [Function]
        public static object IsParentCanvasTypeLayout(FunctionParameter props)
        {
            var layoutType = GetParentLayoutType(props);
            return layoutType.HasValue
                   && layoutType.Value is LayoutType.Canvas or LayoutType.Canvas2 or LayoutType.ConnectCanvas or LayoutType.Menu or LayoutType.Popup;
        }

        /// <summary>
        /// True only when the parent parses as Grid or ExtendedGrid; any other layout or no parent
        /// type gives false.
        /// </summary>
        [Function]
        public static object IsParentGridTypeLayout(FunctionParameter props)
        {
            var layoutType = GetParentLayoutType(props);
            return layoutType.HasValue
                && layoutType.Value is LayoutType.Grid or LayoutType.ExtendedGrid;
        }

        /// <summary>
        /// Same parent lookup as the other layout predicates, matching the single DockPanel layout.
        /// </summary>
        [Function]
        public static object IsParentDockPanelLayout(FunctionParameter props)
        {
            var layoutType = GetParentLayoutType(props);
            return layoutType.HasValue
                && layoutType.Value is LayoutType.DockPanel;
        }

        /// <summary>
        /// Groups UniformGridPanel and StackPanel into one predicate; an absent parent type returns
        /// false.
        /// </summary>
        [Function]
        public static object IsParentStackPanelOrUniformGridPanelLayout(FunctionParameter props)
        {
            var layoutType = GetParentLayoutType(props);
            return layoutType.HasValue
                   && layoutType.Value is LayoutType.UniformGridPanel or LayoutType.StackPanel;
        }

        /// <summary>
        /// Returns the "IsSystem" flag, false when the property is not present.
        /// </summary>
        [Function]
        public static object IsSystemObject(FunctionParameter props)
        {
            return props.GetValueOrDefault("IsSystem", false);
        }

        /// <summary>
        /// A missing "Type" falls back to the empty string, which is not in the set, so the result
        /// is false.
        /// </summary>
        [Function]
        public static object IsPrimitiveObjectType(FunctionParameter props)
        {
            var objectType = props.GetValueOrDefault("Type", string.Empty);
            return PrimitiveObjectTypes.Contains(objectType);
        }

        /// <summary>
        /// Decides whether width and height may be edited: false for a missing or empty type, and
        /// also false for a Canvas or Grid that is a root layout but not root content; every other
        /// combination returns true.
        /// </summary>
        [Function]
        public static object CanChangeDimension(FunctionParameter props)
        {
            var objectType = props.GetValueOrDefault<string>("Type");
            if (string.IsNullOrEmpty(objectType))
            {
                return false;
            }

            // Example: Type "Grid", IsRootLayout true, IsRootContent false gives the inner
            // condition true and the result false; the same Grid with IsRootContent true can
            // change dimension.
            return !(objectType is "Canvas" or "Grid" && (bool)IsRootLayout(props) && !(bool)IsRootContent(props));
        }

        /// <summary>
        /// Only resource values are checked; any other value, including a binding, returns null
        /// with no error.
        /// </summary>
        [Function]
        public static object ValidateImageResolution(FunctionParameter props)
        {
            if (props.PropertyToBeValidated.Value is not ResourceValue resourceValue)
            {
                return null;
            }

            // Both services come from the validation context; the resource provider is chosen by
            // the current store so the resource resolves to a file path for that store.
            var imageValidator = props.ValidationContext.ServiceFactory.GetService<IImageValidator>();

            var resourceProvider = props.ValidationContext.ServiceFactory.GetService<IResourceProviderFactory>().GetProvider(props.ValidationContext.StoreInfo);

            var resourceFilePath = resourceProvider.GetResourcePath(resourceValue);
            // The result is read as a two-element array, width first and height second; a null
            // result means the resolution could not be determined and nothing is reported.
            var imageResolution = imageValidator.GetImageResolution(resourceFilePath);
            if (imageResolution is null)
            {
                return null;
            }

            var width = imageResolution[0];
            var height = imageResolution[1];

            // Either side over the limit fails. Example: 3200 by 1000 gives an error with
            // arguments 3000 and 3000, while 3000 by 3000 passes.
            return width > MaxImageResolutionLimit || height > MaxImageResolutionLimit
                ? props.CreateError("ERROR_OBJECT_IMAGERESOLUTION", ErrorLevel.Error, MaxImageResolutionLimit, MaxImageResolutionLimit)
                : null;
        }

        /// <summary>
        /// Follows the same resource-to-path route as ValidateImageResolution but compares the byte
        /// size instead of the pixel dimensions.
        /// </summary>
        [Function]
        public static object ValidateImageSize(FunctionParameter props)
        {
            if (props.PropertyToBeValidated.Value is not ResourceValue resourceValue)
            {
                return null;
            }

            var imageValidator = props.ValidationContext.ServiceFactory.GetService<IImageValidator>();

            var resourceProvider = props.ValidationContext.ServiceFactory.GetService<IResourceProviderFactory>().GetProvider(props.ValidationContext.StoreInfo);

            var resourceFilePath = resourceProvider.GetResourcePath(resourceValue);
            var size = imageValidator.GetImageSize(resourceFilePath);
            // Sizes up to and including TargetImageSizeMax pass; the error carries no format
            // arguments.
            if (size <= TargetImageSizeMax)
            {
                return null;
            }

            return props.CreateError("WEBGUI_ERROR_FILE_SIZE_EXECEDED", ErrorLevel.Error);
        }

        /// <summary>
        /// Checks that a bound variable is a usable scalar or single-dimension array element. A
        /// missing binding result or primary source, or a source that already has a
        /// PropertyFullName, ends the check with null.
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> AllowOnlySingleDimensionArrayVariables(FunctionParameter props)
        {
            var source = props.BindingValidationResult?.PrimarySource;
            if (source is null)
            {
                return null;
            }

            // skip auto generated PropertyFullName values
            if (!string.IsNullOrEmpty(source.PropertyFullName))
            {
                return null;
            }

            // Looks up type information for the bound variable; the "ParentId" property is read
            // only when that info exists, leaving parentId null otherwise.
            var info = await BindingValidationHelper.GetVariableSourceInfoAsync(source, props.ValidationContext).ConfigureAwait(false);

            Guid? parentId = default;
            info?.Properties.TryGetPropertyValue("ParentId", out parentId);

            // Valid means the info exists, its primitive type is not Any, and it is either
            // single-dimension or has a parent that IsChildOfAnArrayAsync accepts; the parent
            // check is awaited only when the single-dimension test fails.
            var isValid = info is not null
                          && info.PrimitiveType is not PrimitiveType.Any
                          && (info.IsSingleDimension || (parentId.HasValue && await IsChildOfAnArrayAsync(props, source, parentId.Value).ConfigureAwait(false)));

            // An ErrorInfo is returned in both outcomes; a valid binding gets level Info and an
            // invalid one level Error with the same type-mismatch key.
            return props.CreateErrorWithDefaultParams(nameof(ErrorMessages.ERROR_MESSAGE_TYPE_MISMATCH), isValid ? ErrorLevel.Info : ErrorLevel.Error);
        }

        /// <summary>
        /// Only designed variables are checked against their parent; any other object type counts
        /// as a child of an array and returns true.
        /// </summary>
        private static async Task<bool> IsChildOfAnArrayAsync(FunctionParameter props, BindingSource source, Guid parentId)
        {
            if (source.ObjectType is not ObjectType.DesignedVariable)
            {
                return true;
            }

            // Reads the parent's properties from the validation cache; a missing entry returns
            // false, and a missing "IsArray" property leaves isArray at its default false.
            var designedVariableProperties = await props.ValidationContext.Cache.GetPropertiesAsync(source.ObjectType, parentId).ConfigureAwait(false);
            if (designedVariableProperties is null)
            {
                return false;
            }

            designedVariableProperties.TryGetPropertyValue("IsArray", out bool isArray);
            return isArray;
        }

        /// <summary>
        /// Validates the value a click trigger operates on, against the type implied by
        /// ClickTrigger.OperationType.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateClickTriggerSource(FunctionParameter props)
        {
            var operationValueType = GetOperationValueType(props);
            if (props.PropertyToBeValidated.Value is not BindingValue)
            {
                // For a literal value: String accepts anything; Word accepts a value convertible
                // to a number; every other case, including Bit and Any, is an error whose key is
                // ERROR_REQUIRED when the value is empty and ERROR_MESSAGE_INVALID_FORMAT
                // otherwise.
                return operationValueType switch
                        {
                            PrimitiveType.String => null,

                            PrimitiveType.Word when PrimitiveValueConverter.TryConvertToNumber<double>(props.PropertyToBeValidated.Value) is not null => null,

                            _ =>
                                props.CreateError(PrimitiveValueConverter.IsEmpty(props.PropertyToBeValidated.Value) ? nameof(ErrorMessages.ERROR_REQUIRED) : nameof(ErrorMessages.ERROR_MESSAGE_INVALID_FORMAT), ErrorLevel.Error),
                        };
            }

            // A binding whose source type is Any cannot be compared, so it is accepted.
            if (props.BindingValidationResult.SourceType is PrimitiveType.Any)
            {
                return null;
            }

            // The error level comes from the click trigger map for the pair of operation type and
            // source type, and is attached to the type-mismatch message with default parameters.
            var primitiveErrorType = BindingTypeErrorMapCollection.ClickTriggerOperationMap.GetErrorLevel(operationValueType, props.BindingValidationResult.SourceType);
            return props.CreateErrorWithDefaultParams(nameof(ErrorMessages.ERROR_MESSAGE_TYPE_MISMATCH), primitiveErrorType);
        }

        /// <summary>
        /// Returns a collection because a non-two-way source yields two errors: an Info-level type
        /// mismatch and an Error naming the source property that lacks two-way binding.
        /// </summary>
        [Function]
        public static ICollection<ErrorInfo> ValidateClickTriggerDestination(FunctionParameter props)
        {
            // Literal values are not checked here, and a source type of Any is accepted as in
            // ValidateClickTriggerSource.
            if (props.PropertyToBeValidated.Value is not BindingValue)
            {
                return null;
            }

            if (props.BindingValidationResult.SourceType is PrimitiveType.Any)
            {
                return null;
            }

            if (props.BindingValidationResult.SourceDefinition.SupportedBindingMode is not BindingMode.TwoWay)
            {
                return new List<ErrorInfo>
                {
                    props.CreateErrorWithDefaultParams(nameof(ErrorMessages.ERROR_MESSAGE_TYPE_MISMATCH), ErrorLevel.Info),
                    props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_SOURCE_TWOWAYBINDING), ErrorLevel.Error, props.BindingValidationResult.PrimarySource.PropertyFullName),
                };
            }

            // Only a two-way source reaches this point; the result is a single mapped
            // type-mismatch entry, as in the source check.
            var operationValueType = GetOperationValueType(props);
            var primitiveErrorType = BindingTypeErrorMapCollection.ClickTriggerOperationMap.GetErrorLevel(operationValueType, props.BindingValidationResult.SourceType);
            return new[] { props.CreateErrorWithDefaultParams(nameof(ErrorMessages.ERROR_MESSAGE_TYPE_MISMATCH), primitiveErrorType) };
        }

        /// <summary>
        /// Maps the operation type property to a primitive type; a missing property defaults to
        /// None, and None or any other value maps to Any.
        /// </summary>
        private static PrimitiveType GetOperationValueType(FunctionParameter props)
        {
            var operationType = props.GetValueOrDefault("ClickTrigger.OperationType", ClickTriggerOperationType.None);
            return operationType switch
            {
                ClickTriggerOperationType.Bit => PrimitiveType.Bit,
                ClickTriggerOperationType.Word => PrimitiveType.Word,
                ClickTriggerOperationType.String => PrimitiveType.String,
                _ => PrimitiveType.Any,
            };
        }

        /// <summary>
        /// Only bindings without default binding errors are checked. A VariableType of 0 reads
        /// BitStateType; any other value reads WordStateType.
        /// </summary>
        [Function]
        public static async Task<object> ValidateNStateLampVariable(FunctionParameter props)
        {
            if (props.PropertyToBeValidated.Value is not BindingValue)
            {
                return null;
            }

            if (props.BindingValidationResult.DefaultErrors.Any())
            {
                return null;
            }

            var variableType = props.GetValueOrDefault("VariableType", 0);
            var propertyName = variableType == 0 ? "BitStateType" : "WordStateType";
            // For VariableType 1 with a Range word state, the variable must be a numeric non-array
            // type. The helper can return null when no variable info is found; only an explicit
            // false produces the error, so null passes.
            if (variableType == 1 && props.GetValueOrDefault(propertyName, (int)WordStateType.Normal) == (int)WordStateType.Range)
            {
                var hasBinding = await HasCompatibleBindingForRangeStateChangeAsync(props).ConfigureAwait(false);
                return hasBinding is false
                       ? props.CreateError(nameof(ErrorMessages.ERROR_INVALID_WORDSTATERANGE_VARIABLE), ErrorLevel.Error)
                       : null;
            }

            // In every other case the source must support two-way binding, and the error names the
            // source definition's PropertyFullName.
            return props.BindingValidationResult.SourceDefinition.SupportedBindingMode != BindingMode.TwoWay
                   ? props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_SOURCE_TWOWAYBINDING), ErrorLevel.Error, props.BindingValidationResult.SourceDefinition.PropertyFullName)
                   : null;
        }

        /// <summary>
        /// Literal indices are checked against the bound array's range; a bound index is skipped.
        /// The validated property name must contain a dot, because the part before the last dot is
        /// reused.
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> ValidateStartElementArrayIndex(FunctionParameter props)
        {
            if (props.PropertyToBeValidated.Value is BindingValue)
            {
                return null;
            }

            // Reads the validated property's own value, defaulting to 0.
            var arrayIndex = props.GetValueOrDefault(0);
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            var lastDotIndex = propertyName.LastIndexOf('.');
            // Example: for a name "Elements[2].StartIndex" the prefix "Elements[2]" is joined with
            // UniqueItemPropertySeparator and "Variable" to address the sibling variable of the
            // same item.
            var additionalPropertyName = string.Concat(propertyName.Substring(0, lastDotIndex), ObjectProperty.UniqueItemPropertySeparator, nameof(ScreenElementBase.Variable));
            var arrayElementVariableInfo = await BindingValidationHelper.GetVariableSourceInfoAsync(props, additionalPropertyName).ConfigureAwait(false);

            // The range check runs only for a known, typed, single-dimension array; missing info,
            // type Any, a non-array or a multi-dimension array each return null.
            if (arrayElementVariableInfo is null)
            {
                return null;
            }

            if (arrayElementVariableInfo.PrimitiveType is PrimitiveType.Any)
            {
                return null;
            }

            if (!arrayElementVariableInfo.IsArray)
            {
                return null;
            }

            if (!arrayElementVariableInfo.IsSingleDimension)
            {
                return null;
            }

            // Takes the first range parsed from the dimension text; if no range is produced the
            // check ends with null.
            var dimension = VariableHelper.GetRangeFromDimension(arrayElementVariableInfo.Dimension).FirstOrDefault();
            if (dimension is null)
            {
                return null;
            }

            var endIndex = dimension.EndIndex;
            var startIndex = dimension.StartIndex;
            // Both bounds are inclusive. Example: a range 1 to 10 with index 0 or 11 gives an
            // error with arguments 1 and 10; index 10 passes.
            return arrayIndex < startIndex || arrayIndex > endIndex ? props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT), ErrorLevel.Error, startIndex, endIndex) : null;
        }

        /// <summary>
        /// A literal value must be a valid IP address according to IpAddressHelper; a bound value
        /// is checked for agreement with the input mode instead.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateAddressCurrentValue(FunctionParameter props)
        {
            if (props.PropertyToBeValidated.Value is not BindingValue bindingValue)
            {
                if (!IpAddressHelper.IsAddressValid(props.PropertyToBeValidated.Value))
                {
                    return props.CreateError(nameof(ErrorMessages.ERROR_INVALID_IPADDRESS), ErrorLevel.Error);
                }

                return null;
            }

            // When the binding already has default errors, this check adds nothing.
            if (props.BindingValidationResult.DefaultErrors.Any())
            {
                return null;
            }

            // Without an IsInputModeEnabled property there is nothing to compare, so null is
            // returned.
            var isInputModePropertyFound = props.PropertyValues.TryGetValue(nameof(IAddressSpecific.IsInputModeEnabled), out var isInputModeProperty);
            if (!isInputModePropertyFound)
            {
                return null;
            }

            // The switch matches the boxed property value: input off with a two-way binding is a
            // Warning, input on with a one-way binding is an Error, and any other pairing or a
            // non-bool value passes.
            return isInputModeProperty.Value switch
            {
                false when bindingValue.BindingMode is BindingMode.TwoWay => props.CreateError(nameof(ErrorMessages.WARNING_MESSAGE_ENABLEINPUT), ErrorLevel.Warning),
                true when bindingValue.BindingMode is BindingMode.OneWay => props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_DISABLEINPUT), ErrorLevel.Error),
                _ => null,
            };
        }

        /// <summary>
        /// Same input-mode agreement check as ValidateAddressCurrentValue, but a literal value is
        /// always accepted.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateCurrentValue(FunctionParameter props)
        {
            if (props.PropertyToBeValidated.Value is not BindingValue bindingValue)
            {
                return null;
            }

            if (props.BindingValidationResult.DefaultErrors.Any())
            {
                return null;
            }

            var isInputModePropertyFound = props.PropertyValues.TryGetValue(nameof(ValueDisplayElementBase.IsInputModeEnabled), out var isInputModeProperty);
            if (!isInputModePropertyFound)
            {
                return null;
            }

            return isInputModeProperty.Value switch
            {
                false when bindingValue.BindingMode is BindingMode.TwoWay => props.CreateError(nameof(ErrorMessages.WARNING_MESSAGE_ENABLEINPUT), ErrorLevel.Warning),
                true when bindingValue.BindingMode is BindingMode.OneWay => props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_DISABLEINPUT), ErrorLevel.Error),
                _ => null,
            };
        }

        /// <summary>
        /// Three-valued result: null when no variable info exists, true for a non-array variable
        /// with a numeric data type, false otherwise including a null data type. Callers treat null
        /// differently: the lamp check passes on it, the state condition check stops on it.
        /// </summary>
        private static async Task<bool?> HasCompatibleBindingForRangeStateChangeAsync(FunctionParameter props)
        {
            var sourceInfo = await BindingValidationHelper.GetVariableSourceInfoAsync(props, nameof(ValueChange.Variable)).ConfigureAwait(false);
            if (sourceInfo is null)
            {
                return null;
            }

            var dataType = sourceInfo.DataType;
            var isArray = sourceInfo.IsArray;
            return dataType is not null && !isArray && PropertyTypeMapper.IsNumericType(dataType);
        }

        [Function]
        public static ErrorInfo ValidateStringDisplay(FunctionParameter props)
        {
            // All four properties must be present and convertible to their types; if any lookup
            // fails the check returns null and nothing is validated.
            var isInputModeFound = props.PropertyValues.TryGetPropertyValue(nameof(ValueDisplayElementBase.IsInputModeEnabled), out bool isInputModeEnabled);
            if (!isInputModeFound)
            {
                return null;
            }

            var isDisplayFound = props.PropertyValues.TryGetPropertyValue(nameof(TextBox.DisplayTextAsAsterisk), out bool isDisplayTextAsterisk);
            if (!isDisplayFound)
            {
                return null;
            }

            var isModeFound = props.PropertyValues.TryGetPropertyValue(nameof(TextBox.TextMode), out int textMode);
            if (!isModeFound)
            {
                return null;
            }

            // The font type is read as a dotted sub-property of Font and kept as an object,
            // because it may be a resource value, a number or a binding.
            var isFound = props.PropertyValues.TryGetPropertyValue(nameof(ResourceElementBase.Font) + "." + nameof(ResourceValue.Type), out var fontTypeValue);
            if (!isFound)
            {
                return null;
            }

            return DisplayTextAsAsteriskValidation(props, isInputModeEnabled, isDisplayTextAsterisk, textMode, fontTypeValue);
        }

        /// <summary>
        /// Reports only when input mode and asterisk display are both on. Single-line text fails
        /// when the font type is one of the listed codes or is bound; multi-line text always fails.
        /// Both findings use ErrorLevel.Security.
        /// </summary>
        public static ErrorInfo DisplayTextAsAsteriskValidation(FunctionParameter props, bool isInputModeEnabled, bool isDisplayTextAsterisk, int textModeValue, object fontTypeValue)
        {
            // If Asterisk enabled, Text Mode is SingleLine and
            // Font is Jpn or Chn variant
            if (isInputModeEnabled && isDisplayTextAsterisk)
            {
                // A bound font type cannot be checked at design time, so it is treated the same as
                // a listed code.
                if (textModeValue == (int)TextMode.SingleLine && (IsJapaneseOrChineseFont(fontTypeValue) || fontTypeValue is BindingValue))
                {
                    return props.CreateError(nameof(ErrorMessages.SECURITY_MESSAGE_STRING_VALIDATION), ErrorLevel.Security);
                }

                if (textModeValue == (int)TextMode.MultiLine)
                {
                    return props.CreateError(nameof(ErrorMessages.SECURITY_MESSAGE_STRING_MODE_VALIDATION), ErrorLevel.Security);
                }
            }

            return null;
        }

        /// <summary>
        /// For a resource value the number is taken from its DisplayValue; otherwise the value
        /// itself is converted. A value that does not convert to int does not match and gives
        /// false.
        /// </summary>
        public static bool IsJapaneseOrChineseFont(object fontTypeValue)
        {
            return fontTypeValue is ResourceValue fontOrFontTypeValue
                       ? PrimitiveValueConverter.TryConvertToNumber<int>(fontOrFontTypeValue.DisplayValue) is 288 or 304 or 320 or 352
                       : PrimitiveValueConverter.TryConvertToNumber<int>(fontTypeValue) is 288 or 304 or 320 or 352;
        }

        /// <summary>
        /// Checks the integer digit count against the limit for the number format, then applies
        /// format-specific rules. Missing Format defaults to Decimal, missing FloatDigits to 0.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateIntegerDigits(FunctionParameter props)
        {
            var format = props.GetValueOrDefault("Format", NumberFormat.Decimal);
            var floatDigits = props.GetValueOrDefault("FloatDigits", 0);
            var maxDigits = GetMaxIntegerDigits(format);
            var integerDigits = props.GetValueOrDefault(0);
            // General bounds check with minimum 1. Example: Decimal has maximum 20, so 21 digits
            // give an error with arguments 1 and 20.
            var error = ValidateDigits(props, integerDigits, maxDigits, 1);

            if (error is not null)
            {
                return error;
            }

            // For FloatScientific the maximum is 1, which equals the minimum, so ValidateDigits
            // skips and this rule requires exactly 1 integer digit.
            if (format is NumberFormat.FloatScientific)
            {
                if (integerDigits != maxDigits)
                {
                    return props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_FLOATSCIENTIFIC_FORMAT), ErrorLevel.Error, maxDigits);
                }
            }

            else if (format is NumberFormat.FloatFixed or NumberFormat.FloatAuto)
            {
                if (floatDigits > maxDigits && integerDigits == 0)
                {
                    return props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT), ErrorLevel.Error, 1, maxDigits);
                }

                // For FloatFixed and FloatAuto the integer and float digits share the limit.
                // Example: maximum 17, 10 integer digits and 8 float digits sum to 18 and give
                // ERROR_MESSAGE_RANGE_FORMAT with 1 and 17.
                if (integerDigits < 1 || integerDigits + floatDigits > maxDigits)
                {
                    return props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_RANGE_FORMAT), ErrorLevel.Error, 1, maxDigits);
                }
            }

            return null;
        }

        /// <summary>
        /// Per-format integer digit limits; any format not listed, such as FloatFixed or FloatAuto,
        /// uses 17.
        /// </summary>
        private static int GetMaxIntegerDigits(NumberFormat format)
            => format switch
            {
                NumberFormat.Decimal => 20,
                NumberFormat.Hex => 16,
                NumberFormat.Octal => 32,
                NumberFormat.Binary => 64,
                NumberFormat.BCD => 16,
                NumberFormat.FloatScientific => 1,
                _ => 17,
            };

        /// <summary>
        /// A missing value defaults to -1, so for formats with a nonzero limit an absent count
        /// fails the bounds check.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateDecimalDigits(FunctionParameter props)
        {
            var decimalDigits = props.GetValueOrDefault(-1);
            var format = props.GetValueOrDefault("Format", NumberFormat.Decimal);
            var maxDigits = GetMaxFloatDigits(format);

            // With minimum 0, formats whose limit is also 0 (Hex, Octal, Binary, BCD) skip the
            // bounds check entirely, because ValidateDigits ignores equal bounds.
            var error = ValidateDigits(props, decimalDigits, maxDigits, minValue: 0);
            if (error is not null)
            {
                return error;
            }

            var integerDigits = props.GetValueOrDefault("IntegerDigits", 0);
            // Only FloatAuto and FloatFixed have the combined-length rule; all other formats stop
            // here.
            if (format is not (NumberFormat.FloatAuto or NumberFormat.FloatFixed))
            {
                return null;
            }

            if (integerDigits > maxDigits && decimalDigits == 0)
            {
                return props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT), ErrorLevel.Error, 0, maxDigits);
            }

            // Example: a limit of 17 with 13 integer digits and 5 decimal digits sums to 18 and
            // gives the range format error with 0 and 17.
            if (decimalDigits < 0 || integerDigits + decimalDigits > maxDigits)
            {
                return props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_RANGE_FORMAT), ErrorLevel.Error, 0, maxDigits);
            }

            return null;
        }

        /// <summary>
        /// Reports when the value lies outside the inclusive range, except when minimum and maximum
        /// are equal, in which case no error is produced whatever the value.
        /// </summary>
        private static ErrorInfo ValidateDigits(FunctionParameter props, int value, int maxValue, int minValue)
            => (value < minValue || value > maxValue) && minValue != maxValue
                   ? props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT), ErrorLevel.Error, minValue, maxValue)
                   : null;

        /// <summary>
        /// Per-format decimal digit limits; the integer-only formats get 0, and unlisted formats
        /// use 17 as in GetMaxIntegerDigits.
        /// </summary>
        private static int GetMaxFloatDigits(NumberFormat format)
            => format switch
            {
                NumberFormat.Decimal => 19,
                NumberFormat.Hex => 0,
                NumberFormat.Octal => 0,
                NumberFormat.Binary => 0,
                NumberFormat.BCD => 0,
                NumberFormat.FloatScientific => 5,
                _ => 17,
            };

        /// <summary>
        /// Compares the Storage values of the first two Storages entries; a missing entry reads -1
        /// and skips the check, so only two present and equal values give an error.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateStorageLocationUniqueness(FunctionParameter props)
        {
            var valueNoneIndex = props.GetValueOrDefault("Storages[0].Storage", -1);
            var valueCompreIndex = props.GetValueOrDefault("Storages[1].Storage", -1);
            if (valueNoneIndex < 0 || valueCompreIndex < 0)
            {
                return null;
            }

            return valueNoneIndex == valueCompreIndex ? props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_STORAGE), ErrorLevel.Error) : null;
        }

        /// <summary>
        /// Checks the number of lamp states against 2 up to a maximum chosen from the variable type
        /// and its state type, both inclusive.
        /// </summary>
        [Function]
        public static object ValidateNStateLampStateCount(FunctionParameter props)
        {
            var variableType = props.GetValueOrDefault("VariableType", 0);
            var propertyName = variableType == 0 ? "BitStateType" : "WordStateType";
            var stateType = props.GetValueOrDefault(propertyName, 0);
            var maxValue = GetMaxNumberOfStatesValue(variableType, stateType);
            var numberOfStates = props.GetValueOrDefault(0);

            // Example: VariableType 1 with state type 0 gives a maximum of 256, so 300 states, or
            // 1 state, gives an error with arguments 2 and 256.
            return numberOfStates is >= 2 && numberOfStates <= maxValue ? null : props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT), ErrorLevel.Error, 2, maxValue);
        }

        /// <summary>
        /// VariableType 0 gives 32 for state type 0 and 33 otherwise; any other variable type gives
        /// 33 for state type 1 and 256 otherwise.
        /// </summary>
        private static int GetMaxNumberOfStatesValue(int variableType, int stateType)
            => variableType == 0 ? stateType == 0 ? 32 : 33 : stateType == 1 ? 33 : 256;

        /// <summary>
        /// Applies only when the validated operator value is 0 or below and the binding passes the
        /// range-state test; a positive value, null or false from the helper return null.
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> ValidateStateConditionOperator(FunctionParameter props)
        {
            var currentValue = props.GetValueOrDefault(0);
            if (currentValue > 0)
            {
                return null;
            }

            // If the binding is a state change binding, error is expected.
            var hasBinding = await HasCompatibleBindingForRangeStateChangeAsync(props).ConfigureAwait(false);
            if (hasBinding is not true)
            {
                return null;
            }

            // Derives the opposite operand's name by swapping the suffix. Example:
            // "States[3].Condition.LeftOperator" becomes "States[3].Condition.RightOperator", and
            // any name not ending in LeftOperator is treated as ending in RightOperator.
            var propertyName = props.PropertyToBeValidated.PropertyFullName;
            var otherOperandPropertyName =
                propertyName.EndsWith(nameof(ValueStateCondition.LeftOperator), StringComparison.CurrentCulture)
                    ? propertyName.Substring(0, propertyName.Length - nameof(ValueStateCondition.LeftOperator).Length) + nameof(ValueStateCondition.RightOperator)
                    : propertyName.Substring(0, propertyName.Length - nameof(ValueStateCondition.RightOperator).Length) + nameof(ValueStateCondition.LeftOperator);

            // The error is raised only when both operators are 0; a nonzero opposite operand
            // passes.
            if (props.GetValueOrDefault(otherOperandPropertyName, 0) != 0)
            {
                return null;
            }

            // The ErrorInfo is built directly so it targets the item rather than the operator: the
            // name is cut after the first ']', so "States[3].Condition.LeftOperator" yields
            // "States[3]".
            var errorInfo = new ErrorInfo
            {
                PropertyFullName = props.PropertyToBeValidated.PropertyFullName.Substring(0, props.PropertyToBeValidated.PropertyFullName.IndexOf(']') + 1),
                ErrorMessageKey = nameof(ErrorMessages.INVALID_STATECONDITION),
                ErrorLevel = ErrorLevel.Error,
            };

            return errorInfo;
        }

        /// <summary>
        /// Requires a binding: a literal value is ERROR_REQUIRED, an undefined binding or a primary
        /// source without an ObjectId passes, and otherwise every channel variable must belong to
        /// the bound logging group.
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> ValidateTrendChannelVariableForLoggingGroup(FunctionParameter props)
        {
            if (props.PropertyToBeValidated.Value is not BindingValue bindingValue)
            {
                return props.CreateError(nameof(ErrorMessages.ERROR_REQUIRED), ErrorLevel.Error);
            }

            if (bindingValue.IsUndefined)
            {
                return null;
            }

            var loggingGroupSource = BindingValidationHelper.TryGetPrimarySource(bindingValue);
            if (loggingGroupSource is not { ObjectId: not null })
            {
                return null;
            }

            // A missing Channels count reads 0, and a count below 1 ends the check.
            var count = props.PropertyValues.GetPropertyValueOrDefault(nameof(TrendGraph.Channels), 0);
            if (count < 1)
            {
                return null;
            }

            // Builds property names for channel indices 1 through count, reads each binding, drops
            // null and undefined ones, and keeps the primary source's ObjectFullName where
            // present. The query is deferred until ToHashedSet runs it, which also removes
            // duplicates.
            var allProperties = Enumerable
                .Range(1, count)
                .Select(i => string.Format(nameof(TrendGraph.Channels) + "[{0}]." + nameof(TrendChannel.Variable), i))
                .Select(p => props.GetValueOrDefault<BindingValue>(p))
                .Where(b => b is not null && !b.IsUndefined)
                .Select(b => BindingValidationHelper.TryGetPrimarySource(b)?.ObjectFullName)
                .Where(name => name is not null);

            var alreadyBoundVariables = allProperties.ToHashedSet();

            if (alreadyBoundVariables.Count == 0)
            {
                return null;
            }

            // Get all variables for the logging group
            var bindingService = props.ValidationContext.ServiceFactory.GetService<IBindingServiceInternal>(props.ValidationContext.StoreInfo);
            // Collects the binding text of every logging record whose parent ids include the
            // group's object id; no binding predicate is applied.
            var allVariableNames = await bindingService.GetByTargetFilterAsync(
                                                           t => t.ObjectType == ObjectType.LoggingRecord && t.ParentIds.Contains(loggingGroupSource.ObjectId!.Value),
                                                           bindingPredicate: null,
                                                           b => b.BindingText)
                                                       .ConfigureAwait(false);

            var alreadyBoundVariableSet = allVariableNames.ToHashedSet();
            // Matching is by substring: each bound variable name must be contained in at least one
            // binding text. Example: "Tank.Level" is satisfied by a binding text that includes
            // that string.
            return alreadyBoundVariables.All(a => alreadyBoundVariableSet.Any(name => name.Contains(a)))
                       ? null
                       : props.CreateError(nameof(ErrorMessages.BUILD_ERROR_MESSAGE_TRENDGRAPH_SET_LOGGING_GROUP_NOT_CONTAIN_VARIABLE), ErrorLevel.Error);
        }

        /// <summary>
        /// Reads the first argument when it is a PropertyInfo; a binding, or a value that converts
        /// to true, gives true, and no argument gives false.
        /// </summary>
        [Function]
        public static object IsTrueOrBindingValue(FunctionParameter props)
        {
            var value = props.Args?.FirstOrDefault() is PropertyInfo propertyInfo ? propertyInfo.Value : null;
            return value is BindingValue || PrimitiveValueConverter.TryConvertToBool(value) == true;
        }

        /// <summary>
        /// Returns the first argument unchanged unless it is a numeric non-binding value and the
        /// sibling Format exists and is below 6; in that case the result is Math.Floor of the value
        /// as a double.
        /// </summary>
        [Function]
        public static object Floor(FunctionParameter props)
        {
            var value = props.Args?.FirstOrDefault() is PropertyInfo propertyInfo ? propertyInfo.Value : null;
            if (value == null || value is BindingValue)
            {
                return value;
            }

            if (!PrimitiveValueConverter.TryConvert<double>(value, out var doubleValue))
            {
                return value;
            }

            if (!props.PropertyValues.TryGetPropertyValue<int>("Format", out var format))
            {
                return value;
            }

            if (format >= 6)
            {
                return value;
            }

            return Math.Floor(doubleValue);
        }

        /// <summary>
        /// Non-integer heights are skipped. For every top-level screen folder, and every direct
        /// child folder, using left navigation, the switch height times a child count is compared
        /// with ScrollHeightThreshold.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateLeftSwitchHeight(FunctionParameter props)
        {
            if (!PrimitiveValueConverter.TryConvert<int>(props.PropertyToBeValidated.Value, out var leftSwitchesHeight))
            {
                return null;
            }

            var screenDesignService = props.ValidationContext.ServiceFactory.GetService<IScreenDesignService>(props.ValidationContext.StoreInfo);
            var screenDesignBaseChildren = screenDesignService.GetRootChildren(NavigationRootFolderType.Screen).OfType<ScreenFolderInfo>();

            var failedParentList = new List<string>();
            foreach (var parentFolder in screenDesignBaseChildren)
            {
                // First level
                if (parentFolder.NavigationType == NavigationType.Left
                    && ScrollHeightThreshold < CalculateLeftNavigationSwitchesHeight(leftSwitchesHeight, parentFolder.Children.Count() - 1))
                {
                    failedParentList.Add(parentFolder.Name);
                }

                // Second level
                failedParentList.AddRange(
                                          from childrenFolder in parentFolder.Children.OfType<ScreenFolderInfo>().Where(x => x.NavigationType == NavigationType.Left)
                                          where ScrollHeightThreshold < CalculateLeftNavigationSwitchesHeight(leftSwitchesHeight, childrenFolder.Children.Count())
                                          select childrenFolder.Name);
            }

            if (!failedParentList.Any())
            {
                return null;
            }

            // All failing folder names are joined into one parenthesized, comma-separated argument
            // after the threshold, so one error covers every folder.
            return props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_OVER_LEFT_SCROLL_HEIGHT), ErrorLevel.Error, new object[] { ScrollHeightThreshold, "(" + string.Join(", ", failedParentList) + ")" });
        }

        private static int CalculateLeftNavigationSwitchesHeight(int leftSwitchesHeight, int childCount)
        {
            return leftSwitchesHeight * childCount;
        }

        /// <summary>
        /// Both the validated property and Icon.NumberOfColumns must exist in the property values;
        /// a missing one throws a KeyNotFoundException instead of returning an error.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateIconNumberOfRows(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;

            if (!props.PropertyValues.TryGetValue(propertyFullName, out var value))
            {
                throw Exceptions.KeyNotFoundException(propertyFullName);
            }

            if (!props.PropertyValues.TryGetValue("Icon." + nameof(IconModifier.NumberOfColumns), out var iconNumberOfColumnsInfo))
            {
                throw Exceptions.KeyNotFoundException("Icon." + nameof(IconModifier.NumberOfColumns));
            }

            if (!PrimitiveValueConverter.TryConvert<int>(value.Value, out var iconNumberOfRows))
            {
                return null;
            }

            if (!PrimitiveValueConverter.TryConvert(iconNumberOfColumnsInfo.Value, out int iconNumberOfColumns))
            {
                return null;
            }

            // A row count of 0 is accepted here, which also keeps the resolution division below
            // from dividing by zero.
            if (iconNumberOfRows == 0)
            {
                return null;
            }

            var screenDesignService = props.ValidationContext.ServiceFactory.GetService<IScreenDesignService>(props.ValidationContext.StoreInfo);
            // Integer division of the current target's vertical resolution. Example: 800 divided
            // by 3 rows gives 266 per row.
            var heightOfEachRow = PropertyHelper.CurrentTargetResolution.ResolutionY / iconNumberOfRows;
            var screenDesignBaseChildren = screenDesignService.GetRootChildren(NavigationRootFolderType.Screen).OfType<ScreenFolderInfo>();
            var failedParentList = new List<string>();
            foreach (var parentFolder in screenDesignBaseChildren)
            {
                // First level
                if (parentFolder.NavigationType == NavigationType.Icon)
                {
                    // Icon-navigation folders at both levels use child count minus one with the
                    // column count to get a row count through IconModifier, then multiply by the
                    // row height to get the scroll height compared with the threshold.
                    var scrollHeight = heightOfEachRow * IconModifier.CalculateNumberOfRows(parentFolder.Children.Count() - 1, iconNumberOfColumns);
                    if (ScrollHeightThreshold < scrollHeight)
                    {
                        failedParentList.Add(parentFolder.Name);
                    }
                }

                // Second level
                failedParentList.AddRange(
                                          from childrenFolder in parentFolder.Children.OfType<ScreenFolderInfo>().Where(x => x.NavigationType == NavigationType.Icon)
                                          let scrollHeight = heightOfEachRow * IconModifier.CalculateNumberOfRows(childrenFolder.Children.Count() - 1, iconNumberOfColumns)
                                          where ScrollHeightThreshold < scrollHeight
                                          select childrenFolder.Name);
            }

            if (!failedParentList.Any())
            {
                return null;
            }

            // Same message shape as the left-switch check: threshold first, then the joined names
            // of failing folders.
            return props.CreateError(nameof(ErrorMessages.ERROR_MESSAGE_OVER_ICON_SCROLL_HEIGHT), ErrorLevel.Error, new object[] { ScrollHeightThreshold, "(" + string.Join(", ", failedParentList) + ")" });
        }

        [Function]
        public static ErrorInfo ValidateHeaderHeight(FunctionParameter props)
        {
            return ValidateHeaderFooterHeight(props, true);
        }

        [Function]
        public static ErrorInfo ValidateFooterHeight(FunctionParameter props)
        {
            return ValidateHeaderFooterHeight(props, false);
        }

        /// <summary>
        /// The header and footer checks share this body; the message key depends on the app
        /// environment flag, and a missing service throws an ArgumentNull exception.
        /// </summary>
        private static ErrorInfo ValidateHeaderFooterHeight(FunctionParameter props, bool isHeader)
        {
            var appService = props.ValidationContext.ServiceFactory.GetService<IAppEnvService>();
            if (appService is null)
            {
                throw Exceptions.ArgumentNull(nameof(appService));
            }

            var errorMessageKey = appService.IsPelteTro
                                      ? nameof(ErrorMessages.ERROR_MASTERPAGE_HEADER_FOOTER_PELTETRO)
                                      : nameof(ErrorMessages.ERROR_MASTERPAGE_HEADER_FOOTER_EOTE);

            var (enableHeader, headerHeight, enableFooter, footerHeight) = GetHeaderFooterInfo(props);
            var height = PropertyHelper.CurrentTargetResolution.ResolutionY;
            int failedHeight;
            if (isHeader)
            {
                if (!enableHeader)
                {
                    return null;
                }

                // A negative height for the enabled part fails at once; the message argument is
                // the current target's vertical resolution.
                if (headerHeight < 0)
                {
                    return props.CreateError(errorMessageKey, ErrorLevel.Error, height);
                }

                // When the other part is also enabled its height is added, because both share the
                // screen. Example: resolution 480, header 300 and footer 200 give 500 and fail;
                // header alone passes.
                failedHeight = enableFooter ? headerHeight + footerHeight : headerHeight;
            }
            else
            {
                if (!enableFooter)
                {
                    return null;
                }

                if (footerHeight < 0)
                {
                    return props.CreateError(errorMessageKey, ErrorLevel.Error, height);
                }

                failedHeight = enableHeader ? footerHeight + headerHeight : footerHeight;
            }

            // The sum can still be negative if the other part's height is negative, which is also
            // reported.
            return failedHeight < 0 || failedHeight > height ? props.CreateError(errorMessageKey, ErrorLevel.Error, height) : null;
        }

        /// <summary>
        /// Missing heights read 0 and missing enable flags read false, so an absent part never
        /// contributes height.
        /// </summary>
        private static (bool EnableHeader, int HeaderHeight, bool EnableFooter, int FooterHeight) GetHeaderFooterInfo(FunctionParameter props)
        {
            var headerHeight = props.GetValueOrDefault(nameof(Objects.Header.HeaderHeight), 0);
            var footerHeight = props.GetValueOrDefault(nameof(Footer.FooterHeight), 0);
            var enableHeader = props.GetValueOrDefault(nameof(Objects.Header.EnableHeader), false);
            var enableFooter = props.GetValueOrDefault(nameof(Footer.EnableFooter), false);
            return (enableHeader, headerHeight, enableFooter, footerHeight);
        }

        /// <summary>
        /// Combines GetParentType and GetLayoutType; a null or unknown name yields null, which
        /// every IsParent predicate treats as false.
        /// </summary>
        private static LayoutType? GetParentLayoutType(FunctionParameter props)
        {
            return GetLayoutType(GetParentType(props));
        }

        /// <summary>
        /// Parsing is delegated to the shared TryParseToEnum extension; a failed parse gives null
        /// rather than a default enum value.
        /// </summary>
        private static LayoutType? GetLayoutType(string value)
        {
            return StringExtensions.TryParseToEnum<LayoutType>(value, out var layoutType)
                       ? layoutType
                       : null;
        }

        private static string GetParentType(FunctionParameter props)
        {
            return props.GetValueOrDefault<string>("@ParentType");
        }

        /// <summary>
        /// Called once to initialize PrimitiveObjectTypes; the names come from nameof, so they
        /// track the type names in the widget namespaces.
        /// </summary>
        private static HashSet<string> GetPrimitiveObjectTypes()
        {
            return new HashSet<string>(StringComparer.Ordinal)
            {
                nameof(Arch),
                nameof(Doughnut),
                nameof(Ellipse),
                nameof(Image),
                nameof(Path),
                nameof(Pie),
                nameof(Polygon),
                nameof(Rectangle),
                nameof(SymPolygon),
                nameof(TextBox),
            };
        }
    }
}
