/*
 * Adds six boolean properties from a recipe control's RecipeControlIdsInfo to the collection given
 * to this override, each named after its RecipeControlIdsInfo member.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement;

internal class RecipeControlSourceInfoProvider : SourceInfoProviderBase<IRecipeService, RecipeControl>
{
    public RecipeControlSourceInfoProvider(IRecipeService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, RecipeControl model)
    {
        // All six values come from this one object, read once from the model.
        RecipeControlIdsInfo data = model.RecipeControlIdsInfo;

        // The pairs run family, group, recipe, each pairing a 'has any' flag with a 'found' flag;
        // names come from nameof, so they follow member renames.
        properties.SetValue(nameof(RecipeControlIdsInfo.HasAnyFamily), data.HasAnyFamily, PrimitiveType.Boolean);
        properties.SetValue(nameof(RecipeControlIdsInfo.IsFamilyFound), data.IsFamilyFound, PrimitiveType.Boolean);
        properties.SetValue(nameof(RecipeControlIdsInfo.HasAnyGroupInFamily), data.HasAnyGroupInFamily, PrimitiveType.Boolean);
        properties.SetValue(nameof(RecipeControlIdsInfo.IsGroupFound), data.IsGroupFound, PrimitiveType.Boolean);
        properties.SetValue(nameof(RecipeControlIdsInfo.HasAnyRecipeInGroup), data.HasAnyRecipeInGroup, PrimitiveType.Boolean);
        properties.SetValue(nameof(RecipeControlIdsInfo.IsRecipeFound), data.IsRecipeFound, PrimitiveType.Boolean);
    }
}
