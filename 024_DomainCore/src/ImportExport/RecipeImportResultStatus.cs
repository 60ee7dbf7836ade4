/*
 * A flags result for recipe import. Each failure reason is a distinct power of two from 1 to
 * 33554432, so reasons combine; for example, RecipeNotFound | Failure gives 9. Success is zero,
 * and Successful is an alias of it.
 */
using System;

namespace Domain.Core.ImportExport;

[Flags]
public enum RecipeImportResultStatus
{
    Success = 0,
    RecipeNotFound = 1,
    IngredientsNotFound = 2,
    RecipeGroupNotExist = 4,
    Failure = 8,
    DuplicateHeader = 16,
    InvalidFileFormat = 32,
    GroupNotValid = 64,
    RecipeInvalid = 128,
    IngredientInvalid = 256,
    InvalidRecipeData = 512,
    OverRecipeCount = 1024,
    OverRecipeDataCount = 2048,
    OverIngredientCount = 4096,
    EmptyIngredient = 8192,
    EmptyRecipe = 16384,
    FileNotFound = 32768,
    GroupNotExistsInProject = 65536,
    InvalidData = 131072,
    InvalidFile = 262144,
    InvalidRecipeGroupId = 524288,
    InvalidRecipeId = 1048576,
    MaxIngredientCountInAGroupReached = 2097152,
    MaxRecipeCountInAGroupReached = 4194304,
    MaxRecipeDataCountReached = 8388608,
    NoIngredientsFound = 16777216,
    NoRecipesFound = 33554432,
    Successful = Success
}
