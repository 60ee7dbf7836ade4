/*
 * Replacer for non-binding references held by recipes. It supplies the Recipe object type and the
 * recipe service, and leaves the replace work to the generic base class.
 */
using Domain.Core.Common;
using Domain.Core.RecipeManagement;

namespace Domain.Core.CrossReferenceManagement
{
    internal class RecipeNonBindingReplacer : NonBindingReplacerBase<Recipe>
    {
        public RecipeNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.Recipe;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<IRecipeService>();
        }
    }
}
