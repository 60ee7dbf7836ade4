/*
 * Validates a set of property values for one object type and subtype against property definitions
 * looked up in a store, and returns the collected errors. The public ValidateAsync may skip Block
 * objects entirely. Otherwise it builds an EvaluationContext that holds the value resolver, the
 * condition evaluator and the shared error list, and runs every selected property through the same
 * pipeline. The pipeline looks up the definition, checks binding, resource or data-type shape,
 * then runs each defined validation whose conditions hold. Validation types that parse to the
 * Validator enum become generic validator objects built from resolved parameters. Any other type
 * string is evaluated as an expression that must yield ErrorInfo values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem.GenericValidators;
using PresentationType = Domain.Core.PropertySystem.PresentationTypes;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Validates property values against their property definitions.
    /// </summary>
    internal class GenericPropertyValidator : IValidator
    {
        private readonly ObjectType _objectType;
        private readonly string _subType;
        private readonly IFunctionProvider _functionProvider;
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        private readonly IEnumDefinitionStore _enumDefinitionStore;
        private readonly IErrorInfoFactory _errorInfoFactory;
        private readonly IValidationContext _validationContext;
        /// <summary>
        /// Created lazily on the first binding value that needs checking and then reused by later
        /// calls on this instance, so it is not readonly.
        /// </summary>
        private DefaultBindingValidator _defaultBindingValidator;
        private readonly IResourceProviderService _resourceProvider;

        public GenericPropertyValidator(ObjectType objectType, string subType, IPropertyDefinitionStore propertyDefinitionStore, IEnumDefinitionStore enumDefinitionStore, IFunctionProvider functionProvider, IErrorInfoFactory errorInfoFactory, IValidationContext validationContext)
        {
            _objectType = objectType;
            _subType = subType;
            _functionProvider = functionProvider ?? throw Exceptions.ArgumentNull(nameof(functionProvider));
            _errorInfoFactory = errorInfoFactory ?? throw Exceptions.ArgumentNull(nameof(errorInfoFactory));
            _validationContext = validationContext ?? throw Exceptions.ArgumentNull(nameof(validationContext));
            _propertyDefinitionStore = propertyDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(propertyDefinitionStore));
            _enumDefinitionStore = enumDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(enumDefinitionStore));

            // The provider is resolved once, from the context's service factory for its StoreInfo.
            // It is used only to check that packaging resources exist. This line dereferences
            // validationContext, so it must stay after the null check above.
            _resourceProvider = validationContext.ServiceFactory.GetService<IResourceProviderFactory>().GetProvider(validationContext.StoreInfo);
        }

        /// <summary>
        /// Validates the asynchronous.
        /// </summary>
        /// <param name="propertiesToValidate">The properties to validate.</param>
        /// <param name="allPropertyValues">All property values.</param>
        /// <returns></returns>
        public Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues)
        {
            // Checked before ShouldValidate, which reads the collection for Block objects.
            if (allPropertyValues is null)
            {
                throw Exceptions.ArgumentNull(nameof(allPropertyValues));
            }

            bool shouldValidate = ShouldValidate(allPropertyValues);
            if (!shouldValidate)
            {
                // An empty array rather than null, so callers can always enumerate the result.
                return Task.FromResult<ICollection<ErrorInfo>>(Array.Empty<ErrorInfo>());
            }

            // A fresh context per call keeps errors and resolver state from leaking between
            // validation runs.
            var evaluationContext = new EvaluationContext(this, _enumDefinitionStore, propertiesToValidate, allPropertyValues, _validationContext);

            return ValidateAsync(evaluationContext);
        }

        /// <summary>
        /// Non-Block objects are always validated. For Block objects the answer comes from
        /// ScriptBlockFunctions.ShouldValidateBlock applied to the full value collection.
        /// </summary>
        private bool ShouldValidate(PropertyInfoCollection props)
        {
            if (_objectType != ObjectType.Block)
            {
                return true;
            }

            return ScriptBlockFunctions.ShouldValidateBlock(props);
        }

        private async Task<ICollection<ErrorInfo>> ValidateAsync(EvaluationContext evaluationContext)
        {
            // Every selected property adds its errors to the same context, and the context's own
            // error list is returned as the result.
            await evaluationContext.PropertiesToValidate.ForEachAsync(propertyToBeValidated => ValidateAsync(propertyToBeValidated, evaluationContext)).ConfigureAwait(false);
            return evaluationContext.Errors;
        }

        private async Task ValidateAsync(PropertyInfo propertyToBeValidated, EvaluationContext evaluationContext)
        {
            // Definitions are keyed by object type, subtype, full property name and the context's
            // store info.
            var propertyDefinition = _propertyDefinitionStore.GetPropertyDefinition(_objectType, _subType, propertyToBeValidated.PropertyFullName, _validationContext.StoreInfo);
            if (propertyDefinition is null)
            {
                // Values with no stored definition produce no errors at all, not even type
                // mismatches.
                return;//property was not defined in store, no point in validating this property
            }

            if (!propertyDefinition.ShowAtInstance)
            {
                return;//property was not defined to show at instance, no point in validating this property
            }

            //try to parse the value to the type that was described in its definition (property info),
            //if that is not possible do a deeper validation. (ex. an enum does not match its definition)
            //we won't validate the format of binding value. it's an object and will be stored as JSON.
            bool isBindingValue = propertyToBeValidated.Value is BindingValue;
            // Stays null for non-binding values and for Block binding values. Downstream code
            // treats null as having no default binding errors.
            BindingValidationResult bindingValidationResult = null;
            if (isBindingValue)
            {
                // Block binding values skip DefaultBindingValidator but still reach
                // ExecuteDefinedValidationsAsync flagged as binding values. There, standard
                // validators are skipped and only expression validations run.
                if (_objectType != ObjectType.Block)
                {
                    bindingValidationResult = await ValidateBindingValueAsync(propertyToBeValidated, evaluationContext).ConfigureAwait(false);
                }
            }
            else if (propertyToBeValidated.Value is ResourceValue resource)
            {
                //check the resource existence, only for packaging resource reference
                if (resource.Type == ResourceType.Packaging && (resource.Value == null || !_resourceProvider.DoesResourceExist(resource)))
                {
                    // Only Packaging resources are checked: a null value or one the provider
                    // reports as missing gives ERROR_MESSAGE_INVALID_PATH. All resource values,
                    // passing or failing, skip the data-type check and continue to the defined
                    // validations.
                    evaluationContext.Errors.Add(_errorInfoFactory.CreateError("ERROR_MESSAGE_INVALID_PATH", ErrorLevel.Error, propertyToBeValidated));
                }
            }
            else
            {
                ErrorInfo typeMismatchError = ValidateDataType(propertyToBeValidated, evaluationContext, propertyDefinition);
                if (typeMismatchError != null)
                {
                    evaluationContext.Errors.Add(typeMismatchError);
                    // A type mismatch ends validation of this property, so it contributes exactly
                    // one error and none of its defined validations run.
                    return;
                }
            }

            // Binding values, resource values and values whose type converts all reach this point.
            await ExecuteDefinedValidationsAsync(propertyToBeValidated, propertyDefinition, isBindingValue, bindingValidationResult, evaluationContext).ConfigureAwait(false);
        }

        private async Task ExecuteDefinedValidationsAsync(PropertyInfo propertyToBeValidated, PropertyDefinition propertyDefinition, bool isBindingValue, BindingValidationResult bindingValidationResult, EvaluationContext evaluationContext)
        {
            // The scope built from this property's name is used to map property names in
            // conditions and parameters relative to it.
            var evaluationScope = PropertyEvaluationScope.CreateScopeFromProperty(propertyToBeValidated.PropertyFullName);

            // The default errors from the binding check are held back. They are added only after
            // all defined validations ran and none of them reported a matching message key.
            var bindingErrorList = bindingValidationResult?.DefaultErrors;
            var ignoreDefaultError = false;
            foreach (var validationInfo in propertyDefinition.ValidationInfo)
            {
                // A validation whose conditions evaluate false is skipped silently.
                if (!await AreConditionsMet(validationInfo, evaluationContext, evaluationScope).ConfigureAwait(false))
                {
                    continue;
                }

                var errorInfo = await ValidateAsync(validationInfo, propertyToBeValidated, isBindingValue, propertyDefinition, bindingValidationResult, evaluationContext, evaluationScope).ConfigureAwait(false);
                if (errorInfo == null)
                {
                    // Null means the validation passed. Standard validators return null for
                    // binding values, so those add nothing here.
                    continue;
                }
                foreach (var error in errorInfo)
                {
                    if (bindingErrorList != null && (!ignoreDefaultError))
                    {
                        // The key match is tested before the Information filter below, so even an
                        // Information-level error can suppress the default binding errors. Once a
                        // match is found the flag stays true and no further matching is done.
                        ignoreDefaultError = IsErrorMessageKeyMatching(bindingErrorList, error.ErrorMessageKey);
                    }
                    if (error.ErrorLevel == ErrorLevel.Information)
                    {
                        // Information-level errors are never added to the result.
                        continue;
                    }
                    evaluationContext.Errors.Add(error);
                }
            }
            // For example, default binding errors with keys A and B, plus a custom validation that
            // returns an error keyed B, set the flag. Neither A nor B is then added.
            if (bindingErrorList?.Count > 0 && !ignoreDefaultError)
            {
                evaluationContext.Errors.AddRange(bindingErrorList);
            }
        }
        private static bool IsErrorMessageKeyMatching(IEnumerable<ErrorInfo> bindingErrorList, string errorMessageKey)
        {
            // Keys are compared with string ==, which is ordinal and case-sensitive.
            return bindingErrorList.Any(error => error.ErrorMessageKey == errorMessageKey);
        }

        private Task<BindingValidationResult> ValidateBindingValueAsync(PropertyInfo propertyToBeValidated, EvaluationContext evaluationContext)
        {
            // The validator is built once, with this instance's type, subtype and stores, on the
            // first non-Block binding value.
            _defaultBindingValidator ??= new DefaultBindingValidator(_objectType, _subType, _propertyDefinitionStore, _enumDefinitionStore, _errorInfoFactory, _validationContext);
            return _defaultBindingValidator.ValidateAsync(propertyToBeValidated, evaluationContext.AllPropertyValues);
        }

        private ErrorInfo ValidateDataType(PropertyInfo propertyToBeValidated, EvaluationContext evaluationContext, PropertyDefinition propertyDefinition)
        {
            //If value is empty, return true, there is no valid data type for empty values.
            if (PrimitiveValueConverter.IsEmpty(propertyToBeValidated.Value))
            {
                return null;
            }

            // The IpAddress CurrentValue property is exempt from the data-type check. Its defined
            // validations still run.
            if (IsIpAddressCurrentValueProperty(propertyDefinition))
            {
                return null;
            }

            bool canBeConverted;
            if (propertyToBeValidated.Type.TryParseToEnum<PrimitiveType>(out var primitiveType))
            {
                // A type string that parses to PrimitiveType converts only if it is not Unknown
                // and the value can be converted to that type's super type.
                canBeConverted = primitiveType != PrimitiveType.Unknown && PrimitiveValueConverter.TryConvertToSuperType(primitiveType, propertyToBeValidated.Value, out _);
            }
            else
            {
                // Any other type string is treated as the name of an enum in the enum store.
                var conversionResult = PrimitiveValueConverter.ConvertToEnum(propertyToBeValidated.Type, _enumDefinitionStore, propertyToBeValidated.Value);
                var primitiveTypeOrNull = conversionResult.PrimitiveType;
                if (!primitiveTypeOrNull.HasValue)
                {
                    // No primitive type means the name is not a known enum, so no mismatch is
                    // reported.
                    return null;//user defined property was not defined as an enum, no point in validating for data mismatch.
                }
                canBeConverted = conversionResult.IsConverted;
            }

            if (canBeConverted)
            {
                return null;
            }

            string valueType;
            switch (_objectType)
            {
                case ObjectType.UserDataType:
                case ObjectType.Custom:
                    // For UserDataType and Custom objects, the message shows the "DataType"
                    // property value and falls back to the property's own type string when that
                    // value is missing.
                    valueType = evaluationContext.AllPropertyValues.GetPropertyValueOrDefault<string>("DataType", propertyToBeValidated.Type);
                    break;
                default:
                    valueType = propertyToBeValidated.Type;
                    break;
            }

            // The type name is the single message parameter for DATATYPE_MISMATCH.
            var parameters = new object[] { valueType };
            return _errorInfoFactory.CreateError("DATATYPE_MISMATCH", ErrorLevel.Error, propertyToBeValidated, parameters);
        }

        private static bool IsIpAddressCurrentValueProperty(PropertyDefinition propertyDefinition)
        {
            // True only when the presentation type equals "IpAddress" and the full name equals
            // "CurrentValue", both compared ordinally through nameof strings.
            return !string.IsNullOrEmpty(propertyDefinition.PresentationType)
               && !string.IsNullOrEmpty(propertyDefinition.PropertyFullName)
               && propertyDefinition.PresentationType == nameof(PresentationType.IpAddress)
               && propertyDefinition.PropertyFullName == nameof(ValidationRule.CurrentValue);
        }

        private static Task<bool> AreConditionsMet(ValidationInfo validationInfo, EvaluationContext evaluationContext, PropertyEvaluationScope evaluationScope)
        {
            // A validation with no conditions always applies, with no evaluator call.
            if (validationInfo.ValidationConditions.Count <= 0)
            {
                return Task.FromResult(true);
            }

            return evaluationContext.ConditionEvaluator.EvaluateConditionsAsync(validationInfo.ValidationConditions, evaluationScope);
        }

        private async Task<ICollection<ErrorInfo>> ValidateAsync(ValidationInfo validationInfo, PropertyInfo propertyToBeValidated, bool isBindingValue, PropertyDefinition propertyDefinition, BindingValidationResult bindingValidationResult, EvaluationContext evaluationContext, PropertyEvaluationScope evaluationScope)
        {
            try
            {
                // An empty type is a definition error, so it throws instead of being reported as a
                // validation error.
                if (string.IsNullOrEmpty(validationInfo.Type))
                {
                    throw new ValidationException(propertyToBeValidated.PropertyFullName, "ValidationType cannot be empty.");
                }

                // A type string that parses to the Validator enum is a standard validator.
                // Anything else is taken verbatim as a function expression.
                bool isStandardValidationType = validationInfo.Type.TryParseToEnum(out Validator generatedValidationType);
                if (!isStandardValidationType)//no it is not, it must be an expression.
                {
                    // Expression validations run before the binding check below, so they also
                    // apply to binding values and receive the binding result.
                    return await PerformCustomValidationAsync(validationInfo, evaluationContext, propertyToBeValidated, bindingValidationResult).ConfigureAwait(false);
                }

                //the property is tagged as 'BindingValue', we've already checked it in 'DefaultBindingValidator'.
                if (isBindingValue)
                {
                    // Standard validators are skipped for binding values, whether or not
                    // DefaultBindingValidator checked them.
                    return null;
                }

                //standard validation types: execute here.
                ErrorInfo validationError = await PerformGenericValidationAsync(generatedValidationType, propertyToBeValidated, validationInfo, propertyDefinition, evaluationContext, evaluationScope).ConfigureAwait(false);
                // A single error is wrapped in an array, and null keeps meaning "passed".
                return validationError == null ? null : new[] { validationError };
            }
            catch (ValidationException) { throw; }
            catch (Exception exception) { throw new ValidationException(propertyToBeValidated.PropertyFullName, exception.Message, exception); }
        }

        private async Task<ErrorInfo> PerformGenericValidationAsync(Validator validatorType, PropertyInfo propertyToBeValidated, ValidationInfo validationInfo, PropertyDefinition propertyDefinition, EvaluationContext evaluationContext, PropertyEvaluationScope evaluationScope)
        {
            // For FeedbackZone write mode, any non-empty value fails every standard validation
            // with FEEDBACKZONE_DESTINATION_ERROR, before the validator itself is built.
            if (propertyDefinition.WriteMode == WriteMode.FeedbackZone && !PrimitiveValueConverter.IsEmpty(propertyToBeValidated.Value))
            {
                return _errorInfoFactory.CreateError("FEEDBACKZONE_DESTINATION_ERROR", ErrorLevel.Error, propertyToBeValidated);
            }
            EnumDefinition enumDefinition = null;
            var propertyType = PrimitiveType.Unknown;
            // A type string that is not a primitive type must name an enum in the store. Otherwise
            // the validator cannot run and NotSupported is thrown.
            if (!propertyToBeValidated.Type.TryParseToEnum(out propertyType))
            {
                //propertyType is not a predefined data type, it must be enum.
                enumDefinition = _enumDefinitionStore.GetEnumDefinition(propertyToBeValidated.Type);
                if (enumDefinition is null)
                {
                    throw Exceptions.NotSupported($"'{validatorType}' validator only supports primitive or enum type. Provided type is '{propertyToBeValidated.Type}'");
                }
                var value = PrimitiveValueConverter.ConvertToEnumValue(enumDefinition, propertyToBeValidated.Value, out propertyType);
                // The value is replaced by the enum's converted value and its primitive type, so
                // the validator compares underlying values. The enum definition is passed on below
                // so that parameters are converted the same way.
                propertyToBeValidated = new PropertyInfo(propertyToBeValidated.PropertyFullName, value, propertyType);
            }
            Dictionary<string, object> parameterValues;
            if (validationInfo.Parameters?.Count > 0)
            {
                parameterValues = await ResolveParameterValuesAsync(validationInfo, evaluationContext.ValueResolver, evaluationScope, enumDefinition).ConfigureAwait(false);
            }
            else
            {
                // The shared empty dictionary is only read, never written, so one instance serves
                // every parameterless validation.
                parameterValues = EmptyParams;
            }
            var validator = CreateValidator(validatorType, propertyType, parameterValues);
            var isValid = validator.Validate(propertyToBeValidated.Value);
            return isValid ? null : _errorInfoFactory.CreateError(validator, validationInfo, propertyToBeValidated);
        }

        private static async Task<Dictionary<string, object>> ResolveParameterValuesAsync(ValidationInfo validationInfo, ValueInfoValueResolver valueResolver, PropertyEvaluationScope evaluationScope, EnumDefinition enumDefinition)
        {
            var parameterValues = new Dictionary<string, object>(validationInfo.Parameters.Count);
            // Only the "In" type, compared ordinally and case-sensitively, lets a Property
            // parameter name several properties whose values are merged into one list.
            var isMultiValue = "In".Equals(validationInfo.Type, StringComparison.Ordinal);
            foreach (var kvp in validationInfo.Parameters)
            {
                // Parameters are resolved one at a time and keyed by their defined names, which
                // the Create methods look up.
                parameterValues[kvp.Key] = await ResolveValueAsync(kvp.Value, valueResolver, isMultiValue, evaluationScope, enumDefinition).ConfigureAwait(false);
            }
            return parameterValues;
        }

        private static async Task<object> ResolveValueAsync(ValueInfo valueInfo, ValueInfoValueResolver valueResolver, bool isMultiValue, PropertyEvaluationScope evaluationScope, EnumDefinition enumDefinition)
        {
            if (valueInfo.Type == ValueInfoType.Value)
            {
                // Literal values need no non-empty check, only enum conversion when the property
                // is an enum.
                return CheckAndConvertToEnumValue(enumDefinition, valueInfo.Value);
            }
            var valueExpression = PrimitiveValueConverter.ConvertToString(valueInfo.Value);
            if (string.IsNullOrEmpty(valueExpression))
            {
                // Property and Expression parameters carry their name or expression as text, so an
                // empty string cannot be resolved.
                throw Exceptions.ArgumentInvalid(nameof(valueInfo), $"The value for '{ValueInfoType.Property}' or '{ValueInfoType.Expression}' cannot be empty.");
            }

            switch (valueInfo.Type)
            {
                case ValueInfoType.Property:
                    if (isMultiValue)
                    {
                        return await ResolveMultiPropertyValueAsync(valueExpression, valueResolver, evaluationScope, enumDefinition).ConfigureAwait(false);
                    }
                    // A name relative to the validated property is mapped into its scope before
                    // lookup.
                    var propertyName = evaluationScope.MapToScope(valueExpression);
                    var property = await valueResolver.ResolvePropertyValueAsync(propertyName).ConfigureAwait(false);
                    // An unresolved property yields a null value rather than an error.
                    return CheckAndConvertToEnumValue(enumDefinition, property?.Value);
                case ValueInfoType.Expression:
                    // Expression parameters are evaluated without a current property and without
                    // adjusting resolver properties.
                    var evaluationResult = await valueResolver.ResolveExpressionValueAsync(valueExpression, null, null).ConfigureAwait(false);
                    return CheckAndConvertToEnumValue(enumDefinition, evaluationResult);
                default:
                    throw Exceptions.ArgumentOutOfRange(nameof(valueInfo), valueInfo, $"Value type '{valueInfo.Type}' is not supported.");
            }
        }

        private static object CheckAndConvertToEnumValue(EnumDefinition enumDefinition, object value)
        {
            // With no enum definition the value passes through unchanged. Otherwise it is
            // converted to the enum's underlying value and the resulting type is discarded.
            return enumDefinition == null ? value : PrimitiveValueConverter.ConvertToEnumValue(enumDefinition, value, out _);
        }

        private static async Task<List<object>> ResolveMultiPropertyValueAsync(string propertyNames, ValueInfoValueResolver valueResolver, PropertyEvaluationScope evaluationScope, EnumDefinition enumDefinition)
        {
            var values = new List<object>();
            // The names are split on the first character of the function parameter separator,
            // trimmed, and blank entries dropped. For example, "A, B" with a comma separator
            // resolves A and B.
            await propertyNames
                .EnumerateSubstring(FunctionExpression.ParameterSeparator[0], true)
                .Select(p => p.Trim())
                .Where(p => !string.IsNullOrEmpty(p))
                .ForEachAsync(async property =>
                {
                    var propertyName = evaluationScope.MapToScope(property);
                    var propertyInfo = await valueResolver.ResolvePropertyValueAsync(propertyName).ConfigureAwait(false);
                    if (propertyInfo is null)
                    {
                        // Names that do not resolve to a property are skipped, not added as null.
                        return;
                    }
                    if (propertyInfo.Value is ICollection multiProperyValue)
                    {
                        // Collection values are flattened, so each element becomes a separate
                        // candidate, converted to the enum value when needed.
                        values.AddRange(multiProperyValue.OfType<object>().Select(v => CheckAndConvertToEnumValue(enumDefinition, v)));
                        return;
                    }
                    values.Add(CheckAndConvertToEnumValue(enumDefinition, propertyInfo.Value));
                }).ConfigureAwait(false);
            return values;
        }

        private static IGenericValidator CreateValidator(Validator validatorType, PrimitiveType propertyType, IReadOnlyDictionary<string, object> parameterValues)
        {
            // Each standard validator type maps to one factory. A Validator value with no entry
            // throws ArgumentOutOfRange, which the caller wraps in a ValidationException.
            return validatorType switch
            {
                Validator.Range => CreateRangeValidator(propertyType, parameterValues),
                Validator.IpAddress => CreateIpAddressValidator(parameterValues),
                Validator.RegEx => CreateRegExValidator(parameterValues),
                Validator.Required => CreateRequiredValidator(),
                Validator.Length => CreateStringLengthValidator(parameterValues),
                Validator.GridLength => CreateGridSizeValidator(parameterValues),
                Validator.FilePath => CreateFilePathValidator(parameterValues),
                Validator.DirectoryPath => CreateDirectoryPathValidator(parameterValues),
                Validator.In => CreateInValidator(propertyType, parameterValues),
                Validator.Eq => CreateEqualityValidator(propertyType, true, parameterValues),
                Validator.Ne => CreateEqualityValidator(propertyType, false, parameterValues),
                Validator.MultiRange => CreateMultiRangeValidator(propertyType, parameterValues),
                _ => throw Exceptions.ArgumentOutOfRange(nameof(validatorType), validatorType, $"Validator type '{validatorType}' is not supported."),
            };
        }

        private static IGenericValidator CreateMultiRangeValidator(PrimitiveType propertyType, IReadOnlyDictionary<string, object> parameterValues)
        {
            // The MultiRange parameter is passed through raw, null when absent or empty, and
            // interpreted by MultiRangeValidator.
            var ranges = GetParameterValue<object>(parameterValues, "MultiRange", null);
            return new MultiRangeValidator(propertyType, ranges);
        }

        private static IGenericValidator CreateRangeValidator(PrimitiveType propertyType, IReadOnlyDictionary<string, object> parameterValues)
        {
            // Min and Max stay untyped, so the validator can interpret them for the property's
            // primitive type. Both bounds default to inclusive, empty values are disallowed by
            // default, and the format defaults to an empty string.
            var min = GetParameterValue<object>(parameterValues, "Min", null);
            var max = GetParameterValue<object>(parameterValues, "Max", null);
            var minInclusive = GetParameterValue(parameterValues, "MinInclusive", true);
            var maxInclusive = GetParameterValue(parameterValues, "MaxInclusive", true);
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            var format = GetParameterValue(parameterValues, "Format", "");
            return new RangeValidator(propertyType, min, max, allowEmpty) { MinInclusive = minInclusive, MaxInclusive = maxInclusive, Format = format };
        }

        private static IGenericValidator CreateIpAddressValidator(IReadOnlyDictionary<string, object> parameterValues)
        {
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            return new IpAddressValidator(allowEmpty);
        }

        private static IGenericValidator CreateRegExValidator(IReadOnlyDictionary<string, object> parameterValues)
        {
            var pattern = GetParameterValue<string>(parameterValues, "Pattern", null);
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            return new RegularExpressionValidator(pattern, allowEmpty);
        }

        private static IGenericValidator CreateRequiredValidator()
        {
            return new RequiredValidator();
        }

        private static IGenericValidator CreateStringLengthValidator(IReadOnlyDictionary<string, object> parameterValues)
        {
            // Min and Max default to -1 when absent or empty, and are converted to int otherwise.
            var min = GetParameterValue(parameterValues, "Min", defaultValue: -1);
            var max = GetParameterValue(parameterValues, "Max", defaultValue: -1);
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            return new StringLengthValidator(min, max, allowEmpty);
        }

        private static IGenericValidator CreateGridSizeValidator(IReadOnlyDictionary<string, object> parameterValues)
        {
            // The "Min" and "Max" parameters are read into the starSize variables and passed as
            // the third and fourth constructor arguments. "StarSizeMin" and "StarSizeMax" become
            // the first and second. All four default to 0.0.
            var starSizeMin = GetParameterValue(parameterValues, "Min", defaultValue: 0.0);
            var starSizeMax = GetParameterValue(parameterValues, "Max", defaultValue: 0.0);
            var min = GetParameterValue(parameterValues, "StarSizeMin", defaultValue: 0.0);
            var max = GetParameterValue(parameterValues, "StarSizeMax", defaultValue: 0.0);
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            return new GridLengthValidator(min, max, starSizeMin, starSizeMax, allowEmpty);
        }

        private static IGenericValidator CreateFilePathValidator(IReadOnlyDictionary<string, object> parameterValues)
        {
            // Extension defaults to an empty string when absent or empty.
            var extension = GetParameterValue(parameterValues, "Extension", defaultValue: string.Empty);
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            return new FilePathValidator(extension, allowEmpty);
        }

        private static IGenericValidator CreateDirectoryPathValidator(IReadOnlyDictionary<string, object> parameterValues)
        {
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            return new DirectoryPathValidator(allowEmpty);
        }

        private static IGenericValidator CreateInValidator(PrimitiveType propertyType, IReadOnlyDictionary<string, object> parameterValues)
        {
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            // AllowedValues is read as a collection first, for example the list built from several
            // "In" properties. A value that is not a collection yields null here and is read again
            // as a string.
            object candidates = GetParameterValue(parameterValues, "AllowedValues", defaultValue: (ICollection)null);
            if (candidates == null)
            {
                candidates = GetParameterValue(parameterValues, "AllowedValues", defaultValue: (string)null);
            }
            return new InValidator(candidates, propertyType, allowEmpty);
        }

        private static IGenericValidator CreateEqualityValidator(PrimitiveType propertyType, bool equals, IReadOnlyDictionary<string, object> parameterValues)
        {
            // The operand stays untyped so the equality validators can compare it using the
            // property's primitive type.
            var operand = GetParameterValue<object>(parameterValues, "Operand", null);
            var allowEmpty = GetParameterValue(parameterValues, "AllowEmpty", defaultValue: false);
            // Eq builds EqualsValidator and Ne builds NotEqualsValidator from the same operand and
            // empty flag.
            return equals ? new EqualsValidator(propertyType, operand, allowEmpty) : new NotEqualsValidator(propertyType, operand, allowEmpty) as IGenericValidator;
        }

        private static T GetParameterValue<T>(IReadOnlyDictionary<string, object> parameterValues, string parameterName, T defaultValue)
        {
            // The order is: a missing or empty value gives the default, a value already of type T
            // is returned as is, and anything else is converted through T's primitive type. For
            // example, a string "5" read as int is not an int, so it goes through TryConvert for
            // the int primitive type, and a null result gives the default.
            if (!parameterValues.TryGetValue(parameterName, out var valueObject))
            {
                return defaultValue;
            }
            if (PrimitiveValueConverter.IsEmpty(valueObject))
            {
                return defaultValue;
            }
            if (valueObject is T valueOfTType)
            {
                return valueOfTType;
            }
            var primitiveType = PrimitiveValueConverter.ToPrimitiveType(typeof(T));
            if (!primitiveType.HasValue)
            {
                // A T with no primitive mapping cannot be converted, so the default is used.
                return defaultValue;
            }
            valueObject = PrimitiveValueConverter.TryConvert(primitiveType.Value, valueObject);
            return valueObject == null ? defaultValue : (T)valueObject;
        }

        /// <summary>
        /// Shared by every instance and only read, never modified.
        /// </summary>
        private static readonly Dictionary<string, object> EmptyParams = new Dictionary<string, object>();

        private static async Task<ICollection<ErrorInfo>> PerformCustomValidationAsync(ValidationInfo validationInfo, EvaluationContext evaluationContext, PropertyInfo propertyToBeValidated, BindingValidationResult bindingValidationResult)
        {
            string functionExpression = validationInfo.Type;
            // The type string itself is the function expression. The callback sets the binding
            // result on the resolver properties, so the function can read it while validating this
            // property.
            var errorInfo = await evaluationContext.ValueResolver.ResolveExpressionValueAsync(functionExpression, propertyToBeValidated, props => props.BindingValidationResult = bindingValidationResult).ConfigureAwait(false);
            // Null means passed, and a single ErrorInfo is wrapped in an array. Any other result
            // type throws NotSupported, which the caller wraps in a ValidationException.
            return errorInfo switch
            {
                null => null,
                ErrorInfo info => new[] { info },
                ICollection<ErrorInfo> infoCollection => infoCollection,
                _ => throw Exceptions.NotSupported($"Validation function '{functionExpression}' must return '{typeof(ErrorInfo).FullName}'.")
            };
        }

        #region EvaluationContext
        /// <summary>
        /// Holds the state of one validation run.
        /// </summary>
        private sealed class EvaluationContext
        {
            /// <summary>
            /// A null or empty name list means every property in the collection is validated. The
            /// getter builds a new sequence on each read.
            /// </summary>
            public IEnumerable<PropertyInfo> PropertiesToValidate
            {
                get
                {
                    if (_propertiesToValidate == null || _propertiesToValidate.Count == 0)
                    {
                        return AllPropertyValues;
                    }
                    return EnumeratePropertiesToBeValidated();
                }
            }

            public ValueInfoValueResolver ValueResolver { get; }
            public ConditionEvaluator ConditionEvaluator { get; }
            public PropertyInfoCollection AllPropertyValues { get; }
            /// <summary>
            /// Every property validated in this run adds its errors to this one collection, which
            /// the public ValidateAsync returns.
            /// </summary>
            public CollectionsCollection<ErrorInfo> Errors { get; } = new CollectionsCollection<ErrorInfo>();

            // ReSharper disable once SuggestBaseTypeForParameter
            public EvaluationContext(GenericPropertyValidator genericPropertyValidator, IEnumDefinitionStore enumDefinitionStore, ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues, IValidationContext validationContext)
            {
                _propertiesToValidate = propertiesToValidate;
                AllPropertyValues = allPropertyValues;
                // The resolver reads values from the full collection, so conditions and parameters
                // can refer to properties that are not being validated.
                ValueResolver = new ValueInfoValueResolver(allPropertyValues, genericPropertyValidator._functionProvider, validationContext);
                // The condition evaluator shares the same resolver, so conditions and parameters
                // resolve names the same way.
                ConditionEvaluator = new ConditionEvaluator(genericPropertyValidator._objectType, genericPropertyValidator._subType, enumDefinitionStore, ValueResolver);
            }

            private readonly ICollection<string> _propertiesToValidate;

            private IEnumerable<PropertyInfo> EnumeratePropertiesToBeValidated()
            {
                // A set is used as given. Other collections are de-duplicated, so a name listed
                // twice is validated once.
                var setToValidate = _propertiesToValidate as ISet<string> ?? _propertiesToValidate.Distinct();
                // Names with no local property are dropped instead of producing null entries.
                return setToValidate.Select(ValueResolver.GetLocalProperty).Where(p => p != null);
            }
        }
        #endregion
    }
}
