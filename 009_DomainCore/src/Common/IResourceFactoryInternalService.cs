/*
 * Resets resource providers for a StoreInfo, optionally saving their current state.
 */
using Domain.Core.BindingSystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.Common
{
    internal interface IResourceFactoryInternalService
    {
        void ResetProviders(StoreInfo storeInfo, bool saveCurrentState = false);
    }
}
