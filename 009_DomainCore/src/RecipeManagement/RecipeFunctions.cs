using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.RecipeManagement
{
    [CustomFunctionProvider(false)]
    public static class RecipeFunctions
    {
        /// <summary>
        /// Upper bound in characters for the Label checked by ValidateLabelLength.
        /// </summary>
        internal const int RecipeFamilyLabelMaxLength = 512;

        /// <summary>
        /// Checks if any property is bound.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Evaluated value.</returns>
        [Function]
        public static object IsDataBound(FunctionParameter props)
        {
            // Only the first argument is checked; a non-PropertyInfo argument gives false, not an
            // exception.
            return (props.Args[0] as PropertyInfo)?.Value is BindingValue;
        }

        /// <summary>
        /// Checks if recipe family id is null.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Error info for null recipe family id.</returns>
        [Function]
        public static ErrorInfo ValidateFamilyId(FunctionParameter props)
        {
            // A missing IsFamilyFound flag defaults to false, so an absent flag reports the family
            // as unavailable.
            if (props.GetValueOrDefault("IsFamilyFound", false))
            {
                return null;
            }

            return new ErrorInfo
            {
                PropertyFullName = "FamilyID",
                ErrorMessageKey = "ERROR_MESSAGE_VALIDATE_UNAVAILABLE_RECIPEFAMILYID",
                ErrorLevel = ErrorLevel.Error
            };
        }

        /// <summary>
        /// Checks if any family exists, for validating empty RecipeFamilyId.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Evaluated value.</returns>
        [Function]
        public static object DoesAnyFamilyExist(FunctionParameter props)
        {
            // Defaults to false when the HasAnyFamily flag is absent.
            return props.GetValueOrDefault("HasAnyFamily", false);
        }

        /// <summary>
        /// Checks if recipe group id is null.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Error info for null recipe group id.</returns>
        [Function]
        public static ErrorInfo ValidateGroupIdInFamily(FunctionParameter props)
        {
            // A missing IsGroupFound flag counts as not found and yields the error.
            if (props.GetValueOrDefault("IsGroupFound", false))
            {
                return null;
            }

            return new ErrorInfo
            {
                PropertyFullName = "GroupID",
                ErrorMessageKey = "ERROR_MESSAGE_VALIDATE_UNAVAILABLE_RECIPEGROUPID",
                ErrorLevel = ErrorLevel.Error
            };
        }

        /// <summary>
        /// Checks if any group exists in the given recipe family id, for validating empty RecipeGroupId.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Evaluated value.</returns>
        [Function]
        public static object DoesAnyGroupExistsInFamily(FunctionParameter props)
        {
            return props.GetValueOrDefault("HasAnyGroupInFamily", false);
        }

        /// <summary>
        /// Checks if recipe group's recipe id is null.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Error info for null recipe id in a group.</returns>
        [Function]
        public static ErrorInfo ValidateRecipeIdInGroup(FunctionParameter props)
        {
            // A missing IsRecipeFound flag counts as not found and yields the error.
            if (props.GetValueOrDefault("IsRecipeFound", false))
            {
                return null;
            }

            return new ErrorInfo
            {
                PropertyFullName = "RecipeID",
                ErrorMessageKey = "ERROR_MESSAGE_VALIDATE_UNAVAILABLE_RECIPEID",
                ErrorLevel = ErrorLevel.Error
            };
        }

        /// <summary>
        /// Checks if any recipe exists in the given group, for validating RecipeId.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Evaluated value.</returns>
        [Function]
        public static object DoesAnyRecipeExistsInGroup(FunctionParameter props)
        {
            return props.GetValueOrDefault("HasAnyRecipeInGroup", false);
        }

        /// <summary>
        /// Checks if recipe family label is exceeding the max length.
        /// </summary>
        /// <param name="props">Function parameter.</param>
        /// <returns>Error info for exceeding label.</returns>
        [Function]
        public static ErrorInfo ValidateLabelLength(FunctionParameter props)
        {
            if (props == null)
            {
                return null;
            }

            // A missing Label entry yields no error; only a present label is checked.
            if (props.PropertyValues.TryGetValue("Label", out PropertyInfo label))
            {
                // The limit counts UTF-16 chars of ToString(), so 513 chars fails and exactly 512
                // passes. A null Label value yields no error.
                if (label?.Value != null && label.Value.ToString().Length > RecipeFamilyLabelMaxLength)
                {
                    return new ErrorInfo
                    {
                        PropertyFullName = "Label",
                        ErrorMessageKey = "ERROR_STRINGLENGTHOVER",
                        ErrorLevel = ErrorLevel.Error
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified <paramref name="props"/> is bound to numeric variable.
        /// </summary>
        /// <param name="props">The function parameter.</param>
        [Function]
        public static async Task<object> IsBoundToNumericVariable(FunctionParameter props)
        {
            // Numeric means a single scalar of a numeric data type; arrays and an unbound Value
            // (null source) both give false.
            VariableSourceInfo sourceInfo = await props.GetVariableSourceInfoAsync("Value").ConfigureAwait(false);

            return sourceInfo != null && !sourceInfo.IsArray && PropertyTypeMapper.IsNumericType(sourceInfo.DataType);
        }

        /// <summary>
        /// Gets variable minimum value.
        /// </summary>
        /// <param name="props">The function parameter.</param>
        public static async Task<object> GetVariableMin(FunctionParameter props)
        {
            VariableSourceInfo sourceInfo = await props.GetVariableSourceInfoAsync("Value").ConfigureAwait(false);

            // Returns null when the Value property has no source, no property set, or no Min
            // entry, which the range checks treat as an invalid variable min.
            if (sourceInfo?.Properties == null || !sourceInfo.Properties.TryGetPropertyValue("Min", out object value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Gets variable maximum value.
        /// </summary>
        /// <param name="props">The function parameter.</param>
        public static async Task<object> GetVariableMax(FunctionParameter props)
        {
            VariableSourceInfo sourceInfo = await props.GetVariableSourceInfoAsync("Value").ConfigureAwait(false);

            if (sourceInfo?.Properties == null || !sourceInfo.Properties.TryGetPropertyValue("Max", out object value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Gets variable data type.
        /// </summary>
        /// <param name="props">The function parameter.</param>
        public static async Task<object> GetVariableDataType(FunctionParameter props)
        {
            VariableSourceInfo sourceInfo = await props.GetVariableSourceInfoAsync("Value").ConfigureAwait(false);

            if (sourceInfo?.Properties == null || !sourceInfo.Properties.TryGetPropertyValue("DataType", out object value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Validates input range min.
        /// </summary>
        /// <param name="props">The function parameter.</param>
        [Function]
        public static async Task<object> ValidateMinInput(FunctionParameter props)
        {
            // Returns false, not an ErrorInfo, when there is no parameter object, so callers get a
            // non-null, non-error result.
            if (props == null)
            {
                return false;
            }

            // Both inputs are read as strings, and empty means "not entered";
            // OperatorEvaluator.Between compares them in the primitive type of the variable.
            string inputMax = props.PropertyValues.GetPropertyValueOrDefault("InputMax", string.Empty);
            string inputMin = props.PropertyValues.GetPropertyValueOrDefault("InputMin", string.Empty);
            // With OverwriteInputRange set, no range check runs, not even the empty-value check
            // below.
            if (props.PropertyValues.GetPropertyValueOrDefault("OverwriteInputRange", false))
            {
                return null;
            }

            string propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            // An empty InputMin is always an error unless the range is overridden; only InputMax
            // may be filled in from the variable.
            if (string.IsNullOrEmpty(inputMin))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "ERROR_INVALID_RANGE_MIN",
                    PropertyFullName = propertyFullName
                };
            }

            // The TryConvert result is ignored; if the data type can't be read, varDataType keeps
            // its default and the absolute limits below come from that default type.
            PrimitiveValueConverter.TryConvert(await GetVariableDataType(props).ConfigureAwait(false), out VariableTypes varDataType);
            var variableMaxValue = await GetVariableMax(props).ConfigureAwait(false);
            var variableMinValue = await GetVariableMin(props).ConfigureAwait(false);

            var absMaxValue = Utils.GetMaxValue(varDataType.ToString());
            var absMinValue = Utils.GetMinValue(varDataType.ToString());

            // A variable's own Min or Max only counts when it lies inside the data type's absolute
            // range; a missing (null) or out-of-range value falls back to the type limit.
            bool isMinValueVariableValid = OperatorEvaluator.Between(variableMinValue, absMinValue, absMaxValue, PropertyTypeMapper.ToPrimitiveType(varDataType), false);
            bool isMaxValueVariableValid = OperatorEvaluator.Between(variableMaxValue, absMinValue, absMaxValue, PropertyTypeMapper.ToPrimitiveType(varDataType), false);

            // when missing input max, take max value to be variable's max value
            if (string.IsNullOrEmpty(inputMax))
            {
                // Filling the empty InputMax from the variable max gives the min check an upper
                // bound; the value is only used locally and never written back.
                inputMax = PrimitiveValueConverter.ConvertToString(variableMaxValue);
            }

            // skip if input min is between variable min (or datatype's min) and input max
            if (OperatorEvaluator.Between(inputMin, GetVariableValueOrDataTypeValue(isMinValueVariableValid, variableMinValue, absMinValue), inputMax, PropertyTypeMapper.ToPrimitiveType(varDataType), false))
            {
                return null;
            }

            // The reported upper bound is InputMax when it lies inside the effective variable
            // range, otherwise the effective max. E.g. range 0..100, InputMax 500 reports 0..100,
            // not 0..500.
            object maxValue = OperatorEvaluator.Between(inputMax, GetVariableValueOrDataTypeValue(isMinValueVariableValid, variableMinValue, absMinValue), GetVariableValueOrDataTypeValue(isMaxValueVariableValid, variableMaxValue, absMaxValue), PropertyTypeMapper.ToPrimitiveType(varDataType), false) ? inputMax : GetVariableValueOrDataTypeValue(isMaxValueVariableValid, variableMaxValue, absMaxValue);

            // param 0 is the name of the property being validated and param 1 and param 2 are for min and max values
            var @params = new List<object>() { "InputMin", GetVariableValueOrDataTypeValue(isMinValueVariableValid, variableMinValue, absMinValue), maxValue };
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "ERROR_MESSAGE_RANGE",
                PropertyFullName = propertyFullName,
                Metadata = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "Parameters", @params }
                }
            };
        }

        /// <summary>
        /// Validates input range max.
        /// </summary>
        /// <param name="props">The function parameter.</param>
        [Function]
        public static async Task<object> ValidateMaxInput(FunctionParameter props)
        {
            if (props == null)
            {
                return false;
            }

            string inputMax = props.PropertyValues.GetPropertyValueOrDefault("InputMax", string.Empty);
            string inputMin = props.PropertyValues.GetPropertyValueOrDefault("InputMin", string.Empty);
            if (props.PropertyValues.GetPropertyValueOrDefault("OverwriteInputRange", false))
            {
                return null;
            }

            string propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            // An empty InputMax is always an error unless the range is overridden; only InputMin
            // may be filled in from the variable.
            if (string.IsNullOrEmpty(inputMax))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "ERROR_INVALID_RANGE_MAX",
                    PropertyFullName = propertyFullName
                };
            }

            PrimitiveValueConverter.TryConvert(await GetVariableDataType(props).ConfigureAwait(false), out VariableTypes varDataType);
            var variableMaxValue = await GetVariableMax(props).ConfigureAwait(false);
            var variableMinValue = await GetVariableMin(props).ConfigureAwait(false);

            var absMaxValue = Utils.GetMaxValue(varDataType.ToString());
            var absMinValue = Utils.GetMinValue(varDataType.ToString());

            bool isMinValueVariableValid = OperatorEvaluator.Between(variableMinValue, absMinValue, absMaxValue, PropertyTypeMapper.ToPrimitiveType(varDataType), false);
            bool isMaxValueVariableValid = OperatorEvaluator.Between(variableMaxValue, absMinValue, absMaxValue, PropertyTypeMapper.ToPrimitiveType(varDataType), false);

            // when missing input min, take min value to be variable's min value
            if (string.IsNullOrEmpty(inputMin))
            {
                // An empty InputMin becomes the variable min as a string so the range check below
                // has a lower bound.
                inputMin = PrimitiveValueConverter.ConvertToString(variableMinValue);
            }

            // skip if input max is between input min and datatype's max or input min and variable max
            if (OperatorEvaluator.Between(inputMax, inputMin, GetVariableValueOrDataTypeValue(isMaxValueVariableValid, variableMaxValue, absMaxValue), PropertyTypeMapper.ToPrimitiveType(varDataType), false))
            {
                return null;
            }

            // Unlike the min path, the upper bound here checks isMaxValueVariableValid directly;
            // the result equals GetVariableValueOrDataTypeValue for the max.
            object minValue = OperatorEvaluator.Between(inputMin, GetVariableValueOrDataTypeValue(isMinValueVariableValid, variableMinValue, absMinValue), isMaxValueVariableValid ? variableMaxValue : absMaxValue, PropertyTypeMapper.ToPrimitiveType(varDataType), false) ? inputMin : GetVariableValueOrDataTypeValue(isMinValueVariableValid, variableMinValue, absMinValue);

            // param 0 is the name of the property being validated and param 1 and param 2 are for min and max values
            var @params = new List<object>() { "InputMax", minValue, GetVariableValueOrDataTypeValue(isMaxValueVariableValid, variableMaxValue, absMaxValue) };
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "ERROR_MESSAGE_RANGE",
                PropertyFullName = propertyFullName,
                Metadata = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "Parameters", @params }
                }
            };
        }

        /// <summary>
        /// Picks the variable's limit when it passed the data-type range check, otherwise the data
        /// type's limit.
        /// </summary>
        private static object GetVariableValueOrDataTypeValue(bool isValidVariableValue, object variableValue, object dataTypeValue)
        {
            return isValidVariableValue ? variableValue : dataTypeValue;
        }
    }
}
