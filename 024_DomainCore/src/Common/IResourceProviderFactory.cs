/*
 * Hands out a resource provider per StoreInfo and resets providers, with state saving off unless
 * requested.
 */
namespace Domain.Core.Common
{
    public interface IResourceProviderFactory
    {
        IResourceProviderService GetProvider(StoreInfo storeInfo);

        void ResetProviders(StoreInfo storeInfo, bool saveCurrentState = false);
    }
}
