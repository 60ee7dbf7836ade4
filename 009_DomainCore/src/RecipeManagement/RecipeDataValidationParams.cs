/*
 * Mutable state passed through IngredientValidator: bounds from the variable and the ingredient
 * input, plus flags recording which bounds passed their checks and whether range validation
 * applies.
 */
using Domain.Core.Common;

namespace Domain.Core.RecipeManagement
{
    internal class RecipeDataValidationParams
    {
        public VariableTypes VariableType { get; set; }

        public object InputMax { get; set; }

        public object InputMin { get; set; }

        public object VariableMin { get; set; }

        public object VariableMax { get; set; }

        /// <summary>
        /// Recomputed on every read from the current VariableType name, so it follows any later
        /// change to VariableType.
        /// </summary>
        public object DataTypeMin => Utils.GetMinValue(VariableType.ToString());

        public object DataTypeMax => Utils.GetMaxValue(VariableType.ToString());

        public bool OverwriteInputRange { get; set; }

        public bool ValidateRange { get; set; }

        public bool IsValidVariableMinValue { get; set; }

        public bool IsValidVariableMaxValue { get; set; }

        public bool IsValidMinValue { get; set; }

        public bool IsValidMaxValue { get; set; }
    }
}
