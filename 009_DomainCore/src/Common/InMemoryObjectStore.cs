/*
 * Caches one object per ObjectType for a store rooted at a directory. Each object is loaded from
 * its file on first request or created through a factory, and changed objects are written back on
 * save. A single SemaphoreSlim slot guards the cache, so GetOrAddAsync, SaveAsync,
 * MarkAsDirtyAsync and binding updates run one at a time. An object becomes dirty when it is newly
 * created or marked, and writing its file clears the flag. Binding updates rewrite the bound
 * properties of cached PropertyObjects in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

#nullable enable

namespace Domain.Core.Common
{
    internal sealed class InMemoryObjectStore
        : IInMemoryObjectStore, IDisposable
    {
        private readonly IPropertyObjectSerializer _serializer;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private readonly string _rootDirectory;
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by ObjectType alone, so two requests for the same type with different file paths
        /// both get the first cached object.
        /// </summary>
        private readonly Dictionary<ObjectType, CacheEntry> _objectCache = new Dictionary<ObjectType, CacheEntry>();

        public InMemoryObjectStore(IPropertyObjectSerializer serializer, IPropertyObjectFactory propertyObjectFactory,
            StoreInfo storeInfo, string rootDirectory)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _propertyObjectFactory =
                propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
            _rootDirectory = rootDirectory ?? throw new ArgumentNullException(nameof(rootDirectory));
            StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
        }

        public void Dispose()
        {
            _semaphoreSlim.Dispose();
        }

        public StoreInfo StoreInfo { get; }

        public Task<TObject> GetOrAddAsync<TObject>(ObjectType objectType, string filePath,
            Func<TObject, Task>? objectCreatedCallback = null, CancellationToken cancellationToken = default)
            where TObject : class
        {
            // The default factory builds a PropertyObject for the type and casts it to TObject;
            // the file path argument is not used.
            return GetOrAddAsync(objectType, (ObjectType type, string f) =>
            {
                var obj = (TObject)(object) _propertyObjectFactory.CreatePropertyObject(type);
                return Task.FromResult(obj);
            }, filePath, objectCreatedCallback, cancellationToken);
        }

        public async Task<TObject> GetOrAddAsync<TObject>(ObjectType objectType, ObjectFactoryCallback<TObject> objectFactory,
            string filePath, Func<TObject, Task>? objectCreatedCallback = null, CancellationToken cancellationToken = default)
            where TObject : class
        {
            CacheEntry cacheEntry;
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (_objectCache.TryGetValue(objectType, out cacheEntry))
                {
                    return (TObject) cacheEntry.Object;
                }

                var serializedFilePath = Path.Combine(_rootDirectory, filePath);
                TObject? obj = null;

                // Only PropertyObject types are read from disk. For any other TObject, or when the
                // file is missing, the object is built by the factory.
                if (File.Exists(serializedFilePath) && typeof(PropertyObject).IsAssignableFrom(typeof(TObject)))
                {
                    obj = (TObject) (object) await _serializer
                        .DeserializeAsync<PropertyObject>(serializedFilePath, new PropertyObjectDeserializationOptions())
                        .ConfigureAwait(false);
                }

                var isDirty = false;
                if (obj == null)
                {
                    // Reached when nothing was loaded, including when deserialization yields null.
                    // A created PropertyObject gets a fresh UniqueId, and the new entry is marked
                    // dirty so that the next SaveAsync writes it.
                    obj = await objectFactory(objectType, filePath).ConfigureAwait(false);

                    if (obj is PropertyObject propertyObject)
                    {
                        propertyObject.UniqueId = Guid.NewGuid();
                    }
                    isDirty = true;
                }

                cacheEntry = new CacheEntry(obj, filePath) {IsDirty = isDirty};

                // Cached before the callback runs, so if the callback throws, the object still
                // stays in the cache.
                _objectCache.Add(objectType, cacheEntry);

                // The callback runs while the slot is still held. SemaphoreSlim is not reentrant,
                // so awaiting another locked method of this store from inside the callback would
                // never proceed.
                if (objectCreatedCallback != null)
                {
                    await objectCreatedCallback(obj).ConfigureAwait(false);
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }

            return (TObject) cacheEntry.Object;
        }

        public async Task SaveAsync(CancellationToken cancellationToken = default)
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await _objectCache.Values
                    .Where(cacheEntry => cacheEntry.IsDirty && !string.IsNullOrEmpty(cacheEntry.FilePath))
                    .ForEachAsync(SaveToFileAsync, cancellationToken : cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task MarkAsDirtyAsync(ObjectType objectType, CancellationToken cancellationToken = default)
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Marking a type that is not cached does nothing.
                if (_objectCache.TryGetValue(objectType, out var cacheEntry))
                {
                    cacheEntry.IsDirty = true;
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private async Task SaveToFileAsync(CacheEntry cacheEntry)
        {
            var serializedFilePath = Path.Combine(_rootDirectory, cacheEntry.FilePath);

            // FileMode.Create replaces any existing file. The directory must already exist, since
            // File.Open does not create it.
            using var file = File.Open(serializedFilePath, FileMode.Create, FileAccess.Write);

            await _serializer.SerializeAsync(file, cacheEntry.Object, new PropertyObjectSerializationOptions())
                .ConfigureAwait(false);

            // Cleared only after serialization completes, so a failed write leaves the entry dirty
            // for the next save.
            cacheEntry.IsDirty = false;
        }

        public Task UpdateBindingsAsync(BindingChanges bindingChanges)
        {
            if (bindingChanges == null) throw new ArgumentNullException(nameof(bindingChanges));

            // The argument check runs before the async part, so a null argument throws at the call
            // rather than inside the returned task.
            return UpdateBindingsCoreAsync(bindingChanges);
        }

        private async Task UpdateBindingsCoreAsync(BindingChanges bindingChanges,
            CancellationToken cancellationToken = default)
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Remove changes unwrap bindings; every other change type wraps the property value
                // in a binding.
                var unset = bindingChanges.ChangeType == BindingChangeType.Remove;
                foreach (var entry in _objectCache)
                {
                    // Bindings are looked up per cached object type. Entries whose object is not a
                    // PropertyObject are skipped.
                    var bindings = bindingChanges.GetBindings(entry.Key);

                    if (entry.Value?.Object is PropertyObject propertyObject)
                    {
                        UpdateObjectBindings(propertyObject, bindings, unset);
                    }
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private static void UpdateObjectBindings(PropertyObject propertyObject, ICollection<Binding> bindings,
            bool unset)
        {
            bindings.ForEach((binding) => UpdateBinding(propertyObject, binding, unset));
        }

        private static void UpdateBinding(PropertyObject propertyObject, Binding binding, bool unset)
        {
            var existingValue = propertyObject.GetValue(binding.BindingTarget.PropertyFullName);
            // A value that is already bound is reduced to its fallback first, so the new value is
            // built from the plain value. For example, a property holding a BindingValue with
            // fallback 5 becomes plain 5 on remove, or otherwise a new BindingValue built from 5.
            var currentValue = existingValue is BindingValue bindingValue ? bindingValue.FallbackValue : existingValue;

            var newValue = unset ? currentValue : binding.ToBindingValue(currentValue);

            propertyObject.SetValue(binding.BindingTarget.PropertyFullName, newValue);
        }

        private sealed class CacheEntry
        {
            public CacheEntry(object obj, string filePath)
            {
                Object = obj;
                FilePath = filePath;
            }

            public object Object { get; }

            public string FilePath { get; }

            public bool IsDirty { get; set; }
        }
    }
}
