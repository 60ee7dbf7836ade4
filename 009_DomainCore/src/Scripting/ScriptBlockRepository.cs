/*
 * Caches each screen's script sections per store, loading them from a serialized file on first
 * request and writing them back when saved explicitly, when a dirty entry is evicted, or when a
 * whole store is saved. Entries are keyed by screen id, store id and store type, and each carries
 * a dirty flag that MarkSectionsAsDirtyAsync sets and every cache-backed save clears. Entries
 * opened for edit and the global script are marked permanent to keep them from eviction, and a
 * save with EndEdit makes a non-global entry temporary again. The repository also receives binding
 * changes, rewrites the bound block properties in the affected screen's sections and revalidates
 * the sections it touched. Files are located only for project stores; any other store type throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.Serialization;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Scripting
{
    internal class ScriptBlockRepository : IScriptBlockRepository, IBindingListener, ICachedDataStore
    {
        private readonly IDomainServiceProvider _serviceProvider;
        private readonly IScriptSectionsSerializer _serializer;
        /// <summary>
        /// Holds at most _cacheSize entries and calls OnCacheEvictedAsync for each entry it evicts,
        /// which is where unsaved sections get persisted.
        /// </summary>
        private readonly IInMemoryCache<CacheItem> _cache;
        private readonly IEventManager _eventManager;
        /// <summary>
        /// Used both as the fallback when the setting is missing or unparsable and as the lower
        /// bound for a configured value.
        /// </summary>
        private const int DefaultCacheSize = 200;
        private readonly int _cacheSize;

        public ScriptBlockRepository(
            IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _serializer = serviceProvider.GetService<IScriptSectionsSerializer>();
            _eventManager = serviceProvider.GetService<IEventManager>();
            // Math.Max lets the setting only raise the limit: a value parsing to 50 still gives
            // 200, while 500 gives 500.
            _cacheSize = Math.Max(DefaultCacheSize, GetConfigValue("ScreenCacheLimit").TryParseToInt32OrDefault(DefaultCacheSize));
            // Must run after _cacheSize is assigned, because CreateCache reads it to size the
            // cache.
            _cache = CreateCache();
        }

        private static string GetConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        private IInMemoryCache<CacheItem> CreateCache()
        {
            return new InMemoryCache<CacheItem>(_cacheSize, OnCacheEvictedAsync);
        }

        /// <summary>
        /// Arguments are checked here, outside the async method, so a null argument throws at the
        /// call instead of inside the returned task.
        /// </summary>
        public Task<ScriptSectionCollection> GetOrAddSectionsAsync(Guid screenUniqueId, StoreInfo storeInfo, Func<ScriptSectionCollection, Task<ScriptSectionCollection>> loadedCallback, ScriptOpenOptions options = null, CancellationToken cancellationToken = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            if (loadedCallback == null)
            {
                throw new ArgumentNullException(nameof(loadedCallback));
            }

            return GetOrAddSectionsCoreAsync(screenUniqueId, storeInfo, loadedCallback, options);
        }

        private async Task<ScriptSectionCollection> GetOrAddSectionsCoreAsync(Guid screenUniqueId, StoreInfo storeInfo, Func<ScriptSectionCollection, Task<ScriptSectionCollection>> loadedCallback, ScriptOpenOptions options)
        {
            // cache configuration
            var cacheConfiguration = CacheEntryConfiguration.CreateDefault();
            // A null options object counts as not for edit. The global script is always made
            // permanent, whatever the options say.
            if ((options?.ForEdit ?? false) || screenUniqueId == ScriptBlockHelper.GlobalScriptId)
            {
                // for edit
                // or global
                // avoid eviction
                cacheConfiguration = cacheConfiguration.MarkAsPermanent();
            }

            var cacheKey = new CacheKey(screenUniqueId, storeInfo);
            // The factory runs for a key that has no entry yet. It loads the sections from disk,
            // passes them through loadedCallback, and caches whatever the callback returns, so the
            // callback may replace the loaded collection.
            var cacheItem = await _cache.GetOrCreateAsync(
                cacheKey,
                cacheConfiguration,
                async (object k, ICacheEntryConfiguration _) =>
                {
                    // The key is cast back to read the screen id. The StoreInfo comes from the
                    // closure, and it has the same id and type as the key.
                    var storeCacheKey = (CacheKey)k;
                    var loaded = await LoadAsync(storeCacheKey.ScreenId, storeInfo).ConfigureAwait(false);

                    if (loadedCallback != null)
                    {
                        loaded = await loadedCallback(loaded).ConfigureAwait(false);
                    }

                    return new CacheItem(loaded);
                }).ConfigureAwait(false);
            return cacheItem.Value.Sections;
        }

        private Task<ScriptSectionCollection> LoadAsync(Guid screenId, StoreInfo storeInfo)
        {
            var filePath = GetFilePath(screenId, storeInfo);

            // A screen without a file gets an empty collection rather than an error. This matches
            // SaveSectionsCoreAsync, which deletes the file when the collection is empty.
            if (!File.Exists(filePath))
            {
                var sections = new ScriptSectionCollection();
                return Task.FromResult(sections);
            }

            return _serializer.DeserializeAsync(filePath, null);
        }

        /// <summary>
        /// Dirty entries are written back before they leave the cache, so edits are not lost when
        /// the size limit is reached.
        /// </summary>
        private async Task OnCacheEvictedAsync(ICacheEntry<CacheItem> cacheEntry)
        {
            if (cacheEntry.Value.IsDirty)
            {
                var storeKey = (CacheKey)cacheEntry.Key;
                // Only the store id and type are kept in the key, so the StoreInfo is rebuilt from
                // those two values. They are all that GetFilePath and the key comparison read.
                var storeInfo = new StoreInfo()
                {
                    StoreId = storeKey.StoreId,
                    StoreType = storeKey.StoreType
                };
                // if we have any unsaved changes
                await SaveSectionsCoreAsync(storeKey.ScreenId, storeInfo, cacheEntry.Value.Sections).ConfigureAwait(false);
            }

            // Published for every evicted entry, whether or not it had to be saved.
            _eventManager.Publish(new CacheEntryExpiredEvent(cacheEntry.Key));
        }

        public Task<bool> SaveSectionsAsync(Guid screenUniqueId, StoreInfo storeInfo, ScriptSaveOptions options = null, CancellationToken cancellationToken = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return SaveSectionsUpdateCacheAsync(screenUniqueId, storeInfo, options);
        }

        private async Task<bool> SaveSectionsUpdateCacheAsync(Guid screenUniqueId, StoreInfo storeInfo, ScriptSaveOptions options)
        {
            var cacheKey = new CacheKey(screenUniqueId, storeInfo);
            // Works only through the cached entry for this key and writes that entry's sections.
            // The returned bool is whatever TryUpdateAsync reports.
            return await _cache.TryUpdateAsync(
                    cacheKey,
                    async (cacheEntryConfiguration, cacheEntry) =>
                    {
                        await SaveSectionsCoreAsync(screenUniqueId, storeInfo, cacheEntry.Value.Sections).ConfigureAwait(false);
                        // Ending an edit lets a screen's entry become evictable again. The global
                        // script stays permanent.
                        if ((options?.EndEdit ?? false) && screenUniqueId != ScriptBlockHelper.GlobalScriptId)
                        {
                            cacheEntryConfiguration.MarkAsTemporary();
                        }

                        // Cleared only after serialization has completed, so if writing throws,
                        // the entry stays dirty and a later save or eviction writes it again.
                        cacheEntry.Value.IsDirty = false;
                    }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the given collection directly and bypasses the cache. The cached entry and its
        /// dirty flag are left unchanged.
        /// </summary>
        public Task SaveSectionsAsync(Guid screenId, StoreInfo storeInfo, ScriptSectionCollection sections)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            if (sections == null)
            {
                throw new ArgumentNullException(nameof(sections));
            }

            return SaveSectionsCoreAsync(screenId, storeInfo, sections);
        }

        private async Task SaveSectionsCoreAsync(Guid screenId, StoreInfo storeInfo, ScriptSectionCollection sections)
        {
            var filePath = GetFilePath(screenId, storeInfo);
            // An empty collection removes the file instead of writing an empty one. Reloading then
            // yields a new empty collection, so the round trip is preserved.
            if (sections.Count == 0)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            else
            {
                await _serializer.SerializeAsync(filePath, sections, new PropertyObjectSerializationOptions()).ConfigureAwait(false);
            }
        }

        public Task MarkSectionsAsDirtyAsync(Guid screenUniqueId, StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return MarkSectionsAsDirtyCoreAsync(screenUniqueId, storeInfo);
        }

        private Task MarkSectionsAsDirtyCoreAsync(Guid screenUniqueId, StoreInfo storeInfo)
        {
            var cacheKey = new CacheKey(screenUniqueId, storeInfo);
            // Has an effect only on an entry that is already cached. Marking a screen that was
            // never loaded or has been removed changes nothing.
            return _cache.TryUpdateAsync(
                cacheKey,
                (_, cacheEntry) =>
                {
                    cacheEntry.Value.IsDirty = true;
                    return Task.CompletedTask;
                });
        }

        public Task<bool> RemoveSectionsAsync(Guid screenUniqueId, StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return RemoveSectionsCoreAsync(screenUniqueId, storeInfo);
        }

        /// <summary>
        /// Drops the cached entry and reports true whatever RemoveAsync did. No file is written or
        /// deleted here.
        /// </summary>
        private async Task<bool> RemoveSectionsCoreAsync(Guid screenUniqueId, StoreInfo storeInfo)
        {
            var cacheKey = new CacheKey(screenUniqueId, storeInfo);
            await _cache.RemoveAsync(cacheKey).ConfigureAwait(false);
            return true;
        }

        public Task SaveAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return SaveAllCoreAsync(storeInfo);
        }

        private Task SaveAllCoreAsync(StoreInfo storeInfo)
        {
            // Only entries that are dirty and belong to the given store are written. Each is saved
            // to its screen's file and then marked clean.
            return _cache.TryUpdateByFilterAsync(
                cacheEntry => cacheEntry.Value.IsDirty && IsKeyAssociatedWithStore(cacheEntry.Key, storeInfo),
                async (cacheEntryConfiguration, cacheEntry) =>
                {
                    var cacheKey = (CacheKey)cacheEntry.Key;
                    await SaveSectionsCoreAsync(cacheKey.ScreenId, storeInfo, cacheEntry.Value.Sections).ConfigureAwait(false);
                    cacheEntry.Value.IsDirty = false;
                });
        }

        public Task CloseAsync(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // Removes every entry of the store by key comparison, including entries that were
            // opened as permanent. Nothing is saved here; callers that need the changes call
            // SaveAsync first.
            return _cache.RemoveByFilterAsync(cacheEntry => IsKeyAssociatedWithStore(cacheEntry.Key, storeInfo)
            );
        }

        /// <summary>
        /// A key that is not a CacheKey never matches, so foreign entries in the cache are left
        /// alone.
        /// </summary>
        private static bool IsKeyAssociatedWithStore(object key, StoreInfo storeInfo)
        {
            if (key is CacheKey cacheKey)
            {
                return cacheKey.StoreId == storeInfo.StoreId && cacheKey.StoreType == storeInfo.StoreType;
            }

            return false;
        }

        private string GetFilePath(Guid screenId, StoreInfo storeInfo)
        {
            if (storeInfo.StoreType == StoreType.Project)
            {
                return GetFilePathForProject(screenId);
            }

            throw new NotSupportedException("Only project store is supported now.");
        }

        private string GetFilePathForProject(Guid screenId)
        {
            var service = _serviceProvider.GetService<IAppEnvService>();
            // The global script lives in the project temp folder as GlobalScriptName plus ".dat".
            // Every other screen has its own Scripts.dat in the folder of its navigation object.
            if (screenId == ScriptBlockHelper.GlobalScriptId)
            {
                return Path.Combine(service.ProjectTempPath, ScriptBlockHelper.GlobalScriptName + ".dat");
            }

            var path = NavigationHelper.GetPath(GetScreenInfo(screenId), service);
            return Path.Combine(path, "Scripts.dat");
        }

        private UniqueObjectInfoBase GetScreenInfo(Guid screenId)
        {
            return _serviceProvider.GetService<IScreenDesignService>().GetNavigationObject(screenId);
        }

        Task IBindingListener.NotifyBindingChangesAsync(BindingChanges bindingChanges)
        {
            if (bindingChanges == null)
            {
                throw new ArgumentNullException(nameof(bindingChanges));
            }

            return UpdateBindingsInCacheAsync(bindingChanges);
        }

        private Task UpdateBindingsInCacheAsync(BindingChanges bindingChanges)
        {
            var screenId = bindingChanges.ScreenId;
            // Register changes and changes without a screen id are ignored here. Only an
            // Unregister or another change type with a screen id reaches the block update.
            if (!screenId.HasValue || bindingChanges.ChangeType == BindingChangeType.Register)
            {
                // we need screen id to store sections and it is currently
                // only needed screen directly bound to a basic action
                // other bindings are saved with screen bindings
                return Task.CompletedTask;
            }

            var unset = bindingChanges.ChangeType == BindingChangeType.Unregister;
            // Only bindings that target block objects are applied. If there are none, the sections
            // are not loaded at all.
            var bindings = bindingChanges.GetBindings(ObjectType.Block);
            if (bindings.Count == 0)
            {
                return Task.CompletedTask;
            }

            return UpdateScriptBlockBindingsForScreenAsync(bindings, bindingChanges.StoreInfo, screenId.Value, unset, bindingChanges.ValidationContext);
        }

        private async Task UpdateScriptBlockBindingsForScreenAsync(IEnumerable<Binding> bindings, StoreInfo storeInfo, Guid screenId, bool unset,
            IValidationContext validationContext)
        {
            // Goes through the script service for the screen, so the sections are read through the
            // service's own path rather than straight from this cache.
            var scriptService = _serviceProvider
                .GetService<IScriptBlockServiceFactory>()
                .GetService(screenId, storeInfo);
            var sections = await scriptService.GetSectionsAsync().ConfigureAwait(false);

            // The HashSet collects each parent section once, so a section holding several rebound
            // blocks is validated a single time.
            var changedSections = new HashSet<IScriptSection>();
            bindings.ForEach(binding =>
            {
                var target = sections[binding.BindingTarget.ObjectId];
                UpdateBinding(target, binding, unset);
                changedSections.Add(target.GetParentSection());
            });

            await ValidateAsync(changedSections, scriptService, validationContext).ConfigureAwait(false);
        }

        private static void UpdateBinding(ScriptBlock block, Binding binding, bool unset)
        {
            // A target that is not a single-value property, such as a group, is skipped without
            // raising an error.
            if (block.GetProperty(binding.BindingTarget.PropertyFullName) is not ISingleValueProperty property)
            {
                // invalid configuration: cannot bind to group
                return;
            }

            var value = property.GetValue();
            if (unset)
            {
                // Unsetting restores the fallback only when the current value really is a binding;
                // a plain value is left as it is.
                if (value is BindingValue bindingValue)
                {
                    property.SetValue(bindingValue.FallbackValue);
                }

                return;
            }

            // Rebinding an already bound property reuses the old fallback, so bindings never nest.
            // For example, plain 5 becomes a binding with fallback 5, and binding that property
            // again keeps fallback 5 instead of wrapping the first binding.
            var fallbackValue = value is BindingValue oldBinding ? oldBinding.FallbackValue : value;
            var newValue = binding.ToBindingValue(fallbackValue);
            property.SetValue(newValue);
        }

        private static Task ValidateAsync(HashSet<IScriptSection> changedSections, IScriptService scriptService, IValidationContext validationContext)
        {
            return scriptService.ValidateSectionsAsync(changedSections, validationContext);
        }

        /// <summary>
        /// Two keys are equal only when screen id, store id and store type all match, and the hash
        /// combines the same three fields.
        /// </summary>
        private readonly struct CacheKey : IEquatable<CacheKey>
        {
            public Guid ScreenId { get; }
            public Guid StoreId { get; }
            public StoreType StoreType { get; }

            public CacheKey(Guid screenId, StoreInfo storeInfo)
            {
                ScreenId = screenId;
                StoreId = storeInfo.StoreId;
                StoreType = storeInfo.StoreType;
            }

            public bool Equals(CacheKey other)
            {
                return ScreenId.Equals(other.ScreenId) && StoreId.Equals(other.StoreId) && StoreType == other.StoreType;
            }

            public override bool Equals(object obj)
            {
                if (obj is CacheKey cacheKey)
                {
                    return Equals(cacheKey);
                }

                return false;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(ScreenId, StoreId, StoreType);
            }
        }

        /// <summary>
        /// Wraps a loaded collection together with the dirty flag, which starts as false.
        /// </summary>
        public sealed class CacheItem
        {
            public CacheItem(ScriptSectionCollection sections)
            {
                Sections = sections;
            }

            public ScriptSectionCollection Sections { get; }

            public bool IsDirty { get; set; }
        }
    }
}
