/*
 * Validates recipe ingredients in two ways. The property-level ValidateAsync resolves the variable
 * bound to an ingredient's Value from the validation cache and builds a RecipeDataValidationParams
 * from the variable's type and Min/Max and the ingredient's own input range. It then checks every
 * Guid-named property value against the chosen bounds. The cross-data ValidateAsync loads variable
 * bindings for ingredients under the changed groups. It reports every ingredient that shares a
 * binding text with another ingredient under the same first parent id.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using static Bellero.Shared.Exceptions;
using static Domain.Core.ValidationSystem.OperatorEvaluator;


namespace Domain.Core.RecipeManagement
{
    internal class IngredientValidator : IValidator, ICrossDataValidator
    {
        private readonly IErrorInfoFactory _errorInfoFactory;
        private readonly IValidationContext _validationContext;

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException.
        /// </summary>
        public IngredientValidator(IValidationContext validationContext, IErrorInfoFactory errorInfoFactory)
        {
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            _errorInfoFactory = errorInfoFactory ?? throw ArgumentNull(nameof(errorInfoFactory)); 
        }

        public async Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues)
        {
            // Comparing IsUndefined with false also covers a null binding value, so a missing
            // Value property means no variable lookup.
            var propertyValue = allPropertyValues.GetPropertyValueOrDefault<BindingValue>(nameof(Ingredient.Value));
            var variableId = propertyValue?.IsUndefined == false
                         ? propertyValue.BindingSources.FirstOrDefault()?.ObjectId
                         : default;
            // Without a variable the params keep their defaults, so the later type checks decide
            // whether anything is validated.
            var variableProperties = variableId != null
                                   ? await _validationContext.Cache.GetPropertiesAsync(ObjectType.Variable, variableId.Value).ConfigureAwait(false)
                                   : null;

            var recipeDataValidationParams = GetParametersForRecipeDataValidation(allPropertyValues, variableProperties);
            return ValidateRecipeData(allPropertyValues, recipeDataValidationParams);
        }

        private static RecipeDataValidationParams GetParametersForRecipeDataValidation(PropertyInfoCollection allPropertyValues, PropertyInfoCollection variableProperties)
        {
            var recipeDataValidationParams = new RecipeDataValidationParams();

            if (variableProperties != null)
            {
                var variableDataType = variableProperties.GetPropertyValueOrDefault<string>("DataType", string.Empty);
                recipeDataValidationParams.VariableMin = variableProperties.TryGetPropertyValue("Min", out var variableMinValue) ? variableMinValue : null;
                recipeDataValidationParams.VariableMax = variableProperties.TryGetPropertyValue("Max", out var variableMaxValue) ? variableMaxValue : null;
                if (!string.IsNullOrEmpty(variableDataType) && variableDataType!.TryParseToEnum(out VariableTypes variableType))
                {
                    recipeDataValidationParams.VariableType = variableType;
                }
            }

            // Non-numeric types return early with ValidateRange still false, so the ingredient's
            // input range is never read for them.
            if (!recipeDataValidationParams.VariableType.IsNumericVariableType())
            {
                return recipeDataValidationParams;
            }

            if (allPropertyValues.TryGetValue("OverwriteInputRange", out var overwriteInputRangePropertyInfo))
            {
                recipeDataValidationParams.OverwriteInputRange = (bool)overwriteInputRangePropertyInfo.Value;
            }

            if (allPropertyValues.TryGetValue("InputMin", out var inputMinPropertyInfo))
            {
                recipeDataValidationParams.InputMin = inputMinPropertyInfo.Value;
            }

            if (allPropertyValues.TryGetValue("InputMax", out var inputMaxPropertyInfo))
            {
                recipeDataValidationParams.InputMax = inputMaxPropertyInfo.Value;
            }

            recipeDataValidationParams.ValidateRange = true;
            return recipeDataValidationParams;
        }

        private IList<ErrorInfo> ValidateRecipeData(PropertyInfoCollection allPropertyValues, RecipeDataValidationParams validationParams)
        {
            // An input bound that is null or prints as empty counts as unset and falls back to the
            // variable's own bound.
            if (validationParams.InputMax == null || string.IsNullOrEmpty(validationParams.InputMax.ToString()))
            {
                validationParams.InputMax = validationParams.VariableMax;
            }

            if (validationParams.InputMin == null || string.IsNullOrEmpty(validationParams.InputMin.ToString()))
            {
                validationParams.InputMin = validationParams.VariableMin;
            }

            // The variable's own Min and Max are first checked against the data type's limits, so
            // an out-of-type variable bound is replaced by the type limit below.
            validationParams.IsValidVariableMinValue = Between(validationParams.VariableMin, validationParams.DataTypeMin, validationParams.DataTypeMax, validationParams.VariableType.ToPrimitiveType(), false, true, false);
            validationParams.IsValidVariableMaxValue = Between(validationParams.VariableMax, validationParams.DataTypeMin, validationParams.DataTypeMax, validationParams.VariableType.ToPrimitiveType(), false, false, true);

            // Input bounds are checked against the effective variable range; for example, with a
            // valid variable range of 0..100, an InputMin that Between accepts, such as 10, is
            // kept, and a rejected one falls back to 0 in GetMinValueToValidate.
            validationParams.IsValidMinValue = Between(validationParams.InputMin, validationParams.IsValidVariableMinValue ? validationParams.VariableMin : validationParams.DataTypeMin, validationParams.IsValidVariableMaxValue ? validationParams.VariableMax : validationParams.DataTypeMax, validationParams.VariableType.ToPrimitiveType(), false, true, false);
            validationParams.IsValidMaxValue = Between(validationParams.InputMax, validationParams.IsValidVariableMinValue ? validationParams.VariableMin : validationParams.DataTypeMin, validationParams.IsValidVariableMaxValue ? validationParams.VariableMax : validationParams.DataTypeMax, validationParams.VariableType.ToPrimitiveType(), false, false, true);

            var minValueToValidate = GetMinValueToValidate(validationParams);
            var maxValueToValidate = GetMaxValueToValidate(validationParams);

            // Only properties whose full name converts to a Guid are treated as recipe data
            // values; null results mean no error for that value.
            return allPropertyValues.Where(p => p.PropertyFullName.TryConvert(out Guid _))
                                    .Select(p => GetValidateErrorForRecipeData(p, validationParams, minValueToValidate, maxValueToValidate)).Where(e => e != null)
                                    .ToList();
        }

        private ErrorInfo GetValidateErrorForRecipeData(PropertyInfo propertyInfo, RecipeDataValidationParams validationParams, object minValueToValidate, object maxValueToValidate)
        {
            // Undefined, String and BLOB types are exempt from both the format check and the range
            // check.
            if ((validationParams.VariableType == VariableTypes.Undefined)
                || (validationParams.VariableType == VariableTypes.String)
                || (validationParams.VariableType == VariableTypes.BLOB))
            {
                return null;
            }

            if (propertyInfo.Value.IsEmpty())
            {
                return _errorInfoFactory.CreateError("ERROR_MESSAGE_VALIDATE_RECIPEVALUE_EMPTY", ErrorLevel.Error, propertyInfo, null);
            }

            // When ValidateRange is false, only the format is checked: the value must parse to the
            // variable type.
            if (!validationParams.ValidateRange)
            {
                return validationParams.VariableType.ParseValue(propertyInfo.Value) != null
                    ? null
                    : _errorInfoFactory.CreateError("ERROR_MESSAGE_INVALID_FORMAT", ErrorLevel.Error, propertyInfo, null);
            }

            // The chosen min and max are inclusive bounds here, unlike the one-sided flags used
            // when checking the bounds themselves.
            if (Between(propertyInfo.Value, minValueToValidate, maxValueToValidate, validationParams.VariableType.ToPrimitiveType(), false, true, true))
            {
                return null;
            }

            // The range error carries the "RecipeData" label and the bounds actually applied, for
            // use in the message.
            var parameters = new List<object> { "RecipeData", minValueToValidate, maxValueToValidate };
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "ERROR_MESSAGE_RANGE",
                PropertyFullName = propertyInfo.PropertyFullName,
                Metadata = new Dictionary<string, object> { { "Parameters", parameters } },
            };
        }

        /// <summary>
        /// With OverwriteInputRange set, the ingredient's InputMin is ignored and the variable's
        /// Min is used if valid, otherwise the data type minimum; without it, a valid InputMin
        /// wins.
        /// </summary>
        private static object GetMinValueToValidate(RecipeDataValidationParams validationParams)
        {
            if (validationParams.OverwriteInputRange)
            {
                return validationParams.IsValidVariableMinValue ? validationParams.VariableMin : validationParams.DataTypeMin;
            }

            if (validationParams.IsValidMinValue)
            {
                return validationParams.InputMin;
            }

            return validationParams.IsValidVariableMinValue ? validationParams.VariableMin : validationParams.DataTypeMin;
        }

        /// <summary>
        /// Mirrors GetMinValueToValidate for the upper bound, with the same order of preference.
        /// </summary>
        private static object GetMaxValueToValidate(RecipeDataValidationParams validationParams)
        {
            if (validationParams.OverwriteInputRange)
            {
                return validationParams.IsValidVariableMaxValue ? validationParams.VariableMax : validationParams.DataTypeMax;
            }

            if (validationParams.IsValidMaxValue)
            {
                return validationParams.InputMax;
            }

            return validationParams.IsValidVariableMaxValue ? validationParams.VariableMax : validationParams.DataTypeMax;
        }

        /// <summary>
        /// The null check runs before the async core, so a null argument throws at the call site
        /// rather than inside the returned task.
        /// </summary>
        public Task<ICollection<ErrorInfo>> ValidateAsync(IEnumerable<ChangeInfo> changes)
        {
            if (changes == null) throw new ArgumentNullException(nameof(changes));

            return ValidateCoreAsync(changes);
        }

         private async Task<ICollection<ErrorInfo>> ValidateCoreAsync(IEnumerable<ChangeInfo> changes)
        {
            var bindingManager = _validationContext.ServiceFactory.GetService<IBindingServiceInternal>(_validationContext.StoreInfo);
            var errors = new List<ErrorInfo>();

            // Each change's group id is its first parent id; the set drives the binding filter
            // and, as a list, the leading error's ParentIds.
            var groupIdsSet = changes.Select(GetGroupId).ToHashedSet();
            var groupIds = groupIdsSet.ToList();
            // This entry is always added first, before any bindings are read, so the result is
            // never empty; it sets no ErrorLevel.
            var dskEntryFieldError = new ErrorInfo { ErrorMessageKey = "ERROR_MESSAGE_VARIABLENAMEMATCH_RECIPE_GROUP", ParentIds = groupIds };
            errors.Add(dskEntryFieldError);

            // Targets must be ingredients with at least one parent id among the changed groups,
            // and only variable bindings on the Value property count.
            Expression<Func<IBindingTargetFilter, bool>> standardBindingSourceFilter = t => (int)t.ObjectType == (int)ObjectType.Ingredient
                                                                         && t.ParentIds.Any(groupIdsSet.Contains);

            Expression<Func<IBindingFilter, bool>> bindingFilter = b => b.Type == BindingType.Variable && b.TargetProperty == nameof(Ingredient.Value);
            var bindings = await bindingManager.GetByTargetFilterAsync<Binding>(standardBindingSourceFilter, bindingFilter, null, default).ConfigureAwait(false);

            // Keyed by the target's first parent id and binding text; the first binding per key is
            // held as a Success entry outside the error list.
            var targetsCount = new Dictionary<(Guid, string), ErrorInfo>();
            foreach (var binding in bindings)
            {
                var recipeFamilyId = binding.BindingTarget.ParentIds[0];
                var targetKey = (recipeFamilyId, binding.BindingText);
                if (!targetsCount.TryGetValue(targetKey, out var targetError))
                {
                    targetsCount.Add(targetKey, CreateError(binding, ErrorLevel.Success));
                }
                else
                {
                    // On the first duplicate the held entry is flipped to Error and added once,
                    // then each duplicate is added too; for example, three ingredients sharing a
                    // text yield three errors.
                    if (targetError.ErrorLevel == ErrorLevel.Success)
                    {
                        targetError.ErrorLevel = ErrorLevel.Error;
                        errors.Add(targetError);
                    }
                    errors.Add(CreateError(binding, ErrorLevel.Error));
                }
            }

            return errors;
        }

        private static Guid GetGroupId(ChangeInfo change)
        {
            return GetGroupId(change.ParentIds);
        }

        /// <summary>
        /// Throws only when the list itself is null; an empty list yields Guid.Empty through
        /// FirstOrDefault.
        /// </summary>
        private static Guid GetGroupId(IList<Guid> parentIds)
        {
            var groupId = parentIds?.FirstOrDefault();
            if (groupId == null)
            {
                throw ArgumentInvalid(nameof(parentIds), "Group Id not found in parentIds");
            }

            return groupId.Value;
        }

        /// <summary>
        /// Identifies the offending ingredient by target name, id, parent ids and property, under
        /// the same message key as the leading entry.
        /// </summary>
        private static ErrorInfo CreateError(Binding binding, ErrorLevel errorLevel)
        {
            return new ErrorInfo
            {
                ErrorLevel = errorLevel,
                ErrorMessageKey = "ERROR_MESSAGE_VARIABLENAMEMATCH_RECIPE_GROUP",
                ObjectFullName = binding.BindingTarget.ObjectFullName,
                ObjectUniqueId = binding.BindingTarget.ObjectId,
                ObjectType = ObjectType.Ingredient,
                ParentIds = binding.BindingTarget.ParentIds,
                PropertyFullName = binding.BindingTarget.PropertyFullName
            };
        }
    }
}
