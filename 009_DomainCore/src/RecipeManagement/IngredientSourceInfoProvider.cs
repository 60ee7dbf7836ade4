/*
 * Fills in ingredient-specific properties: the group id as a Guid, then one entry for each recipe
 * data item.
 */
using System.Linq;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement;

internal class IngredientSourceInfoProvider : SourceInfoProviderBase<IRecipeService, Ingredient>
{
    public IngredientSourceInfoProvider(IRecipeService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, Ingredient model)
    {
        properties.SetValue(nameof(Ingredient.GroupId), model.GroupId, PrimitiveType.Guid);
        // Each entry is named by Utils.ToDbString of its recipe id and typed as a string, so an
        // empty RecipeData adds no entries.
        properties.AddRange(model.RecipeData.Select(data => 
            new PropertyInfo(Utils.ToDbString(data.RecipeId), data.Value, PrimitiveType.String)));
    }
}
