/*
 * Builds an imported recipe group and fills in its ingredient values from data rows. AddRecipe
 * gives each ingredient an empty value slot per recipe. AddRecipeData then writes one row's values
 * into those slots, reading the row as an ingredient or as a recipe according to DataDirection, so
 * DataDirection must be set first. ValidateCounts reports a missing side.
 */
using System;
using System.Linq;
using Domain.Core.ImportExport;

namespace Domain.Core.RecipeManagement;

internal sealed class RecipeImportData
{
    /// <summary>
    /// Index of the first value column in a data row; columns 0 and 1 are never read as values.
    /// </summary>
    private const int CountTwo = 2;

    public RecipeImportData(RecipeGroup importedGroup)
    {
        RecipeGroup = importedGroup;
    }

    public RecipeGroup RecipeGroup { get; }

    public RecipeDataDirection? DataDirection { get; set; }

    /// <summary>
    /// Appends one empty entry to every existing ingredient, so RecipeData[i] lines up with
    /// Recipes[i] when ingredients are added before recipes.
    /// </summary>
    internal void AddRecipe(Recipe recipe)
    {
        RecipeGroup.Recipes.Add(recipe);
        foreach (var ingredient in RecipeGroup.Ingredients)
        {
            var recipeData = new RecipeData
            {
                IngredientId = ingredient.UniqueId,
                IngredientName = ingredient.Name,
                RecipeId = recipe.UniqueId,
                Id = recipe.Id,
                Value = string.Empty
            };

            ingredient.RecipeData.Add(recipeData);
        }
    }

    /// <summary>
    /// dataRowNumber is 1-based. Rows out of range, or with no recipes or ingredients yet, are
    /// ignored.
    /// </summary>
    internal void AddRecipeData(RawData recipeDataRow, int dataRowNumber)
    {
        if (RecipeGroup.Ingredients.Count == 0)
        {
            return;
        }

        if (RecipeGroup.Recipes.Count == 0)
        {
            return;
        }

        var count = recipeDataRow.Count;
        // When DataDirection is null, no case matches and the row is dropped.
        switch (DataDirection)
        {
            case RecipeDataDirection.Recipe_Ingredient:
                if (RecipeGroup.Ingredients.Count <= dataRowNumber - 1)
                {
                    return;
                }

                // Row 3 maps to ingredient index 2; recipe 0 reads column 2, recipe 1 reads column
                // 3.
                var ingredient = RecipeGroup.Ingredients[dataRowNumber - 1];
                foreach (var @t in RecipeGroup.Recipes.Select((x, index) => new { x, index }))
                {
                    var currentColumn = @t.index + CountTwo;
                    // A short row leaves the remaining values as they were.
                    if (currentColumn < count)
                    {
                        ingredient.RecipeData[@t.index].Value = recipeDataRow[currentColumn];
                    }
                }

                break;
            // Here each row is one recipe, and ingredient i reads column i + 2.
            case RecipeDataDirection.Ingredient_Recipe:
                if (RecipeGroup.Recipes.Count <= dataRowNumber - 1)
                {
                    return;
                }

                foreach (var x in RecipeGroup.Ingredients.Select((ingredient, index) => new { ingredient, index }))
                {
                    var currentColumn = x.index + CountTwo;
                    if (currentColumn < count)
                    {
                        x.ingredient.RecipeData[dataRowNumber - 1].Value = recipeDataRow[currentColumn];
                    }
                }

                break;
        }
    }

    /// <summary>
    /// With no recipes and no ingredients, both statuses are combined into the result.
    /// </summary>
    internal RecipeImportResultStatus ValidateCounts()
    {
        var result = RecipeImportResultStatus.Success;
        if (RecipeGroup.Recipes.Count < 1)
        {
            result = RecipeImportResultStatus.NoRecipesFound;
        }

        if (RecipeGroup.Ingredients.Count < 1)
        {
            result |= RecipeImportResultStatus.NoIngredientsFound;
        }

        return result;
    }
}
