/*
 * Immutable counts of a group's ingredients and recipes. The constructor takes the ingredient
 * count first.
 */
using System;

namespace Domain.Core.RecipeManagement
{
  public class RecipeGroupChildCountInfo
  {
    public RecipeGroupChildCountInfo(Int32 ingredientCount, Int32 recipeCount)
    {
      IngredientCount = ingredientCount;
      RecipeCount = recipeCount;
    }

    public Int32 RecipeCount { get; }
    public Int32 IngredientCount { get; }
  }
}
