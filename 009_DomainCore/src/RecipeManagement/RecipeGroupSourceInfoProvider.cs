/*
 * Supplies a recipe group's family id, its own Id and its Label to the properties collection given
 * to this override.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement;

internal class RecipeGroupSourceInfoProvider : SourceInfoProviderBase<IRecipeService, RecipeGroup>
{
    public RecipeGroupSourceInfoProvider(IRecipeService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, RecipeGroup model)
    {
        // FamilyId is typed as a Guid while Id is Int64, so the two identifiers use different
        // primitive types.
        properties.SetValue(nameof(RecipeGroup.FamilyId), model.FamilyId, PrimitiveType.Guid);
        properties.SetValue(nameof(RecipeGroup.Id), model.Id, PrimitiveType.Int64);
        properties.SetValue(nameof(RecipeGroup.Label), model.Label, PrimitiveType.String);
    }
}
