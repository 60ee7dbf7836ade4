/*
 * Caches property collections for validation, keyed by object type and an optional screen id, and
 * loads them lazily from source info providers that the factory creates. Change notifications and
 * explicit requests only add to a queue of cache requests. InitializeCacheAsync drains that queue
 * at the start of every by-id, by-name or load-all read, so loading waits until something reads.
 * Each cache entry indexes collections by unique id and by full name, and it records the ids and
 * names the source did not return so they are not fetched again. A separate map keyed by object id
 * stores the available names and statuses from the condition checker, computed once per id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ValidationSystem
{
	/// <summary>
	/// Shared state lives in concurrent dictionaries, but the async read paths do not lock. Two
	/// reads can interleave between draining the queue and storing what was loaded.
	/// </summary>
	internal sealed class PropertyValueCache : IPropertyValueCache
	{
		/// <summary>
		/// Supplies StoreInfo to every provider created here and is passed as-is to the condition
		/// checker.
		/// </summary>
		private readonly ValidationContext _validationContext;

		private readonly ISourceInfoProviderFactory _sourceInfoProviderFactory;

		/// <summary>
		/// Optional; when it is null, GetAvailablePropertyNamesAsync and
		/// GetPropertiesWithStatusAsync throw InvalidOperation before any work is done.
		/// </summary>
		private readonly IConditionChecker? _conditionChecker;

		private readonly ObjectCache _objectCache = new ObjectCache();

		/// <summary>
		/// Keyed by object id alone, so type, subtype and screen are not part of the key. An entry
		/// is written once computed and is never removed by this class.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, AvailabilityCacheEntry> _availablePropertyNames = new ConcurrentDictionary<Guid, AvailabilityCacheEntry>();

		/// <summary>
		/// Pending loads, at most one request per (type, screen) pair. RequestToCacheCore merges
		/// into them and InitializeCacheAsync empties them.
		/// </summary>
		private readonly ConcurrentDictionary<ObjectCacheKey, CacheRequest> _cacheRequests = new ConcurrentDictionary<ObjectCacheKey, CacheRequest>();

		private PropertyValueCache(ValidationContext validationContext, ISourceInfoProviderFactory sourceInfoProviderFactory, IConditionChecker? conditionChecker)
		{
			if (validationContext == null)
			{
				throw Bellero.Shared.Exceptions.ArgumentNull("validationContext");
			}
			if (sourceInfoProviderFactory == null)
			{
				throw Bellero.Shared.Exceptions.ArgumentNull("sourceInfoProviderFactory");
			}
			_validationContext = validationContext;
			_sourceInfoProviderFactory = sourceInfoProviderFactory;
			_conditionChecker = conditionChecker;
		}

		/// <summary>
		/// Takes nullable arguments and passes them on with the null-forgiving operator. A null
		/// context or factory still reaches the constructor checks and throws ArgumentNull.
		/// </summary>
		public static PropertyValueCache CreateDefault(ValidationContext? validationContext, ISourceInfoProviderFactory? sourceInfoProviderFactory, IConditionChecker? conditionChecker)
		{
			return new PropertyValueCache(validationContext!, sourceInfoProviderFactory!, conditionChecker);
		}

		public void RequestToCacheChangedObjects(ChangeInfoCollection changes)
		{
			if (changes == null)
			{
				throw Bellero.Shared.Exceptions.ArgumentNull("changes");
			}
			RequestToCacheChangedObjectsCore(changes);
		}

		/// <summary>
		/// Queues every change whose kind is neither Deleted nor Added. Each such change queues its
		/// object id under the collection's screen id, and nothing is loaded until the next read.
		/// </summary>
		private void RequestToCacheChangedObjectsCore(ChangeInfoCollection changes)
		{
			changes.Where((KeyValuePair<ChangeType, IReadOnlyCollection<ChangeInfo>> c) => c.Key != ChangeType.Deleted && c.Key != ChangeType.Added).SelectMany((KeyValuePair<ChangeType, IReadOnlyCollection<ChangeInfo>> c) => c.Value)
				.ForEach(delegate(ChangeInfo change)
				{
					RequestToCache(change.ObjectId, change.ObjectType, changes.ScreenUniqueId);
				});
		}

		/// <summary>
		/// Queues one object id under (objectType, screenId); the load happens on the next read
		/// that drains the queue.
		/// </summary>
		public void RequestToCache(Guid objectId, ObjectType objectType, Guid? screenId)
		{
			RequestToCacheCore(objectType, objectId, screenId, all: false);
		}

		/// <summary>
		/// Queues a load of every object of the type under a null screen id.
		/// </summary>
		public void RequestToCache(ObjectType objectType)
		{
			RequestToCacheCore(objectType, null, null, all: true);
		}

		/// <summary>
		/// The add and update delegates apply the same rule. A CacheAll request sets the flag, and
		/// ids are added only while the flag is unset. Ids added before CacheAll stay in ObjectIds,
		/// but AddPropertiesAsync ignores them once CacheAll is set. The update delegate changes
		/// the stored request in place.
		/// </summary>
		private void RequestToCacheCore(ObjectType objectType, Guid? objectId, Guid? screenId, bool all)
		{
			_cacheRequests.AddOrUpdate(new ObjectCacheKey(objectType, screenId), delegate
			{
				CacheRequest cacheRequest = new CacheRequest(objectType, screenId);
				if (all)
				{
					cacheRequest.CacheAll = true;
				}
				else if (objectId.HasValue)
				{
					if (!cacheRequest.CacheAll)
					{
						cacheRequest.ObjectIds.Add(objectId.Value);
					}
				}
				else
				{
					throw Bellero.Shared.Exceptions.InvalidOperation("ObjectId cannot be null.");
				}
				return cacheRequest;
			}, delegate(ObjectCacheKey _, CacheRequest cacheRequest)
			{
				if (all)
				{
					cacheRequest.CacheAll = true;
				}
				else if (objectId.HasValue)
				{
					if (!cacheRequest.CacheAll)
					{
						cacheRequest.ObjectIds.Add(objectId.Value);
					}
				}
				else
				{
					throw Bellero.Shared.Exceptions.InvalidOperation("ObjectId cannot be null.");
				}
				return cacheRequest;
			});
		}

		/// <summary>
		/// Inserts directly, bypassing the queue, and never marks the entry as fully cached. The
		/// collection must carry ObjectMetadata, or ObjectCacheEntry.AddCore throws
		/// ArgumentInvalid.
		/// </summary>
		public void AddToCache(PropertyInfoCollection objectProperties, ObjectType objectType, Guid? screenUniqueId)
		{
			if (objectProperties == null)
			{
				throw new ArgumentNullException("objectProperties");
			}
			ObjectCacheKey cacheKey = new ObjectCacheKey(objectType, screenUniqueId);
			_objectCache.Add(in cacheKey, objectProperties);
		}

		public void AddToCache(IEnumerable<PropertyInfoCollection> objectProperties, ObjectType objectType, Guid? screenUniqueId)
		{
			if (objectProperties == null)
			{
				throw new ArgumentNullException("objectProperties");
			}
			ObjectCacheKey cacheKey = new ObjectCacheKey(objectType, screenUniqueId);
			// includesAll is false, so a direct bulk insert does not stop later load-all reads
			// from reaching the source.
			_objectCache.AddRange(in cacheKey, objectProperties, includesAll: false);
		}

		public async Task<PropertyInfoCollection> GetGlobalPropertiesAsync(ObjectType objectType)
		{
			// Loads or reuses the full list for the type under a null screen id and takes its
			// first element. LINQ First throws InvalidOperationException when that list is empty.
			return (await GetAllObjectPropertiesAsync(objectType, null).ConfigureAwait(continueOnCapturedContext: false)).First();
		}

		public async Task<PropertyInfoCollection> GetPropertiesAsync(ObjectType objectType, Guid objectId, Guid? screenId)
		{
			// The key uses the screen id returned by Utils.CheckScreenId, not the one passed in.
			screenId = Utils.CheckScreenId(objectType, screenId, objectId);
			// Queued requests are drained first, so an id queued earlier is already loaded and the
			// lookup below is a cache hit.
			await InitializeCacheAsync().ConfigureAwait(continueOnCapturedContext: false);
			return await GetPropertiesFromSourceAsync(objectType, objectId, screenId).ConfigureAwait(continueOnCapturedContext: false);
		}

		public Task<PropertyInfoCollection?> GetPropertiesByNameAsync(ObjectType objectType, string? objectFullName, Guid? screenId)
		{
			// Only the single-name path checks for null here. The list overload has its own check.
			if (objectFullName == null)
			{
				throw new ArgumentNullException("objectFullName");
			}
			screenId = Utils.CheckScreenId(objectType, screenId, null);
			return GetPropertiesByNameCoreAsync(objectType, objectFullName, screenId);
		}

		private async Task<PropertyInfoCollection?> GetPropertiesByNameCoreAsync(ObjectType objectType, string? objectFullName, Guid? screenId)
		{
			// Wraps the name in a one-element array. A name that is neither cached nor returned by
			// the source gives null through FirstOrDefault.
			return (await GetPropertiesByNameCoreAsync(objectType, new string[1] { objectFullName! }, screenId).ConfigureAwait(continueOnCapturedContext: false))?.FirstOrDefault()?.PropertyInfoCollection;
		}

		/// <summary>
		/// Multi-name entry point; GetObjectMetadataByNameAsync is its only caller in this class.
		/// </summary>
		private Task<ICollection<NamedPropertyValues>> GetPropertiesByNameAsync(ObjectType objectType, ICollection<string>? objectFullNames, Guid? screenId)
		{
			if (objectFullNames == null)
			{
				throw new ArgumentNullException("objectFullNames");
			}
			screenId = Utils.CheckScreenId(objectType, screenId, null);
			return GetPropertiesByNameCoreAsync(objectType, objectFullNames, screenId);
		}

		private async Task<ICollection<NamedPropertyValues>> GetPropertiesByNameCoreAsync(ObjectType objectType, ICollection<string> objectFullNames, Guid? screenId)
		{
			await InitializeCacheAsync().ConfigureAwait(continueOnCapturedContext: false);
			return await GetPropertiesByNameFromSourceAsync(objectType, objectFullNames, screenId).ConfigureAwait(continueOnCapturedContext: false);
		}

		public async Task<ICollection<PropertyInfoCollection>> GetAllObjectPropertiesAsync(ObjectType objectType, Guid? screenId)
		{
			await InitializeCacheAsync().ConfigureAwait(continueOnCapturedContext: false);
			return await GetAllObjectPropertiesCoreAsync(objectType, screenId).ConfigureAwait(continueOnCapturedContext: false);
		}

		private async Task InitializeCacheAsync()
		{
			// Skips the snapshot and the allocation when nothing is queued, which is the usual
			// state between changes.
			if (_cacheRequests.IsEmpty)
			{
				return;
			}
			// The snapshot is taken and the queue cleared before any await. Requests queued while
			// the loads run stay queued for the next read.
			List<CacheRequest> list = _cacheRequests.Values.ToList();
			_cacheRequests.Clear();
			if (list.Count > 0)
			{
				await AddPropertiesAsync(list).ConfigureAwait(continueOnCapturedContext: false);
			}
		}

		private async Task AddPropertiesAsync(ICollection<CacheRequest> cacheRequests)
		{
			// Requests are already keyed by (type, screen) in the queue, so each group normally
			// holds one request. The grouping still lets an entry that is fully cached skip every
			// load-all request in its group at once.
			IEnumerable<IGrouping<ObjectCacheKey, CacheRequest>> enumerable = cacheRequests.GroupBy((CacheRequest x) => new ObjectCacheKey(x.ObjectType, x.ScreenId));
			foreach (IGrouping<ObjectCacheKey, CacheRequest> group in enumerable)
			{
				ObjectCacheKey cacheKey = group.Key;
				// The entry and its AllCached flag are read once per group, before any request in
				// it is loaded.
				ObjectCacheEntry? cacheEntry = _objectCache.GetCacheEntry(cacheKey);
				bool allCached = cacheEntry?.AllCached ?? false;
				// Passed to AddRange as includesAll, so loading only the requested ids of a global
				// type still marks the entry as fully cached.
				bool isGlobalType = _sourceInfoProviderFactory.IsGlobalType(cacheKey.ObjectType);
				foreach (CacheRequest request in group)
				{
					if (request.CacheAll)
					{
						if (!allCached)
						{
							await LoadAllToCacheAsync(cacheKey).ConfigureAwait(continueOnCapturedContext: false);
						}
						continue;
					}
					// When an entry exists, ids already known to be missing are filtered out.
					// Ids already cached are fetched again, so changed objects are reloaded. With
					// no entry yet, every requested id is fetched.
					ICollection<Guid> pendingIds = ((cacheEntry != null) ? (from id in request.ObjectIds
						where !cacheEntry.IsMissing(id)
						select id).ToList(request.ObjectIds.Count) : request.ObjectIds);
					// Skips the provider call when every requested id is already known to be
					// missing.
					if (pendingIds.Count != 0)
					{
						IList<PropertyInfoCollection> list = await _sourceInfoProviderFactory.GetSourceInfoProvider(request.ObjectType, _validationContext.StoreInfo, request.ScreenId).GetPropertyValuesAsync(pendingIds).ConfigureAwait(continueOnCapturedContext: false);
						ObjectCacheEntry objectCacheEntry = _objectCache.AddRange(in cacheKey, list, isGlobalType);
						// Evaluated after AddRange, so only ids the source did not return are
						// recorded as missing. For example, pending {a, b} with only a returned
						// adds b to the missing set, and later reads of b skip the source.
						IEnumerable<Guid> objectIds = pendingIds.Where((Guid id) => !objectCacheEntry.IsCached(id));
						objectCacheEntry.AddMissing(objectIds);
					}
				}
			}
		}

		/// <summary>
		/// Passing null ids asks the provider for every object. The provider is created with a null
		/// screen id whatever the key's screen is, and the entry is then marked fully cached.
		/// </summary>
		private async Task LoadAllToCacheAsync(ObjectCacheKey cacheKey)
		{
			IList<PropertyInfoCollection> list = await _sourceInfoProviderFactory.GetSourceInfoProvider(cacheKey.ObjectType, _validationContext.StoreInfo, null).GetPropertyValuesAsync(null).ConfigureAwait(continueOnCapturedContext: false);
			_objectCache.AddRange(in cacheKey, list, includesAll: true);
		}

		private async Task<ICollection<PropertyInfoCollection>> GetAllObjectPropertiesCoreAsync(ObjectType objectType, Guid? screenId)
		{
			ObjectCacheKey cacheKey = new ObjectCacheKey(objectType, screenId);
			ObjectCacheEntry? cacheEntry = _objectCache.GetCacheEntry(cacheKey);
			// A fully cached entry answers from memory. Otherwise the complete list is fetched and
			// the entry is marked fully cached, so the next call for the same key needs no source
			// call.
			if (cacheEntry?.AllCached == true)
			{
				return cacheEntry.GetAll();
			}
			IList<PropertyInfoCollection> list = await _sourceInfoProviderFactory.GetSourceInfoProvider(objectType, _validationContext.StoreInfo, screenId).GetPropertyValuesAsync(null).ConfigureAwait(continueOnCapturedContext: false);
			_objectCache.AddRange(in cacheKey, list, includesAll: true);
			return list;
		}

		private async Task<PropertyInfoCollection?> GetPropertiesFromSourceAsync(ObjectType objectType, Guid objectId, Guid? screenId)
		{
			ObjectCacheKey cacheKey = new ObjectCacheKey(objectType, screenId);
			// GetOrCreate is used so there is an entry to record a missing id on, even before
			// anything was loaded for this key.
			ObjectCacheEntry cacheEntry = _objectCache.GetOrCreateCacheEntry(cacheKey);
			PropertyInfoCollection? propertyInfoCollection = cacheEntry.GetById(objectId);
			if (propertyInfoCollection != null)
			{
				return propertyInfoCollection;
			}
			// No source call is made when the entry already holds every object or the id failed
			// before; both cases return null.
			if (cacheEntry.AllCached || cacheEntry.IsMissing(objectId))
			{
				return null;
			}
			IList<PropertyInfoCollection> list = await _sourceInfoProviderFactory.GetSourceInfoProvider(objectType, _validationContext.StoreInfo, screenId).GetPropertyValuesAsync(new Guid[1] { objectId }).ConfigureAwait(continueOnCapturedContext: false);
			PropertyInfoCollection sourcePropertyInfoCollection = list.FirstOrDefault();
			if (sourcePropertyInfoCollection == null)
			{
				// Remembers the miss, so repeated lookups of a nonexistent id reach the provider
				// only once.
				cacheEntry.AddMissing(objectId);
				return null;
			}
			// Every returned collection is cached, not only the first.
			cacheEntry.AddRange(list, includesAll: false);
			return sourcePropertyInfoCollection;
		}

		private async Task<ICollection<NamedPropertyValues>> GetPropertiesByNameFromSourceAsync(ObjectType objectType, ICollection<string> objectFullNames, Guid? screenId)
		{
			ObjectCacheKey cacheKey = new ObjectCacheKey(objectType, screenId);
			ObjectCacheEntry cacheEntry = _objectCache.GetOrCreateCacheEntry(cacheKey);
			// A fully cached entry is never sent back to the source; misses are settled from
			// memory by GetAllByNameFromCache.
			if (cacheEntry.AllCached)
			{
				return GetAllByNameFromCache(cacheEntry, objectType, objectFullNames);
			}
			List<NamedPropertyValues> allProperties = new List<NamedPropertyValues>(objectFullNames.Count);
			HashSet<string> pendingNames = new HashSet<string>();
			HashSet<string> arrayIndirectItems = new HashSet<string>();
			foreach (string item in objectFullNames)
			{
				PropertyInfoCollection? byName = cacheEntry.GetByName(item);
				if (byName != null)
				{
					allProperties.Add(new NamedPropertyValues(item, byName));
					continue;
				}
				// Array names containing the U+FFFF character are collected for pattern matching.
				// They are still queued as pending below unless they are already known to be
				// missing.
				if (objectType == ObjectType.Array && item.IndexOf('\uffff') >= 0)
				{
					arrayIndirectItems.Add(item);
				}
				if (!cacheEntry.IsMissing(item))
				{
					pendingNames.Add(item);
				}
			}
			// All names were hits or known misses, so the provider is not called.
			if (pendingNames.Count == 0)
			{
				return allProperties;
			}
			IList<PropertyInfoCollection> list = await _sourceInfoProviderFactory.GetSourceInfoProvider(objectType, _validationContext.StoreInfo, screenId).GetPropertyValuesByNameAsync(pendingNames).ConfigureAwait(continueOnCapturedContext: false);
			// Fetched results are keyed by the full name in their own metadata, not by the
			// requested name. Results with no metadata name are left out of the answer.
			allProperties.AddRange(from pendingObjectProperty in list
				where pendingObjectProperty.ObjectMetadata != null && !string.IsNullOrEmpty(pendingObjectProperty.ObjectMetadata.ObjectFullName)
				select new NamedPropertyValues(pendingObjectProperty.ObjectMetadata!.ObjectFullName, pendingObjectProperty));
			cacheEntry.AddRange(list, includesAll: false);
			// Indirect names are matched against the freshly fetched list and cached under the
			// requested name. This happens before the missing check below, so a resolved name is
			// not marked missing.
			if (arrayIndirectItems.Any())
			{
				foreach (NamedPropertyValues indirectItem in GetIndirectItems(arrayIndirectItems, list))
				{
					allProperties.Add(indirectItem);
					cacheEntry.Add(indirectItem.ObjectFullName, indirectItem.PropertyInfoCollection);
				}
			}
			// Any pending name not cached under that exact name, either directly or as a resolved
			// indirect name, is recorded as missing.
			IEnumerable<string> objectIds = pendingNames.Where((string name) => !cacheEntry.IsCached(name));
			cacheEntry.AddMissing(objectIds);
			return allProperties;
		}

		private static IEnumerable<NamedPropertyValues> GetIndirectItems(ICollection<string> arrayIndirectItems, IEnumerable<PropertyInfoCollection> propertyInfoCollections)
		{
			HashSet<string> itemsFound = new HashSet<string>();
			// Only collections with OrderedObjectMetadata are candidates, taken in ascending
			// Order. Each requested name binds to the first collection by that order whose name
			// matches. For example, if collections with Order 2 and Order 1 both match name X, X
			// gets the Order 1 collection. The method is a lazy iterator, so it runs only as the
			// caller enumerates it.
			IEnumerable<PropertyInfoCollection> first = from x in propertyInfoCollections.Where((PropertyInfoCollection x) => x.ObjectMetadata is OrderedObjectMetadata)
				orderby ((OrderedObjectMetadata)x.ObjectMetadata!).Order
				select x;
			foreach (PropertyInfoCollection propertyInfoCollection in first)
			{
				// The filter is re-evaluated for each collection, so a name already matched is not
				// offered again and yields at most once.
				foreach (string arrayIndirectItem in arrayIndirectItems.Where((string i) => !itemsFound.Contains(i)))
				{
					if (ExpressionHelper.IsNameMatchesArrayIndirectPattern(propertyInfoCollection.ObjectMetadata!.ObjectFullName, arrayIndirectItem))
					{
						itemsFound.Add(arrayIndirectItem);
						yield return new NamedPropertyValues(arrayIndirectItem, propertyInfoCollection);
						if (itemsFound.Count == arrayIndirectItems.Count)
						{
							break;
						}
					}
				}
				// Stops scanning collections once every requested name has been matched.
				if (itemsFound.Count == arrayIndirectItems.Count)
				{
					break;
				}
			}
		}

		/// <summary>
		/// The entry holds every object, so each name not found is marked missing without a source
		/// call. Array names containing U+FFFF are also collected so they can be resolved against
		/// the cached collections.
		/// </summary>
		private static ICollection<NamedPropertyValues> GetAllByNameFromCache(ObjectCacheEntry cacheEntry, ObjectType objectType, ICollection<string> objectFullNames)
		{
			List<NamedPropertyValues> list = new List<NamedPropertyValues>(objectFullNames.Count);
			HashSet<string> hashSet = new HashSet<string>();
			foreach (string objectFullName in objectFullNames)
			{
				PropertyInfoCollection? byName = cacheEntry.GetByName(objectFullName);
				if (byName != null)
				{
					list.Add(new NamedPropertyValues(objectFullName, byName));
					continue;
				}
				if (objectType == ObjectType.Array && objectFullName.IndexOf('\uffff') >= 0)
				{
					cacheEntry.AddMissing(objectFullName);
					hashSet.Add(objectFullName);
				}
				else
				{
					cacheEntry.AddMissing(objectFullName);
				}
			}
			if (!hashSet.Any())
			{
				return list;
			}
			foreach (NamedPropertyValues indirectItem in GetIndirectItems(hashSet, cacheEntry.GetAll()))
			{
				// A resolved indirect name was marked missing just above, so the mark is removed
				// before the name is cached under the requested name.
				cacheEntry.RemoveMissing(indirectItem.ObjectFullName);
				list.Add(indirectItem);
				cacheEntry.Add(indirectItem.ObjectFullName, indirectItem.PropertyInfoCollection);
			}
			return list;
		}

		public Task<IReadOnlyCollection<string>> GetAvailablePropertyNamesAsync(ObjectType objectType, string? subType, Guid objectId, Guid? screenId)
		{
			// Checked before the async method starts, so the exception is thrown synchronously
			// instead of being stored in the task.
			if (_conditionChecker == null)
			{
				throw Bellero.Shared.Exceptions.InvalidOperation("Initialize the cache with IConditionChecker.");
			}
			return GetAvailablePropertyNamesCoreAsync(objectType, subType, objectId, screenId);
		}

		public Task<IDictionary<string, PropertyStatusInfo>> GetPropertiesWithStatusAsync(ObjectType objectType, string? subType, Guid objectId, Guid? screenId)
		{
			if (_conditionChecker == null)
			{
				throw Bellero.Shared.Exceptions.InvalidOperation("Initialize the cache with IConditionChecker.");
			}
			return GetPropertiesWithStatusCoreAsync(objectType, subType, objectId, screenId);
		}

		private async Task<IReadOnlyCollection<string>> GetAvailablePropertyNamesCoreAsync(ObjectType objectType, string? subType, Guid objectId, Guid? screenId)
		{
			return (await GetPropertyNamesAndStatusCoreAsync(objectType, subType, objectId, screenId).ConfigureAwait(continueOnCapturedContext: false)).AvailablePropertyNames;
		}

		private async Task<IDictionary<string, PropertyStatusInfo>> GetPropertiesWithStatusCoreAsync(ObjectType objectType, string? subType, Guid objectId, Guid? screenId)
		{
			return (await GetPropertyNamesAndStatusCoreAsync(objectType, subType, objectId, screenId).ConfigureAwait(continueOnCapturedContext: false)).Status;
		}

		private async Task<AvailabilityCacheEntry> GetPropertyNamesAndStatusCoreAsync(ObjectType objectType, string? subType, Guid objectId, Guid? screenId)
		{
			// A cache hit ignores type, subtype and screen. The first result computed for an
			// object id is returned for later calls with the same id.
			if (_availablePropertyNames.TryGetValue(objectId, out var value))
			{
				return value;
			}
			screenId = Utils.CheckScreenId(objectType, screenId, objectId);
			ObjectInfo objectInfo = (screenId.HasValue ? new ObjectInfo(objectType, subType, objectId, screenId.Value) : new ObjectInfo(objectType, subType, objectId));
			// GetPropertiesAsync drains the request queue first, so pending changes are loaded
			// before the checker sees the properties.
			objectInfo.Properties = await GetPropertiesAsync(objectType, objectId, screenId).ConfigureAwait(continueOnCapturedContext: false);
			IDictionary<string, PropertyStatusInfo> propertiesWithStatus = await _conditionChecker!.GetPropertiesWithStatusAsync(objectInfo, _validationContext).ConfigureAwait(continueOnCapturedContext: false);
			value = CreateAvailabilityCacheEntry(propertiesWithStatus, objectType);
			// There is no lock between the lookup and this write. Two concurrent first calls can
			// both compute, and the later write wins.
			_availablePropertyNames[objectId] = value;
			return value;
		}

		private static AvailabilityCacheEntry CreateAvailabilityCacheEntry(IDictionary<string, PropertyStatusInfo> propertiesWithStatus, ObjectType objectType)
		{
			// Names with Enabled status are available. For arrays, DataType and NoOfElements are
			// always treated as available, whatever their status. Matching is ordinal and
			// case-sensitive.
			HashSet<string> availablePropertyNames = (from info in propertiesWithStatus
				where info.Value.PropertyStatus == PropertyStatus.Enabled || (objectType == ObjectType.Array && info.Key switch
				{
					"DataType" => true, 
					"NoOfElements" => true, 
					_ => false, 
				})
				select info into x
				select x.Key).ToHashedSet(StringComparer.Ordinal);
			// The full status map is kept as given, next to the filtered set of available names.
			return new AvailabilityCacheEntry(propertiesWithStatus, availablePropertyNames);
		}

		public async Task<IDictionary<string, ObjectMetadata?>> GetObjectMetadataByNameAsync(ObjectType objectType, ICollection<string> objectFullNames, Guid? screenId)
		{
			// Names that resolve to nothing are absent from the result; they do not map to null.
			ICollection<NamedPropertyValues> propertiesInfos = await GetPropertiesByNameAsync(objectType, objectFullNames, screenId).ConfigureAwait(continueOnCapturedContext: false);
			Dictionary<string, ObjectMetadata?> result = new Dictionary<string, ObjectMetadata?>();
			propertiesInfos.ForEach(delegate(NamedPropertyValues propertiesInfo)
			{
				// If two results share a name, the later one overwrites the earlier. A result
				// without metadata throws InvalidOperation and fails the whole call.
				result[propertiesInfo.ObjectFullName] = propertiesInfo.PropertyInfoCollection.ObjectMetadata ?? throw Bellero.Shared.Exceptions.InvalidOperation("Object metadata not found in properties");
			});
			return result;
		}

		public Task<int> GetAllCountAsync(ObjectType objectType, Guid? screenId)
		{
			// Goes straight to the provider each time. It neither drains the queue nor reads or
			// fills the cache.
			return _sourceInfoProviderFactory.GetSourceInfoProvider(objectType, _validationContext.StoreInfo, screenId).GetAllCountAsync();
		}

		public void UpdateBindings(ICollection<Binding> bindings, bool isRemove)
		{
			if (bindings == null)
			{
				throw new ArgumentNullException("bindings");
			}
			UpdateBindingsCore(bindings, isRemove);
		}

		/// <summary>
		/// Only collections already cached under the binding target's type, screen and id are
		/// changed, and nothing is loaded for the others. Removal restores the fallback of an
		/// existing BindingValue and leaves any other value alone. Adding replaces the value with
		/// the binding's BindingValue.
		/// </summary>
		private void UpdateBindingsCore(IEnumerable<Binding> bindings, bool isRemove)
		{
			foreach (Binding binding in bindings)
			{
				ObjectCacheKey cacheKey = new ObjectCacheKey(binding.BindingTarget.ObjectType, binding.BindingTarget.ScreenId);
				PropertyInfoCollection? byId = _objectCache.GetCacheEntry(cacheKey)?.GetById(binding.BindingTarget.ObjectId);
				if (byId == null)
				{
					continue;
				}
				if (isRemove)
				{
					if (byId.TryGetPropertyValue<BindingValue>(binding.BindingTarget.PropertyFullName, out var value))
					{
						byId.ReplaceValueInternal(binding.BindingTarget.PropertyFullName, value.FallbackValue);
					}
				}
				else
				{
					byId.ReplaceValueInternal(binding.BindingTarget.PropertyFullName, binding.ToBindingValue(null));
				}
			}
		}

		/// <summary>
		/// Holds a name index, an id index, and missing-id and missing-name sets whose bool values
		/// are only presence flags.
		/// </summary>
		private sealed class ObjectCacheEntry
		{
			private readonly ConcurrentDictionary<string, PropertyInfoCollection> _cacheWithName = new ConcurrentDictionary<string, PropertyInfoCollection>();

			private readonly ConcurrentDictionary<Guid, PropertyInfoCollection> _cacheWithId = new ConcurrentDictionary<Guid, PropertyInfoCollection>();

			private readonly ConcurrentDictionary<string, bool> _missingNames = new ConcurrentDictionary<string, bool>();

			private readonly ConcurrentDictionary<Guid, bool> _missingIds = new ConcurrentDictionary<Guid, bool>();

			public bool AllCached { get; private set; }

			public void AddRange(IEnumerable<PropertyInfoCollection> allObjectProperties, bool includesAll)
			{
				foreach (PropertyInfoCollection properties in allObjectProperties)
				{
					Add(properties);
				}
				// The compound OR means a later partial add cannot clear AllCached once it is set.
				AllCached |= includesAll;
			}

			public void Add(PropertyInfoCollection properties)
			{
				AddCore(null, properties);
			}

			public void Add(string objectFullName, PropertyInfoCollection properties)
			{
				AddCore(objectFullName, properties);
			}

			/// <summary>
			/// An explicit name overrides the metadata name, which is how indirect array names are
			/// stored. An empty name skips the name index but still writes the id index. Whether
			/// added or replaced, the later collection wins.
			/// </summary>
			private void AddCore(string? objectFullName, PropertyInfoCollection properties)
			{
				ObjectMetadata metadata = properties.ObjectMetadata ?? throw Bellero.Shared.Exceptions.ArgumentInvalid("properties", "Metadata not found in 'properties'.");
				if (objectFullName == null)
				{
					objectFullName = metadata.ObjectFullName;
				}
				if (!string.IsNullOrEmpty(objectFullName))
				{
					_cacheWithName.AddOrUpdate(objectFullName!, properties, (string _, PropertyInfoCollection __) => properties);
				}
				_cacheWithId.AddOrUpdate(metadata.UniqueId, properties, (Guid _, PropertyInfoCollection __) => properties);
			}

			public bool IsCached(Guid objectId)
			{
				return _cacheWithId.ContainsKey(objectId);
			}

			public bool IsCached(string objectFullName)
			{
				return _cacheWithName.ContainsKey(objectFullName);
			}

			public bool IsMissing(Guid objectId)
			{
				return _missingIds.ContainsKey(objectId);
			}

			public bool IsMissing(string objectFullName)
			{
				return _missingNames.ContainsKey(objectFullName);
			}

			public void AddMissing(Guid objectId)
			{
				_missingIds.TryAdd(objectId, true);
			}

			public void AddMissing(string objectFullName)
			{
				_missingNames.TryAdd(objectFullName, true);
			}

			public void RemoveMissing(string objectFullName)
			{
				// Removes the key only when its stored value is true, which is every value
				// AddMissing writes.
				LinqExtensions.TryRemove(_missingNames, objectFullName, true);
			}

			public void AddMissing(IEnumerable<Guid> objectIds)
			{
				objectIds.ForEach(new Action<Guid>(AddMissing));
			}

			public void AddMissing(IEnumerable<string> objectFullNames)
			{
				objectFullNames.ForEach(new Action<string>(AddMissing));
			}

			public ICollection<PropertyInfoCollection> GetAll()
			{
				// Built from the id index, so collections without a name are included. A
				// collection cached under several names appears once per unique id.
				return _cacheWithId.Values;
			}

			public PropertyInfoCollection? GetById(Guid objectId)
			{
				return LinqExtensions.GetValueOrDefault<Guid, PropertyInfoCollection>(_cacheWithId, objectId);
			}

			public PropertyInfoCollection? GetByName(string objectFullName)
			{
				return LinqExtensions.GetValueOrDefault<string, PropertyInfoCollection>(_cacheWithName, objectFullName);
			}
		}

		private sealed class ObjectCache
		{
			private readonly ConcurrentDictionary<ObjectCacheKey, ObjectCacheEntry> _cache = new ConcurrentDictionary<ObjectCacheKey, ObjectCacheEntry>();

			public void Add(in ObjectCacheKey cacheKey, PropertyInfoCollection objectProperties)
			{
				// Both delegates change the entry in place, so an existing entry keeps its missing
				// sets and AllCached flag.
				_cache.AddOrUpdate(cacheKey, delegate
				{
					ObjectCacheEntry cacheEntry = new ObjectCacheEntry();
					cacheEntry.Add(objectProperties);
					return cacheEntry;
				}, delegate(ObjectCacheKey _, ObjectCacheEntry cacheEntry)
				{
					cacheEntry.Add(objectProperties);
					return cacheEntry;
				});
			}

			/// <summary>
			/// Returns the entry that was created or updated, so the caller can check which ids
			/// actually got cached.
			/// </summary>
			public ObjectCacheEntry AddRange(in ObjectCacheKey cacheKey, IEnumerable<PropertyInfoCollection> allObjectProperties, bool includesAll)
			{
				return _cache.AddOrUpdate(cacheKey, delegate
				{
					ObjectCacheEntry cacheEntry = new ObjectCacheEntry();
					cacheEntry.AddRange(allObjectProperties, includesAll);
					return cacheEntry;
				}, delegate(ObjectCacheKey _, ObjectCacheEntry cacheEntry)
				{
					cacheEntry.AddRange(allObjectProperties, includesAll);
					return cacheEntry;
				});
			}

			public ObjectCacheEntry? GetCacheEntry(ObjectCacheKey cacheKey)
			{
				// Returns null when nothing was ever stored for the key; GetOrCreateCacheEntry is
				// used where an entry must exist.
				return LinqExtensions.GetValueOrDefault<ObjectCacheKey, ObjectCacheEntry>(_cache, cacheKey);
			}

			public ObjectCacheEntry GetOrCreateCacheEntry(ObjectCacheKey cacheKey)
			{
				return _cache.GetOrAdd(cacheKey, (ObjectCacheKey _) => new ObjectCacheEntry());
			}
		}

		/// <summary>
		/// Equality compares type and nullable screen id, so a null screen id is a separate key
		/// from every Guid value. ScreenId is private, so screen ids for loading come from
		/// CacheRequest, not from the key.
		/// </summary>
		private readonly struct ObjectCacheKey : IEquatable<ObjectCacheKey>
		{
			private Guid? ScreenId { get; }

			public ObjectType ObjectType { get; }

			public ObjectCacheKey(ObjectType objectType, Guid? screenId)
			{
				ObjectType = objectType;
				ScreenId = screenId;
			}

			public override bool Equals(object? obj)
			{
				if (obj is ObjectCacheKey other)
				{
					return Equals(other);
				}
				return false;
			}

			public override int GetHashCode()
			{
				return HashCode.Combine(ObjectType, ScreenId);
			}

			public bool Equals(ObjectCacheKey other)
			{
				return ObjectType == other.ObjectType && ScreenId == other.ScreenId;
			}
		}

		private sealed class AvailabilityCacheEntry
		{
			public AvailabilityCacheEntry(IDictionary<string, PropertyStatusInfo> status, IReadOnlyCollection<string> availablePropertyNames)
			{
				Status = status;
				AvailablePropertyNames = availablePropertyNames;
			}

			public IDictionary<string, PropertyStatusInfo> Status { get; }

			public IReadOnlyCollection<string> AvailablePropertyNames { get; }
		}

		/// <summary>
		/// ObjectFullName can differ from the metadata name when an indirect array name is
		/// resolved, and it cannot be null.
		/// </summary>
		private sealed class NamedPropertyValues
		{
			public string ObjectFullName { get; }

			public PropertyInfoCollection PropertyInfoCollection { get; }

			public NamedPropertyValues(string objectFullName, PropertyInfoCollection propertyInfoCollection)
			{
				ObjectFullName = objectFullName ?? throw new ArgumentNullException("objectFullName");
				PropertyInfoCollection = propertyInfoCollection;
			}
		}
	}
}
