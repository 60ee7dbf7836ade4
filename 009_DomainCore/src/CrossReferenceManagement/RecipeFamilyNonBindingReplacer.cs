/*
 * Replacer for non-binding references held by recipe families. It supplies the RecipeFamily object
 * type and the recipe service, and leaves the replace work to the generic base class.
 */
using Domain.Core.Common;
using Domain.Core.RecipeManagement;

namespace Domain.Core.CrossReferenceManagement
{
    internal class RecipeFamilyNonBindingReplacer : NonBindingReplacerBase<RecipeFamily>
    {
        public RecipeFamilyNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.RecipeFamily;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<IRecipeService>();
        }
    }
}
