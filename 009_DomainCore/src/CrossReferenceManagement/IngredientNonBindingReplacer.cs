/*
 * Replacer for non-binding references held by recipe ingredients. It supplies the Ingredient
 * object type and the recipe service, and leaves the replace work to the generic base class.
 */
using Domain.Core.Common;
using Domain.Core.RecipeManagement;

namespace Domain.Core.CrossReferenceManagement
{
    internal class IngredientNonBindingReplacer : NonBindingReplacerBase<Ingredient>
    {
        public IngredientNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.Ingredient;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<IRecipeService>();
        }
    }
}
