/*
 * Eight direction values numbered 0 to 7; only Ingredient_Recipe and Recipe_Ingredient carry
 * Description keys.
 */
using System.ComponentModel;

namespace Domain.Core.RecipeManagement
{
    public enum RecipeDataDirection
    {
        [Description("PI_INGREDIENT_RECIPE")]
        Ingredient_Recipe,

        [Description("PI_RECIPE_INGREDIENT")]
        Recipe_Ingredient,
        ColumnIsIngredient,
        ColumnIsRecipe,
        Horizontal,
        IngredientsAsColumn,
        RecipeAsColumn,
        Vertical
    }
}
