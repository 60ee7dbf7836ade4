/*
 * Replacer for non-binding references held by recipe groups. It supplies the RecipeGroup object
 * type and the recipe service, and leaves the replace work to the generic base class.
 */
using Domain.Core.Common;
using Domain.Core.RecipeManagement;

namespace Domain.Core.CrossReferenceManagement
{
    internal class RecipeGroupNonBindingReplacer : NonBindingReplacerBase<RecipeGroup>
    {
        public RecipeGroupNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.RecipeGroup;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<IRecipeService>();
        }
    }
}
