/*
 * Shared base that fills a variable's property wrapper with values common to global and local
 * variables: full name, parent id, a name-validation flag, the primitive flag and an array-element
 * flag. It also adds Min and Max limits derived from the data type. Property types for value-like
 * entries are resolved from the object's DataType.
 */
using System;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    internal abstract class VariablePropertyInfoCollectionWrapperBase : PropertyInfoCollectionWrapper
    {
        private const string IsArrayElement = "IsArrayElement";

        protected VariablePropertyInfoCollectionWrapperBase(VariableBase variable, Guid? screenId)
                                    : base(variable,screenId)
        {
            SetValue("FullName", variable.FullName);
            SetValue("ParentId", variable.ParentId);
            // Name validation is flagged as ignored whenever the variable has a parent id.
            SetValue("@IgnoreNameValidation", variable.ParentId.HasValue);

            var isPrimitiveType = variable.IsPrimitiveType;
            SetValue("IsPrimitiveType", isPrimitiveType);

            SetValue(IsArrayElement, IsVariableArrayElement(variable.Name, variable.ParentId, variable.Properties.GetValueOrDefault<bool>("IsUdtArray")));

            // Limits are set only for primitive variables without InputRange; SetMinMaxValues also
            // skips unparseable data types and types that are neither numeric nor date-time.
            if (isPrimitiveType && !variable.InputRange)
            {
                SetMinMaxValues(variable.DataType);
            }
        }

        private void SetMinMaxValues(string dataType)
        {
            if (!Enum.TryParse<VariableTypes>(dataType, out var variableTypes)) return;

            if(!variableTypes.IsNumericVariableType() && !variableTypes.IsDateTimeVariableType()) return;

            SetValue("Min", variableTypes.Min(), PrimitiveType.String);
            SetValue("Max", variableTypes.Max(), PrimitiveType.String);
        }

        /// <summary>
        /// Uses the last '[' and last '.': with a parent, "Motor[2]" gives true, "A.B[3]" gives
        /// true because the dot at 1 comes before the '[' at 3, and "Motor[2].Speed" gives false
        /// because the dot at 8 follows the '[' at 5.
        /// </summary>
        private static bool IsVariableArrayElement(string variableName, Guid? parentId, bool isUdtArray)
        {
            if (parentId == null || isUdtArray) return false;

            var indexOfFirstOpenBracket = variableName.LastIndexOf('[');

            if (indexOfFirstOpenBracket == -1) return false;

            var indexOfLastDotBeforeOpenBracket = variableName.LastIndexOf('.');

            if (indexOfLastDotBeforeOpenBracket == -1) return true;
            
            return indexOfLastDotBeforeOpenBracket < indexOfFirstOpenBracket;
        }

        /// <summary>
        /// InitialValue, Min, Max and Value take the primitive type mapped from the DataType
        /// property; all other properties keep providedType.
        /// </summary>
        protected override string GetPropertyType(string propertyFullName, string providedType)
        {
            return propertyFullName == "InitialValue" ||
                   propertyFullName == "Min" ||
                   propertyFullName == "Max" ||
                   propertyFullName == "Value"
                ? PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(PropertyObject.GetValue("DataType")?.ToString()).ToString()
                : providedType;
        }
    }
}
