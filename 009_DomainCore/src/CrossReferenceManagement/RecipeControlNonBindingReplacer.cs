/*
 * Replacer for non-binding references held by recipe controls. It supplies the RecipeControl
 * object type and the recipe service, and leaves the replace work to the generic base class.
 */
using Domain.Core.Common;
using Domain.Core.RecipeManagement;

namespace Domain.Core.CrossReferenceManagement
{
    internal class RecipeControlNonBindingReplacer : NonBindingReplacerBase<RecipeControl>
    {
        public RecipeControlNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.RecipeControl;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<IRecipeService>();
        }
    }
}
