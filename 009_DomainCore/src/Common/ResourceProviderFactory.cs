/*
 * Hands out one resource provider per store type, creating it lazily from the project temporary
 * path and the font information provider and caching it in a concurrent dictionary. ResetProviders
 * evicts the cached provider, lets it reset its resource cache and disposes it, so the next
 * GetProvider call builds a fresh one.
 */
using System;
using System.Collections.Concurrent;
using Bellero.Shared;

namespace Domain.Core.Common
{
    public class ResourceProviderFactory : IResourceProviderFactory, IResourceFactoryInternalService
    {
        private readonly ConcurrentDictionary<StoreType, IResourceProviderService> _cache;
        private readonly IAppEnvService _applicationService;
        private readonly IFontInfoProvider _fontInfoProvider;

        public ResourceProviderFactory(IAppEnvService applicationService, IFontInfoProvider fontInfoProvider)
        {

            _applicationService = applicationService ?? throw Exceptions.ArgumentNull(nameof(applicationService));
            _fontInfoProvider = fontInfoProvider ?? throw Exceptions.ArgumentNull(nameof(fontInfoProvider));
            _cache = new ConcurrentDictionary<StoreType, IResourceProviderService>();
        }

        public IResourceProviderService GetProvider(StoreInfo storeInfo)
        {
            if (storeInfo == null)
                throw new ArgumentNullException(nameof(storeInfo));

            // The temp path is read when the provider is created; under concurrent first calls
            // GetOrAdd may run the factory more than once but stores one instance.
            return _cache.GetOrAdd(storeInfo.StoreType, _ => new ResourceProviderService(_applicationService.ProjectTempPath, _fontInfoProvider));
        }

        public void ResetProviders(StoreInfo storeInfo, bool saveCurrentState = false)
        {
            if (storeInfo == null)
                throw new ArgumentNullException(nameof(storeInfo));

            // Eviction comes first, so a provider that is not an internal service is simply
            // dropped; a missing entry leaves resourceProvider null and nothing else runs.
            _cache.TryRemove(storeInfo.StoreType, out var resourceProvider);
            if (resourceProvider is IResourceProviderInternalService internalService)
            {
                internalService.ResetResourceCache(_applicationService.ProjectTempPath, saveCurrentState);
                if (internalService is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
