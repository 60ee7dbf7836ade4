/*
 * Recipe import operations with implicit values in declaration order, so ImportGroupsWithAdd is 0
 * and UpdateOnly is 14.
 */
namespace Domain.Core.ImportExport;

public enum RecipeImportOperationOption
{
    ImportGroupsWithAdd,
    ImportGroupsWithCreate,
    ImportGroupsWithReplace,
    ImportRecipesWithAdd,
    ImportRecipesWithReplace,
    AddAndCreateRecipeGroups,
    AddRecipeGroups,
    AddRecipes,
    CreateOnly,
    CreateWithDuplicateName,
    ReplaceRecipeGroups,
    ReplaceRecipes,
    UpdateAndCreate,
    UpdateAndCreateWithDuplicateName,
    UpdateOnly
}
