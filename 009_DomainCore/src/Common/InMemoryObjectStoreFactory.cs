/*
 * Creates and keeps one InMemoryObjectStore per store type and id, choosing each store's root
 * directory from the application's temp paths. It also saves and closes stores by that key and
 * forwards binding changes to the matching store if one exists. Stores live until CloseAsync
 * removes and disposes them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;

#nullable enable

namespace Domain.Core.Common
{
    internal class InMemoryObjectStoreFactory : IInMemoryObjectStoreFactory, ICachedDataStore, IBindingListener
    {
        private readonly IDomainServiceProvider _serviceProvider;
        private readonly IAppEnvService _appEnvService;
        private readonly ConcurrentDictionary<(StoreType type, Guid id), InMemoryObjectStore> _stores = new ConcurrentDictionary<(StoreType type, Guid id), InMemoryObjectStore>();

        public InMemoryObjectStoreFactory(IDomainServiceProvider serviceProvider, IAppEnvService appEnvService)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
        }

        #region IInMemoryObjectStoreFactory

        public IInMemoryObjectStore GetStore(StoreInfo storeInfo)
        {
            if (storeInfo == null) throw new ArgumentNullException(nameof(storeInfo));

            // ConcurrentDictionary.GetOrAdd may run this delegate more than once when first calls
            // race. Only one resulting store is kept and returned to all callers.
            return _stores.GetOrAdd((storeInfo.StoreType, storeInfo.StoreId),  (storeKey) =>
            {
                var rootDir = GetRootDir(storeInfo);
                return _serviceProvider.CreateInstance<InMemoryObjectStore>(storeInfo, rootDir);
            });
        }

        private string GetRootDir(StoreInfo storeInfo)
        {
            // Aco stores live under ACOTempPath in a folder named by the store id and need no open
            // project. Every other type needs ProjectTempPath.
            if (storeInfo.StoreType == StoreType.Aco)
            {
                return Path.Combine(_appEnvService.ACOTempPath, storeInfo.StoreId.ToString());
            }

            if (_appEnvService.ProjectTempPath == null) throw new InvalidOperationException("Project not opened.");

            if (storeInfo.StoreType == StoreType.ProjectConverters)
            {
                return Path.Combine(_appEnvService.ProjectTempPath, storeInfo.StoreId.ToString(), "Converters.db");
            }

            // Any other store type uses the project temp path itself, so all such stores share one
            // root directory.
            return _appEnvService.ProjectTempPath;
        }

        #endregion

        #region ICachedDataStore

        public Task SaveAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            if (storeInfo == null) throw new ArgumentNullException(nameof(storeInfo));

            return SaveCoreAsync(storeInfo, cancellationToken);
        }

        private Task SaveCoreAsync(StoreInfo storeInfo, CancellationToken cancellationToken)
        {
            // Saving a store that was never requested is a no-op.
            if (!_stores.TryGetValue((storeInfo.StoreType, storeInfo.StoreId), out var store))
            {
                return Task.CompletedTask;
            }

            return store.SaveAsync(cancellationToken);
        }

        public Task CloseAsync(StoreInfo storeInfo)
        {
            if (storeInfo == null) throw new ArgumentNullException(nameof(storeInfo));

            // Removes and disposes the store without saving it, so dirty objects that were not yet
            // saved are dropped. A later GetStore call builds a fresh store that reloads from
            // disk.
            RemoveStore(storeInfo);

            return Task.CompletedTask;
        }

        private void RemoveStore(StoreInfo storeInfo)
        {
            if (_stores.TryRemove((storeInfo.StoreType, storeInfo.StoreId), out var store))
            {
                store.Dispose();
            }
        }

        #endregion

        #region IBindingListener

        Task IBindingListener.NotifyBindingChangesAsync(BindingChanges bindingChanges)
        {
            if (bindingChanges == null) throw new ArgumentNullException(nameof(bindingChanges));

            return UpdateBindingsInCacheAsync(bindingChanges);
        }

        private Task UpdateBindingsInCacheAsync(BindingChanges bindingChanges)
        {
            // Create changes are ignored here. Other change types reach the cached store, which
            // treats Remove as unbinding and anything else as binding.
            if (bindingChanges.ChangeType == BindingChangeType.Create) return Task.CompletedTask;

            var store = _stores.GetValueOrDefault((bindingChanges.StoreInfo.StoreType, bindingChanges.StoreInfo.StoreId));

            if (store != null)
            {
                return store.UpdateBindingsAsync(bindingChanges);
            }

            return Task.CompletedTask;
        }

        #endregion
    }
}
