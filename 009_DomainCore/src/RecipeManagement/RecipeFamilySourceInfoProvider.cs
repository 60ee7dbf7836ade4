/*
 * Supplies a recipe family's own properties, its Id and Label, to the collection given to this
 * override.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement;

internal class RecipeFamilySourceInfoProvider : SourceInfoProviderBase<IRecipeService, RecipeFamily>
{
    public RecipeFamilySourceInfoProvider(IRecipeService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, RecipeFamily model)
    {
        // Property names come from nameof, so renaming a model member changes the stored key.
        properties.SetValue(nameof(RecipeFamily.Id), model.Id, PrimitiveType.Int64);
        properties.SetValue(nameof(RecipeFamily.Label), model.Label, PrimitiveType.String);
    }
}
