/*
 * Checks whether a binding assigned to a property of an object with a given type and sub type is
 * valid, and returns a BindingValidationResult holding errors plus the resolved target type,
 * source type and source definition. ValidateAsync checks its arguments, then ValidateCoreAsync
 * routes the binding by kind: undefined bindings, expression bindings, alarm-group bindings, and
 * finally ordinary and indirect bindings, which share PerformCommonValidationsAsync. That shared
 * path looks up the target and source property definitions and checks that each side is bindable.
 * It then resolves both primitive types, reading variable, ingredient and converter objects
 * through the validation context's cache, and compares them, using converter-specific rules when a
 * converter is attached. Most paths stop at their first error, but the undefined path can report
 * two.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IngredientProperty = Domain.Core.RecipeManagement.Ingredient;
using VariableProperty = Domain.Core.VariableManagement.VariableBase;

namespace Domain.Core.ValidationSystem
{
	/// <summary>
	/// Validates bindings whose target is a property of the object type and sub type given at
	/// construction; one instance serves any number of properties of that object.
	/// </summary>
	internal class DefaultBindingValidator
	{
		/// <summary>
		/// Only the stores, factory and context are null-checked; objectType and subType are stored
		/// as given and later used as the lookup key for every target property definition.
		/// </summary>
		public DefaultBindingValidator(ObjectType objectType, string subType, IPropertyDefinitionStore propertyDefinitionStore, IEnumDefinitionStore enumDefinitionStore, IErrorInfoFactory errorInfoFactory, IValidationContext validationContext)
		{
			_objectType = objectType;
			_subType = subType;
			_errorInfoFactory = errorInfoFactory ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(errorInfoFactory));
			_validationContext = validationContext ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(validationContext));
			_propertyDefinitionStore = propertyDefinitionStore ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(propertyDefinitionStore));
			_enumDefinitionStore = enumDefinitionStore ?? throw new ArgumentNullException(nameof(enumDefinitionStore));
		}

		/// <summary>
		/// ValidateAsync is not async, so its argument checks throw directly to the caller instead
		/// of faulting the returned task. The value must be a BindingValue with at least one
		/// source.
		/// </summary>
		public Task<BindingValidationResult> ValidateAsync(PropertyInfo propertyToBeValidated, PropertyInfoCollection targetProperties)
		{
			if (propertyToBeValidated == null) throw new ArgumentNullException(nameof(propertyToBeValidated));
			if (targetProperties == null) throw new ArgumentNullException(nameof(targetProperties));

			if (!(propertyToBeValidated.Value is BindingValue bindingValue))
			{
				throw Bellero.Shared.Exceptions.ArgumentInvalid(nameof(propertyToBeValidated), $"Value of the '{propertyToBeValidated}' must be a binding value.");
			}

			if (bindingValue.BindingSources == null || bindingValue.BindingSources.Count == 0)
			{
				throw new InvalidDataException("BindingSources cannot be empty. Some flaws in binding creation.");
			}

			// From here on, BindingSources is known to be non-empty, which later code relies on,
			// for example the All check in ValidateAlarmGroupsBinding.
			return ValidateCoreAsync(propertyToBeValidated, bindingValue, targetProperties);
		}

		/// <summary>
		/// Checks run in order and return early. Undefined bindings are handled first, expression
		/// bindings are skipped, alarm groups have their own rule, and everything else needs a
		/// resolvable primary source whose object type matches the binding text before the indirect
		/// and common checks run.
		/// </summary>
		private async Task<BindingValidationResult> ValidateCoreAsync(PropertyInfo propertyToBeValidated, BindingValue bindingValue, PropertyInfoCollection targetProperties)
		{
			BindingValidationResult result = new BindingValidationResult();

			// An undefined binding only gets the undefined errors; no type or bindability checks
			// run on it.
			if (bindingValue.IsUndefined)
			{
				result.DefaultErrors.AddRange(CreateUndefinedErrorInfos(propertyToBeValidated, bindingValue));
				return result;
			}

			// Expression bindings are not validated here and return null instead of an empty
			// result, so callers must handle a null result.
			if (bindingValue.BindingType == Domain.Core.BindingSystem.BindingType.Expression) return null;

			if (bindingValue.BindingType == Domain.Core.BindingSystem.BindingType.AlarmGroups)
			{
				ErrorInfo errorInfo = ValidateAlarmGroupsBinding(propertyToBeValidated, bindingValue);
				if (errorInfo != null)
				{
					result.DefaultErrors.Add(errorInfo);
				}
				return result;
			}

			// isUndefined tells the two failures apart: a null source with isUndefined set reports
			// an undefined binding, otherwise the expression is treated as invalid.
			BindingSource primarySource = BindingValidationHelper.TryGetPrimarySource(bindingValue, out bool isUndefined);
			if (primarySource == null)
			{
				result.DefaultErrors.Add(CreateError(propertyToBeValidated, isUndefined ? "ERROR_MESSAGE_UNDEFINED" : "ERROR_MESSAGE_INVALID_EXPRESSION"));
				return result;
			}

			// The object type parsed from the binding text must agree with the resolved primary
			// source; on mismatch the source is still returned so the caller can show it.
			if (!IsTypeMatches(BindingTextHelper.GetPrimaryObjectType(bindingValue), primarySource.ObjectType))
			{
				result.DefaultErrors.Add(CreateError(propertyToBeValidated, "BUILD_ERROR_MESSAGE_INVALID_OBJECT"));
				result.PrimarySource = primarySource;
				return result;
			}

			// Indirect bindings are first checked for their index sources and literals; only if
			// that passes do they continue into the common checks with isIndirectBinding set.
			bool isIndirectBinding = ExpressionHelper.IsIndirectBinding(bindingValue);
			if (isIndirectBinding)
			{
				var errorInfo = await ValidateIndirectBindingAsync(propertyToBeValidated, bindingValue, primarySource).ConfigureAwait(false);

				if (errorInfo != null)
				{
					result.DefaultErrors.Add(errorInfo);
					result.PrimarySource = primarySource;
					return result;
				}
			}

			var common = await PerformCommonValidationsAsync(propertyToBeValidated, bindingValue, primarySource, targetProperties, isIndirectBinding).ConfigureAwait(false);
			// The primary source is attached to the common result here because
			// PerformCommonValidationsAsync builds its own result without it.
			common.PrimarySource = primarySource;
			return common;
		}

		/// <summary>
		/// Returns true on an exact match, and also when the text names ArrayIndirect while the
		/// source is ArrayIndirect, ProcessCell or LiveList. For example, ArrayIndirect text
		/// against a ProcessCell source matches, while ProcessCell text against an ArrayIndirect
		/// source does not. A null primary type never matches.
		/// </summary>
		private static bool IsTypeMatches(ObjectType? primaryType, ObjectType bindingSourceObjectType)
		{
			if (primaryType is null) return false;

			if (primaryType == bindingSourceObjectType) return true;

			if (primaryType == ObjectType.ArrayIndirect)
				return bindingSourceObjectType is ObjectType.ArrayIndirect or ObjectType.ProcessCell or ObjectType.LiveList;

			return false;
		}

		/// <summary>
		/// Can yield zero, one or two errors: one for a converter that has a name but no id, and
		/// one if any source lacks an object id or has an undefined property.
		/// </summary>
		private IEnumerable<ErrorInfo> CreateUndefinedErrorInfos(PropertyInfo propertyInfo, BindingValue bindingValue)
		{
			List<ErrorInfo> errors = new List<ErrorInfo>();

			if (!string.IsNullOrEmpty(bindingValue.ConverterName) && !bindingValue.ConverterId.HasValue)
			{
				errors.Add(CreateError(propertyInfo, "ERROR_MESSAGE_CONVERTER_UNDEFINED"));
			}

			if (bindingValue.BindingSources.Any(s => !s.ObjectId.HasValue || s.IsPropertyUndefined))
			{
				errors.Add(CreateError(propertyInfo, "ERROR_MESSAGE_UNDEFINED"));
			}

			return errors;
		}

		/// <summary>
		/// Resolves the target definition and type first, so every result from here carries
		/// TargetType even when it also carries an error. It then checks indirect permission,
		/// target bindability, presence of a source property, source bindability, and finally type
		/// compatibility.
		/// </summary>
		private async Task<BindingValidationResult> PerformCommonValidationsAsync(PropertyInfo propertyInfo, BindingValue bindingValue, BindingSource bindingSource, PropertyInfoCollection targetProperties, bool isIndirectBinding)
		{
			PropertyDefinition targetPropDef = GetPropertyDefinition(_objectType, _subType, propertyInfo.PropertyFullName);
			PrimitiveType targetType = GetTargetType(targetPropDef, propertyInfo.PropertyFullName, targetProperties);

			BindingValidationResult result = new BindingValidationResult { TargetType = targetType };

			// The binding is indirect but the target definition does not allow indirect binding,
			// so the expression is rejected as a whole.
			if (isIndirectBinding && !targetPropDef.BindingMetadata.AllowIndirectBinding)
			{
				result.DefaultErrors.Add(CreateError(propertyInfo, "ERROR_MESSAGE_INVALID_EXPRESSION"));
				return result;
			}

			ErrorInfo targetError = ValidateTarget(propertyInfo, targetPropDef, bindingValue);

			if (targetError != null)
			{
				result.DefaultErrors.Add(targetError);
				return result;
			}

			// A source property must be present exactly when one is required. A missing required
			// one gives NO_PROPERTY, and an unexpected one, as for an object-reference binding, is
			// reported as a type mismatch.
			bool isSourcePropRequired = IsSourcePropertyRequired(bindingValue.BindingType, targetPropDef, _objectType);
			bool isBindingSourcePropEmpty = string.IsNullOrEmpty(bindingSource.PropertyFullName);

			if (isSourcePropRequired)
			{
				if (isBindingSourcePropEmpty)
				{
					result.DefaultErrors.Add(CreateError(propertyInfo, "BUILD_ERROR_MESSAGE_NO_PROPERTY"));
					return result;
				}
			}
			else if (!isBindingSourcePropEmpty)
			{
				result.DefaultErrors.Add(CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH"));
				return result;
			}

			string sourcePropFullName = bindingSource.PropertyFullName;

			// Reached with an empty source property only when none is required. Member and
			// MemberArray sources are then checked through their Value property, and any other
			// object source has nothing to type-check, so a result with just the target type is
			// returned.
			if (isBindingSourcePropEmpty)
			{
				var bindingObjectType = bindingSource.ObjectType;
				if (bindingObjectType == ObjectType.Member || bindingObjectType == ObjectType.MemberArray)
				{
					sourcePropFullName = nameof(VariableProperty.Value);
				}
				else
				{
					return new BindingValidationResult { TargetType = targetType };
				}
			}

			// Throws PropertyDefinitionNotFoundException if the source object type has no
			// definition for this property, so a null definition is never passed on.
			PropertyDefinition sourcePropDef = GetPropertyDefinition(bindingSource.ObjectType, bindingSource.SubType, sourcePropFullName);

			ErrorInfo sourceError = ValidateSource(propertyInfo, sourcePropDef, targetPropDef, bindingValue, bindingSource);

			if (sourceError != null)
			{
				// The source definition is returned with the error so callers can still inspect
				// the rejected source property.
				result.DefaultErrors.Add(sourceError);
				result.SourceDefinition = sourcePropDef;
				return result;
			}

			PrimitiveType sourceType = await GetSourceTypeAsync(sourcePropDef, bindingSource).ConfigureAwait(false);

			// Errors found here do not stop the method; the source type and definition are still
			// recorded on the result before any error is added.
			ErrorInfo dataTypeError = await ValidatePropertyTypeMismatchAsync(propertyInfo, bindingValue, targetPropDef, targetType, sourceType).ConfigureAwait(false);

			// For Variable targets without a converter, and only when the basic check passed, a
			// stricter variable-to-variable map may still report a mismatch, possibly with a level
			// below Error.
			if (_objectType is ObjectType.Variable)
			{
				if (!bindingValue.ConverterId.HasValue && dataTypeError == null)
				{
					dataTypeError = ValidateVariableToVariableTypeCompatibility(propertyInfo, bindingSource, bindingValue, targetType, sourceType);
				}
			}

			result.SourceType = sourceType;
			result.SourceDefinition = sourcePropDef;

			if (dataTypeError != null)
			{
				result.DefaultErrors.Add(dataTypeError);
			}

			return result;
		}

		/// <summary>
		/// Lookups are scoped by the context's StoreInfo. A missing definition is an exception, not
		/// a validation error, so callers never need a null check.
		/// </summary>
		private PropertyDefinition GetPropertyDefinition(ObjectType objectType, string subType, string propertyFullName)
		{
			PropertyDefinition targetPropDef = _propertyDefinitionStore.GetPropertyDefinition(objectType, subType, propertyFullName, _validationContext.StoreInfo);

			return targetPropDef ?? throw new PropertyDefinitionNotFoundException(objectType, subType, propertyFullName);
		}

		/// <summary>
		/// Returns false for targets bound to a whole object, for object-reference and array-index
		/// bindings, and for an AlarmSet binding on a Member's Source property. Every other
		/// combination needs a source property name.
		/// </summary>
		private static bool IsSourcePropertyRequired(BindingType bindingType, PropertyDefinition targetDef, ObjectType objectType)
		{
			if (targetDef.BindingMetadata.BindToObject) return false;

			if (bindingType == BindingType.ObjectReference ||
				bindingType == BindingType.SourceArrayIndex ||
				bindingType == BindingType.TargetArrayIndex) return false;

			if (bindingType == BindingType.AlarmSet && objectType == ObjectType.Member && targetDef.PropertyName == "Source") return false;

			return true;
		}

		/// <summary>
		/// Undefined on either side is always a mismatch, for example a variable whose
		/// IsPrimitiveType flag is false. With a converter id, the converter's own rules decide;
		/// for converter-input and converter-object-id bindings the target is widened to Any first.
		/// </summary>
		private async Task<ErrorInfo> ValidatePropertyTypeMismatchAsync(PropertyInfo propertyInfo, BindingValue bindingValue, PropertyDefinition targetPropDef, PrimitiveType targetType, PrimitiveType sourceType)
		{
			if (targetType == PrimitiveType.Undefined || sourceType == PrimitiveType.Undefined)
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH");
			}

			if (bindingValue.ConverterId.HasValue)
			{
				if (!targetPropDef.BindingMetadata.AllowConverter)
				{
					return CreateError(propertyInfo, "ERROR_MESSAGE_CONVERTER_NOT_SUPPORTED");
				}

				if (bindingValue.BindingType is BindingType.ConverterInput or BindingType.ConverterObjectId)
				{
					targetType = PrimitiveType.Any;
				}

				return await ValidatePropertyTypeMismatchWithConverterAsync(propertyInfo, bindingValue, bindingValue.ConverterId.Value, targetType, sourceType, targetPropDef).ConfigureAwait(false);
			}

			// Without a converter id, these bindings feed a converter whose value is compared as a
			// string. A string source is rejected, and any other source is treated as String for
			// the basic comparison, so a Double source fits a String target but not an Int32
			// target.
			if (bindingValue.BindingType is BindingType.ConverterInput or BindingType.ConverterObjectId)
			{
				if (sourceType == PrimitiveType.String)
				{
					return CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH");
				}

				sourceType = PrimitiveType.String;
			}

			// Normal type comparison
			return ValidateBasicTypeCompatibility(sourceType, targetType, targetPropDef) != ErrorLevel.None ? CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH") : null;
		}

		/// <summary>
		/// Applies only to Property and SourceProperty bindings whose primary source is a Variable.
		/// The map is chosen by binding mode, where OneWay uses the one-way map and any other mode
		/// uses the two-way map, and it is looked up by source and target type.
		/// </summary>
		private ErrorInfo ValidateVariableToVariableTypeCompatibility(PropertyInfo propertyInfo, BindingSource primarySource, BindingValue bindingValue, PrimitiveType targetType, PrimitiveType sourceType)
		{
			switch (bindingValue.BindingType)
			{
				case Domain.Core.BindingSystem.BindingType.Property:
				case Domain.Core.BindingSystem.BindingType.SourceProperty:
					{
						switch (primarySource.ObjectType)
						{
							// Case of "Property To Property" or "Source Property To Property"
							case ObjectType.Variable:
								IBindingTypeErrorMap map = bindingValue.BindingMode == BindingMode.OneWay
									? BindingTypeErrorMapCollection.VariableToVariableOneWayMap
									: BindingTypeErrorMapCollection.VariableToVariableTwoWayMap;

								ErrorLevel errorLevel = map.GetErrorLevel(sourceType, targetType);

								// The map's level is passed through when a mismatch is found, so
								// the created error may carry a level below Error.
								return errorLevel == ErrorLevel.None ? null : CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH", errorLevel);
						}
						break;
					}
			}

			// All other binding types and source object types add no variable-to-variable error.
			return null;
		}

		/// <summary>
		/// A target's SupportedTypes list, when not empty, replaces the default rule entirely. The
		/// default rule only checks strings: String to String passes, String on just one side
		/// fails, and for example Int32 to Double passes because no numeric checks are made.
		/// </summary>
		private static ErrorLevel ValidateBasicTypeCompatibility(PrimitiveType sourceType, PrimitiveType targetType, PropertyDefinition targetPropDef)
		{
			// If the target property has its own type validations, perform them now.
			if (targetPropDef.BindingMetadata.SupportedTypes.Count > 0)
			{
				return ValidateSupportedTypes(targetPropDef.BindingMetadata.SupportedTypes, sourceType);
			}

			if (sourceType == PrimitiveType.String || targetType == PrimitiveType.String)
			{
				if (sourceType == targetType)
				{
					return ErrorLevel.None;
				}

				return ErrorLevel.Error;
			}

			// There is no basic type validation.
			return ErrorLevel.None;
		}

		/// <summary>
		/// The list holds type names as strings. "AnyPrimitive" accepts everything, an exact
		/// PrimitiveType name accepts that type, and "NumericTypes" accepts any source that
		/// PropertyTypes.IsNumeric reports as numeric; anything else is an Error.
		/// </summary>
		private static ErrorLevel ValidateSupportedTypes(ICollection<string> supportedTypes, PrimitiveType sourceType)
		{
			if (supportedTypes.Contains("AnyPrimitive"))
			{
				return ErrorLevel.None;
			}

			string sourceTypeAsString = sourceType.ToString();

			if (supportedTypes.Contains(sourceTypeAsString))
			{
				return ErrorLevel.None;
			}

			if (PropertyTypes.IsNumeric(sourceType) && supportedTypes.Contains("NumericTypes"))
			{
				return ErrorLevel.None;
			}

			return ErrorLevel.Error;
		}

		/// <summary>
		/// Loads the converter object's properties from the cache and parses its ConverterType; a
		/// missing converter or an unparsable type throws rather than producing a validation error.
		/// </summary>
		private async Task<ErrorInfo> ValidatePropertyTypeMismatchWithConverterAsync(PropertyInfo propertyInfo, BindingValue bindingValue, Guid converterId, PrimitiveType targetType, PrimitiveType sourceType, PropertyDefinition targetPropertyDef)
		{
			PropertyInfoCollection converterProperties = await _validationContext.Cache.GetPropertiesAsync(ObjectType.Converter, converterId).ConfigureAwait(false);

			if (converterProperties == null) throw new ObjectNotFoundException(converterId, ObjectType.Converter);

			if (!converterProperties.GetPropertyValueOrDefault(nameof(Converter.ConverterType), string.Empty).TryParseToEnum(out ConverterType converterType))
				throw Bellero.Shared.Exceptions.NotSupported("Invalid converter Type.");

			// TWO WAY Bindings with converter are supported for Generic and Unit converters only.
			if (converterType != ConverterType.Generic &&
				converterType != ConverterType.Unit &&
				bindingValue.BindingMode == BindingMode.TwoWay)
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_SOURCE_TWOWAYBINDING");
			}

			// Each converter kind compares different types: Range uses its declared from and to
			// types, Unit and Generic use the source and target types, and Expression uses its
			// output type. Other converter types pass without a type check.
			switch (converterType)
			{
				case ConverterType.Range:
					return ValidateRangeConverterMismatch(converterProperties, targetType, sourceType, targetPropertyDef, bindingValue, propertyInfo);
				case ConverterType.Unit:
					return ValidateUnitConverterMismatch(converterProperties, targetType, sourceType, targetPropertyDef, bindingValue, propertyInfo);
				case ConverterType.Generic:
					return ValidateGenericConverterMisMatch(targetType, sourceType, targetPropertyDef, propertyInfo);
				case ConverterType.Expression:
					return await ValidateExpressionConverterMismatchAsync(converterId, targetType, targetPropertyDef, converterProperties, sourceType, propertyInfo).ConfigureAwait(false);
				default:
					return null;
			}
		}

		/// <summary>
		/// With no SupportedTypes, any Boolean or String on either side is a mismatch and all other
		/// pairs pass, for example Int32 to Double passes and Double to Boolean fails.
		/// </summary>
		private ErrorInfo ValidateGenericConverterMisMatch(PrimitiveType targetType, PrimitiveType sourceType, PropertyDefinition targetPropDef, PropertyInfo propertyInfo)
		{
			ErrorLevel errorLevel;

			if (targetPropDef.BindingMetadata.SupportedTypes.Count > 0)
			{
				errorLevel = ValidateSupportedTypes(targetPropDef.BindingMetadata.SupportedTypes, sourceType);
			}
			else
			{
				bool targeTypeError = targetType is PrimitiveType.Boolean or PrimitiveType.String;
				if (!targeTypeError)
				{
					targeTypeError = sourceType is PrimitiveType.Boolean or PrimitiveType.String;
				}

				errorLevel = targeTypeError ? ErrorLevel.Error : ErrorLevel.None;
			}

			return GetDataTypMismatchError(propertyInfo, errorLevel);
		}

		/// <summary>
		/// The converter's ToType, mapped to a primitive type, is checked against the target, and
		/// its FromType against the actual source through the range-converter map. For example,
		/// ToType Percent maps to Double, which passes against an Int32 target because the basic
		/// rule only checks strings.
		/// </summary>
		private ErrorInfo ValidateRangeConverterMismatch(PropertyInfoCollection converterProperties, PrimitiveType targetType, PrimitiveType sourceType, PropertyDefinition targetPropertyDef, BindingValue bindingValue, PropertyInfo propertyInfo)
		{
			(PrimitiveType type, RangeDataType range) = GetConverterRangePropertyType(converterProperties, nameof(RangeConverter.ToType));

			// When the RangeType is "time", we cannot assert that the binding source has (or will have) the same type.
			// This should be treated as if we don't know the type of the binding source.
			var errorLevel = bindingValue.BindingType is BindingType.ConverterInput or BindingType.ConverterObjectId && range == RangeDataType.Time
				? ErrorLevel.None
				: ValidateBasicTypeCompatibility(type, targetType, targetPropertyDef);

			// This error keeps the level from the basic check, unlike the FromType check below,
			// which goes through GetDataTypMismatchError.
			if (errorLevel != ErrorLevel.None)
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH", errorLevel);
			}

			(PrimitiveType typeFrom, _) = GetConverterRangePropertyType(converterProperties, nameof(RangeConverter.FromType));

			// The key pairs the converter's declared input type with the real source type, and the
			// map's entry supplies the level for that pair.
			BindingTypeErrorMapKey key = new BindingTypeErrorMapKey(typeFrom, sourceType);
			BindingTypeErrorMapCollection.RangeConverterMap.TryGetValue(key, out BindingTypeErrorMap map);
			errorLevel = map.ErrorLevel;

			return GetDataTypMismatchError(propertyInfo, errorLevel);
		}

		/// <summary>
		/// Reads the named range-type property of the converter. A value that does not parse as
		/// RangeDataType throws NotSupported.
		/// </summary>
		private static (PrimitiveType primitiveType, RangeDataType rangeDataType) GetConverterRangePropertyType(PropertyInfoCollection converterProperties, string propertyFullName)
		{
			if (!converterProperties.GetPropertyValueOrDefault(propertyFullName, string.Empty).TryParseToEnum(out RangeDataType rangeDataType))
				throw Bellero.Shared.Exceptions.NotSupported("Invalid range type specified in converter.");

			return (GetRangeConverterType(rangeDataType), rangeDataType);
		}

		/// <summary>
		/// Int64, Number and Percent all map to Double, and Text and Time both map to String;
		/// unknown values give Undefined, which the basic check does not reject on its own.
		/// </summary>
		private static PrimitiveType GetRangeConverterType(RangeDataType type)
		{
			switch (type)
			{
				case RangeDataType.Int32:
					return PrimitiveType.Int32;
				case RangeDataType.Int64:
				case RangeDataType.Number:
				case RangeDataType.Percent:
					return PrimitiveType.Double;
				case RangeDataType.Boolean:
					return PrimitiveType.Boolean;
				case RangeDataType.Text:
					return PrimitiveType.String;
				case RangeDataType.Time:
					return PrimitiveType.String;
				default:
					return PrimitiveType.Undefined;
			}
		}

		/// <summary>
		/// A string source is never valid for a unit converter. When UnitDisplay is set, a String
		/// target is accepted for one-way use but rejected for two-way; otherwise the generic
		/// converter rules apply, so a String target without display fails there.
		/// </summary>
		private ErrorInfo ValidateUnitConverterMismatch(PropertyInfoCollection converterProperties, PrimitiveType targetType, PrimitiveType sourceType, PropertyDefinition targetPropertyDef, BindingValue bindingValue, PropertyInfo propertyInfo)
		{
			if (sourceType == PrimitiveType.String)
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH");
			}

			bool toDisplay = converterProperties.GetPropertyValueOrDefault(nameof(UnitConverter.UnitDisplay), false);

			if (toDisplay)
			{
				if (bindingValue.BindingMode == BindingMode.TwoWay && targetType == PrimitiveType.String)
				{
					return CreateError(propertyInfo, "ERROR_TWOWAY_UNSUPPORTED");
				}

				if (targetType == PrimitiveType.String)
				{
					// Double source and string target bindable with unit display converters
					return null;
				}
			}

			return ValidateGenericConverterMisMatch(targetType, sourceType, targetPropertyDef, propertyInfo);
		}

		/// <summary>
		/// Only whether the level is None matters here; the created error uses CreateError's
		/// default level regardless of the level passed in.
		/// </summary>
		private ErrorInfo GetDataTypMismatchError(PropertyInfo propertyInfo, ErrorLevel errorLevel)
		{
			if (errorLevel != ErrorLevel.None)
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH");
			}

			return null;
		}

		/// <summary>
		/// Uses the converter's cached output type. The expression "[FromData]" passes the input
		/// through, so its output takes the binding source's type instead. An Undefined output type
		/// is always a mismatch.
		/// </summary>
		private async Task<ErrorInfo> ValidateExpressionConverterMismatchAsync(Guid converterId, PrimitiveType targetPropertyType, PropertyDefinition targetPropertyDef, PropertyInfoCollection propertyValues, PrimitiveType sourceType, PropertyInfo propertyInfo)
		{
			PrimitiveType converterOutputType = await _validationContext.ConverterTypeCache.GetConverterOutputTypeAsync(converterId, CancellationToken.None).ConfigureAwait(false);

			// The output of a "[FromData]" expression takes the type of its input binding's source.
			if (propertyValues.TryGetPropertyValue(nameof(ExpressionConverter.Expression), out string expression))
			{
				if(expression == "[FromData]")
				{
					converterOutputType = sourceType;
				}
			}

			ErrorLevel errorLevel = converterOutputType == PrimitiveType.Undefined
				? ErrorLevel.Error
				: ValidateBasicTypeCompatibility(converterOutputType, targetPropertyType, targetPropertyDef);

			return GetDataTypMismatchError(propertyInfo, errorLevel);
		}

		/// <summary>
		/// Member and MemberArray targets may have a value type set per object, so their type is
		/// read from the object's own properties; every other target uses the type in its property
		/// definition.
		/// </summary>
		private PrimitiveType GetTargetType(PropertyDefinition targetPropDef, string propertyFullName, PropertyInfoCollection allPropertyValues)
		{
			switch (_objectType)
			{
				case ObjectType.MemberArray:
				case ObjectType.Member:
					return GetVariableType(targetPropDef, propertyFullName, allPropertyValues);
				default:
					return ConvertToPrimitiveType(targetPropDef.PropertyType);
			}
		}

		/// <summary>
		/// Value, Min, Max and InitialValue take the variable's configured data type; every other
		/// variable property has a fixed type from its definition.
		/// </summary>
		private PrimitiveType GetVariableType(PropertyDefinition propertyDefinition, string propertyFullName, PropertyInfoCollection variableProperties)
		{
			if (propertyFullName == "Value" ||
				propertyFullName == "Min" ||
				propertyFullName == "Max" ||
				propertyFullName == "InitialValue")
			{
				return GetVariableDynamicPropertyType(variableProperties);
			}

			return ConvertToPrimitiveType(propertyDefinition.PropertyType);
		}

		/// <summary>
		/// A variable not flagged as primitive gives Undefined, which
		/// ValidatePropertyTypeMismatchAsync later reports as a type mismatch.
		/// </summary>
		private static PrimitiveType GetVariableDynamicPropertyType(PropertyInfoCollection variableProperties)
		{
			if (!variableProperties.GetPropertyValueOrDefault(nameof(VariableProperty.IsPrimitiveType), false))
			{
				return PrimitiveType.Undefined;
			}

			return PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(variableProperties.GetPropertyValueOrDefault(nameof(VariableProperty.DataType), string.Empty));
		}

		/// <summary>
		/// Variable and ingredient sources can carry a type configured per object and need a cache
		/// lookup; every other source type is taken from its property definition.
		/// </summary>
		private Task<PrimitiveType> GetSourceTypeAsync(PropertyDefinition sourceDefinition, BindingSource bindingSource)
		{
			switch (bindingSource.ObjectType)
			{
				case ObjectType.Variable:
					return GetVariableTypeAsync(sourceDefinition, bindingSource);
				case ObjectType.Ingredient:
					return GetIngredientTypeAsync(sourceDefinition, bindingSource);
				default:
					return Task.FromResult(ConvertToPrimitiveType(sourceDefinition.PropertyType));
			}
		}

		/// <summary>
		/// An empty source property means the variable itself, so it is read as Value. For the
		/// value-like properties, a missing source info or an array variable gives Undefined, which
		/// leads to a type mismatch.
		/// </summary>
		private async Task<PrimitiveType> GetVariableTypeAsync(PropertyDefinition sourceDefinition, BindingSource bindingSource)
		{
			string variableProp = string.IsNullOrEmpty(bindingSource.PropertyFullName) ? nameof(VariableProperty.Value) : bindingSource.PropertyFullName;

			if (variableProp == nameof(VariableProperty.Value)
				|| variableProp == nameof(VariableProperty.Min)
				|| variableProp == nameof(VariableProperty.Max)
				|| variableProp == nameof(VariableProperty.InitialValue))
			{
				VariableSourceInfo variableSource = await BindingValidationHelper.GetVariableSourceInfoAsync(bindingSource, _validationContext).ConfigureAwait(false);

				if (variableSource == null) return PrimitiveType.Undefined;

				if (variableSource.IsArray) return PrimitiveType.Undefined;

				return variableSource.PrimitiveType;
			}

			return ConvertToPrimitiveType(sourceDefinition.PropertyType);
		}

		/// <summary>
		/// Only an ingredient's Value has a configured type, read from the ingredient's
		/// VariableType property; a missing VariableType gives Undefined.
		/// </summary>
		private async Task<PrimitiveType> GetIngredientTypeAsync(PropertyDefinition sourceDefinition, BindingSource bindingSource)
		{
			if (bindingSource.PropertyFullName != nameof(IngredientProperty.Value))
			{
				return ConvertToPrimitiveType(sourceDefinition.PropertyType);
			}

			PropertyInfoCollection properties = await GetSourcePropertiesAsync(bindingSource).ConfigureAwait(false);

			if (!properties.TryGetPropertyValue(nameof(IngredientProperty.VariableType), out string variableType))
			{
				return PrimitiveType.Undefined;
			}

			return PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(variableType);
		}

		/// <summary>
		/// The screen id is passed along with the object type and id when the source object's
		/// properties are fetched.
		/// </summary>
		private Task<PropertyInfoCollection> GetSourcePropertiesAsync(BindingSource bindingSource)
		{
			Guid sourceId = GetSourceId(bindingSource);

			return _validationContext.Cache.GetPropertiesAsync(bindingSource.ObjectType, sourceId, bindingSource.ScreenId);
		}

		/// <summary>
		/// A source without an object id cannot be loaded, so this throws InvalidOperation rather
		/// than returning a value.
		/// </summary>
		private static Guid GetSourceId(BindingSource bindingSource)
		{
			if (!bindingSource.ObjectId.HasValue)
			{
				throw Bellero.Shared.Exceptions.InvalidOperation("Binding source object id cannot be null. This must be checked in undefined error.");
			}

			return bindingSource.ObjectId.GetValueOrDefault();
		}

		/// <summary>
		/// A name that parses as a PrimitiveType is used directly. Otherwise it is looked up as an
		/// enum and mapped through the runtime type of the first non-null value definition; First
		/// needs at least one such value. Unknown names give Undefined.
		/// </summary>
		private PrimitiveType ConvertToPrimitiveType(string propertyType)
		{
			if (propertyType.TryParseToEnum(out PrimitiveType primitiveType)) return primitiveType;

			// Convert enum type to underlying primitive type
			EnumDefinition enumDefinition = _enumDefinitionStore.GetEnumDefinition(propertyType);

			if (enumDefinition == null) return PrimitiveType.Undefined;

			return PrimitiveValueConverter.ToPrimitiveType(enumDefinition.ValueDefinitions.First(d => d.Value != null).Value.GetType()).GetValueOrDefault();
		}

		/// <summary>
		/// The target must pass the usual bindability checks, and every source must be an
		/// ActiveAlarmFilter or AlarmCondition object with no property name; any other source makes
		/// it a type mismatch.
		/// </summary>
		private ErrorInfo ValidateAlarmGroupsBinding(PropertyInfo propertyInfo, BindingValue bindingValue)
		{
			ErrorInfo error = ValidateTarget(propertyInfo, bindingValue);

			if (error != null) return error;

			if (bindingValue.BindingSources.All(s => (s.ObjectType == ObjectType.ActiveAlarmFilter || s.ObjectType == ObjectType.AlarmCondition) && string.IsNullOrEmpty(s.PropertyFullName)))
			{
				return null;
			}

			return CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH");
		}

		/// <summary>
		/// Resolves the target definition from this validator's object type and sub type, for
		/// callers that do not already have it.
		/// </summary>
		private ErrorInfo ValidateTarget(PropertyInfo propertyInfo, BindingValue bindingValue)
		{
			PropertyDefinition propertyDef = GetPropertyDefinition(_objectType, _subType, propertyInfo.PropertyFullName);

			return ValidateTarget(propertyInfo, propertyDef, bindingValue);
		}

		/// <summary>
		/// All rejections share the TARGET_BINDABLE message. The target must allow binding writes,
		/// allow two-way mode when the binding is two-way, and list the binding type among its
		/// supported sources.
		/// </summary>
		private ErrorInfo ValidateTarget(PropertyInfo propertyInfo, PropertyDefinition targetDefinition, BindingValue bindingValue)
		{
			if (!targetDefinition.WriteMode.HasFlag(WriteMode.Binding))
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TARGET_BINDABLE");
			}

			if (bindingValue.BindingMode == BindingMode.TwoWay && targetDefinition.SupportedBindingMode != BindingMode.TwoWay)
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TARGET_BINDABLE");
			}

			if (!targetDefinition.SupportedBindingSources.Contains(bindingValue.BindingType))
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TARGET_BINDABLE");
			}

			// A converter is rejected only when both its id and name are set and the target
			// disallows converters or binds to a whole object.
			if (!targetDefinition.BindingMetadata.AllowConverter || targetDefinition.BindingMetadata.BindToObject)
			{
				if (bindingValue.ConverterId.HasValue && !string.IsNullOrEmpty(bindingValue.ConverterName))
				{
					return CreateError(propertyInfo, "ERROR_MESSAGE_TARGET_BINDABLE");
				}
			}

			// This text-based check rejects array-indirect syntax even where ExpressionHelper did
			// not flag the binding as indirect.
			if (!targetDefinition.BindingMetadata.AllowIndirectBinding && BindingHelper.IsArrayIndirect(bindingValue.BindingText))
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TARGET_BINDABLE");
			}

			return null;
		}

		/// <summary>
		/// The source property must be allowed as a binding source. A two-way binding also needs a
		/// source that supports two-way mode and allows binding writes, and a target bound to a
		/// whole object must not name a source property.
		/// </summary>
		private ErrorInfo ValidateSource(PropertyInfo propertyInfo, PropertyDefinition sourcePropDef, PropertyDefinition targetPropDef, BindingValue bindingValue, BindingSource bindingSource)
		{
			if (!sourcePropDef.AllowAsBindingSource)
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_SOURCE_BINDABLE", args: bindingSource.PropertyFullName);
			}

			if (bindingValue.BindingMode == BindingMode.TwoWay)
			{
				if(sourcePropDef.SupportedBindingMode != BindingMode.TwoWay)
				{
					return CreateError(propertyInfo, "ERROR_MESSAGE_SOURCE_TWOWAYBINDING", args: sourcePropDef.PropertyName);
				}

				if (!sourcePropDef.WriteMode.HasFlag(WriteMode.Binding))
				{
					return CreateError(propertyInfo, "ERROR_MESSAGE_SOURCE_TWOWAYBINDING", args: sourcePropDef.PropertyName);
				}
			}

			if (targetPropDef.BindingMetadata.BindToObject && !string.IsNullOrEmpty(bindingSource.PropertyFullName))
			{
				return CreateError(propertyInfo, "ERROR_MESSAGE_TARGET_BINDABLE");
			}

			return null;
		}

		/// <summary>
		/// Every source other than the primary one serves as an array index. It must name a
		/// property, belong to one of SupportedArrayIndirectObjectTypes, and have a type listed as
		/// usable for indexing. The first failing source stops the loop.
		/// </summary>
		private async Task<ErrorInfo> ValidateIndirectBindingAsync(PropertyInfo propertyInfo, BindingValue bindingValue, BindingSource primarySource)
		{
			ErrorInfo sourceError = null;
			// Validate each source's type
			foreach (BindingSource source in bindingValue.BindingSources.Where(source => source != primarySource))
			{
				if (string.IsNullOrEmpty(source.PropertyFullName))
				{
					sourceError = CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH");
					break;
				}

				if (!SupportedArrayIndirectObjectTypes.Contains(source.ObjectType))
				{
					string sourcePropertyProperty = source.ObjectFullName.AppendPropertyName(source.PropertyFullName);

					// The message args here are the source's object type name and its full
					// object.property path, so CreateError does not substitute the target property
					// name.
					sourceError = CreateError(propertyInfo, "BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE", ErrorLevel.Error, PrimitiveValueConverter.ConvertToString(source.ObjectType), sourcePropertyProperty);
					break;
				}

				PropertyDefinition sourcePropertyDefinition = GetPropertyDefinition(source.ObjectType, source.SubType, source.PropertyFullName);

				PrimitiveType type = await GetSourceTypeAsync(sourcePropertyDefinition, source).ConfigureAwait(false);
				if (!ExpressionHelper.GetSupportedNumericTypeForIndexing().Contains(type))
				{
					sourceError = CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH");
					break;
				}
			}

			// Only an Error-level source error ends the method early; otherwise the literal check
			// below decides the result.
			if (sourceError != null && sourceError.ErrorLevel == ErrorLevel.Error) return sourceError;

			// Validate the literals
			ScriptNode nonIdentifier = ExpressionHelper.GetScriptNodeByExpression(bindingValue.BindingText, out SyntaxParseResult syntaxParseResult)
				.Flatten()
				.FirstOrDefault(x => x is TrueLiteralExpressionNode or FalseLiteralExpressionNode or CharacterLiteralExpressionNode or StringLiteralExpressionNode);

			return nonIdentifier != null ? CreateError(propertyInfo, "ERROR_MESSAGE_TYPE_MISMATCH") : null;
		}

		/// <summary>
		/// When no message args are given, the target property's full name is used as the single
		/// argument. Explicit args replace it, and an explicit null array is passed to the factory
		/// unchanged.
		/// </summary>
		private ErrorInfo CreateError(PropertyInfo propertyInfo, string message, ErrorLevel errorLevel = ErrorLevel.Error, params object[] args)
		{
			if (args != null && args.Length == 0)
			{
				args = [propertyInfo.PropertyFullName];
			}
			return _errorInfoFactory.CreateError(message, errorLevel, propertyInfo, args);
		}

		/// <summary>
		/// Object types that may appear as index sources inside an indirect binding; other object
		/// types get BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE.
		/// </summary>
		private static readonly HashSet<ObjectType> SupportedArrayIndirectObjectTypes = new HashSet<ObjectType>
		{
			ObjectType.Member,
			ObjectType.MemberArray,
			ObjectType.ArrayElementIndirect,
			ObjectType.ArrayIndirect,
			ObjectType.ProcessCell,
			ObjectType.LiveList,
		};

		/// <summary>
		/// Object type of the target, used both to find target property definitions and to pick
		/// target-type and variable-specific rules.
		/// </summary>
		private readonly ObjectType _objectType;
		private readonly string _subType;
		private readonly IPropertyDefinitionStore _propertyDefinitionStore;
		private readonly IEnumDefinitionStore _enumDefinitionStore;
		private readonly IErrorInfoFactory _errorInfoFactory;
		private readonly IValidationContext _validationContext;
	}
}
