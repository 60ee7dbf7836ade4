/*
 * Pairs an ingredient with a variable name and holds settable slots for its variable and that
 * variable's parent, both null until assigned.
 */
using Domain.Core.VariableManagement;

namespace Domain.Core.RecipeManagement;

internal class IngredientVariableInfo
{
    public IngredientVariableInfo(Ingredient ingredient, string variableName)
    {
        Ingredient = ingredient;
        VariableName = variableName;
    }

    internal string VariableName { get; }

    internal Ingredient Ingredient { get; }

    internal Variable? Variable { get; set; }

    internal Variable? VariableParent { get; set; }
}
