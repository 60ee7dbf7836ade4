/*
 * Keeps one in-memory binding collection per store, keyed by store type and id, and loads it
 * lazily from a Bindings.dat file on first request. SaveAsync writes a cached collection back only
 * when it reports changes. CloseAsync drops the entry, so the next request reloads from disk.
 * GetFilePath decides where each store's file lives. All work runs synchronously, and the returned
 * tasks are already completed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Serialization;
using Domain.Core.Common;
using Domain.Core.BindingSystem.Internal;

namespace Domain.Core.BindingSystem
{
    internal class BindingsCache : IBindingsCache, ICachedDataStore
    {
        private readonly IAppEnvService _appEnvService;
        /// <summary>
        /// Concurrent map so lookups from several threads can share it. Under contention, GetOrAdd
        /// may run the loader more than once but keeps a single collection per key.
        /// </summary>
        private readonly ConcurrentDictionary<(StoreType StoreType, Guid StoreId), IndexedBindingCollection> _cache;

        public BindingsCache(IAppEnvService appEnvService)
        {
            this._appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            _cache = new ConcurrentDictionary<(StoreType StoreType, Guid StoreId), IndexedBindingCollection>();
        }

        public IndexedBindingCollection GetBindingsCollection(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return GetBindingsCollectionCore(storeInfo);
        }

        private IndexedBindingCollection GetBindingsCollectionCore(StoreInfo storeInfo)
        {
            var key = (storeInfo.StoreType, storeInfo.StoreId);
            return _cache.GetOrAdd(key, _ => this.LoadData(storeInfo));
        }

        private IndexedBindingCollection LoadData(StoreInfo storeInfo)
        {
            string filePath = GetFilePath(storeInfo);
            // A store with no file yet starts with an empty collection, as does a file that
            // deserializes to null.
            if (!File.Exists(filePath))
            {
                return new IndexedBindingCollection();
            }

            object data = Serializer.DeserializeFromFile(filePath);
            return data == null ? new IndexedBindingCollection() : BindingsSerializationHelper.CreateCollectionFromData(data);
        }

        public Task SaveAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return SaveCoreAsync(storeInfo);
        }

        private Task SaveCoreAsync(StoreInfo storeInfo)
        {
            var key = (storeInfo.StoreType, storeInfo.StoreId);
            // Nothing is written for a store that was never loaded or has no changes since the
            // last save.
            if (!_cache.TryGetValue(key, out IndexedBindingCollection bindingCollection) || !bindingCollection.IsModified)
            {
                return Task.CompletedTask;
            }

            this.Serialize(bindingCollection, storeInfo);
            // Reset only after the write returns. If serialization throws, the collection stays
            // modified and a later save writes it again.
            bindingCollection.MarkAsUnchanged();
            return Task.CompletedTask;
        }

        private void Serialize(IndexedBindingCollection bindingCollection, StoreInfo storeInfo)
        {
            string filePath = GetFilePath(storeInfo);
            var serializableData = bindingCollection.GetSerializableData();
            bool useReadableFormat = false;
            // The third argument is the negation of useReadableFormat, so true is passed here.
            Serializer.SerializeToFile(serializableData, filePath, !useReadableFormat, false);
        }

        private string GetFilePath(StoreInfo storeInfo)
        {
            // Center-of-excellence stores live under their own temp path and do not need
            // ProjectTempPath to be set.
            if (storeInfo.StoreType == StoreType.ArtifactsCenterOfExcellence)
            {
                return Path.Combine(this._appEnvService.ACOTempPath, storeInfo.StoreId.ToString(), "Bindings.dat");
            }

            if (this._appEnvService.ProjectTempPath == null)
            {
                throw new InvalidOperationException("Project path not set.");
            }

            // Every non-library project store maps to the same ProjectTempPath/Bindings.dat
            // whatever its StoreId. Library stores get a subfolder named after their id.
            if (storeInfo.StoreType != StoreType.Library)
            {
                return Path.Combine(this._appEnvService.ProjectTempPath, "Bindings.dat");
            }

            return Path.Combine(this._appEnvService.ProjectTempPath, storeInfo.StoreId.ToString(), "Bindings.dat");
        }

        public Task CloseAsync(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            this.RemoveCacheEntry(storeInfo);
            return Task.CompletedTask;
        }

        private void RemoveCacheEntry(StoreInfo storeInfo)
        {
            var key = (storeInfo.StoreType, storeInfo.StoreId);
            // Drops the collection without saving it, so unsaved changes are discarded. The
            // removed value is not used.
            _cache.TryRemove(key, out IndexedBindingCollection bindingCollection);
        }
    }
}
