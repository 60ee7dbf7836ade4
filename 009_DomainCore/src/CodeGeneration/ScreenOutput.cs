/*
 * Collects the generated data for one screen: bindings, expressions, variables, recipes, scripts,
 * actions and local variables, which generators append as they run. Variables and Recipes are
 * lists de-duplicated by Contains using each type's Equals, while Scripts and LocalVariables are
 * sets.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    public class ScreenOutput
    {
        /// <summary>
        /// Key under which an expression record lists the operands its formula reads as Values[n].
        /// </summary>
        public const string Values = "Values";

        public int Id { get; set; }

        public string Name { get; set; }

        public IList<BindingInfoItem> Bindings { get; } = new List<BindingInfoItem>();

        public IList<object> Expressions { get; } = new List<object>();

        public IList<object> Variables { get; } = new List<object>();

        public IList<RecipeInfo> Recipes { get; } = new List<RecipeInfo>();

        public ISet<object> Scripts { get; } = new HashSet<object>();

        public IList<object> Actions { get; } = new List<object>();

        public ISet<LocalVariableBaseInfo> LocalVariables { get; } = new HashSet<LocalVariableBaseInfo>();

        public Dictionary<string, object> Container { get; set; }

        public void AddVariable(VariableInfo variableInfo)
        {
            // A variable whose VarId is already present is skipped, so the first instance added is
            // the one kept.
            if (!Variables.Contains(variableInfo))
            {
                Variables.Add(variableInfo);
            }
        }

        public void AddRecipe(RecipeInfo recipeInfo)
        {
            // A duplicate, judged by the recipe type's Equals, is skipped, and the first instance
            // added is kept.
            if (!Recipes.Contains(recipeInfo))
            {
                Recipes.Add(recipeInfo);
            }
        }

        /// <summary>
        /// Expressions are never de-duplicated, so every call grows the count that
        /// GetNextExpressionName relies on.
        /// </summary>
        public void AddExpression(object expression)
        { 
            Expressions.Add(expression);
        }

        public string GetNextExpressionName()
        {
            // The name is the current count plus one, so it must be taken before AddExpression.
            // For example, with two expressions stored, this returns "3" for the third.
            return PrimitiveValueConverter.ConvertToString(Expressions.Count + 1);
        }
    }
}
