/*
 * Supplies a recipe's group id, its Id and its Label to the properties collection, in the same
 * pattern as the group provider.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement;

internal class RecipeSourceInfoProvider : SourceInfoProviderBase<IRecipeService, Recipe>
{
    public RecipeSourceInfoProvider(IRecipeService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, Recipe model)
    {
        // GroupId is stored as a Guid and Id as an Int64.
        properties.SetValue(nameof(Recipe.GroupId), model.GroupId, PrimitiveType.Guid);
        properties.SetValue(nameof(Recipe.Id), model.Id, PrimitiveType.Int64);
        properties.SetValue(nameof(Recipe.Label), model.Label, PrimitiveType.String);
    }
}
