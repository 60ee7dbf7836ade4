/*
 * Says whether a recipe binding targets a recipe control or an ingredient.
 */
namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal enum RecipeBindingType
    {
        RecipeControl,
        Ingredient
    }
}
