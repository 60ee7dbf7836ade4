using Domain.Core.BindingSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using static Domain.Core.BindingSystem.BindingHelper;

namespace Domain.Core.Common
{
    /// <summary>
    /// Changes for one screen, grouped by change type. Each type keeps one set indexed both by
    /// object id and by object type plus name. Once frozen, every add throws.
    /// </summary>
    public class ChangeInfoCollection : FreezableBase, IReadOnlyCollection<KeyValuePair<ChangeType, IReadOnlyCollection<ChangeInfo>>>
    {
        /// <summary>
        /// Identifies the screen's UniqueID.
        /// </summary>
        public Guid? ScreenUniqueId { get; }

        public StoreInfo StoreInfo { get; }

        public ICollection<BindingType> ChangedBindingTypes => _changedBindingTypes;

        /// <summary>
        /// (Readonly) empty collection object for ChangeInfo Object.
        /// </summary>
        public static readonly ChangeInfoCollection Empty = new ChangeInfoCollection(new StoreInfo(), default).AsFrozen();

        private readonly FreezableCollection<BindingType> _changedBindingTypes = new FreezableCollection<BindingType>();

        private readonly Dictionary<ChangeType, ChangeInfoCollectionSet> _items = new Dictionary<ChangeType, ChangeInfoCollectionSet>();

        /// <summary>
        /// Changes that belong to no screen.
        /// </summary>
        public ChangeInfoCollection(StoreInfo storeInfo)
            : this(storeInfo, null)
        {
        }

        public ChangeInfoCollection(StoreInfo storeInfo, Guid? screenUniqueId)
        {
            StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            ScreenUniqueId = screenUniqueId;
        }

        /// <summary>
        /// Only the binding type set is frozen here; the per-type sets in _items are left as they
        /// are, and CheckFrozen is what guards them.
        /// </summary>
        protected override void FreezeOverride()
        {
            _changedBindingTypes.Freeze();
        }

        /// <summary>
        /// Add ChangeInfo to ChangeInfoCollection for ChangeType.
        /// </summary>
        /// <param name="changeType">changeType for ChangeInfoObject.</param>
        /// <param name="changeInfo">ChangeInfoObject.</param>
        /// <returns>Return current ChangeInfoCollection object with the added  changeType.</returns>
        public ChangeInfoCollection Add(ChangeType changeType, ChangeInfo changeInfo)
        {
            // The null check runs before CheckFrozen, so a null argument throws
            // ArgumentNullException even on a frozen collection.
            if (changeInfo == null)
            {
                throw new ArgumentNullException(nameof(changeInfo));
            }

            CheckFrozen();

            AddCore(changeType, changeInfo);

            // Returns this so calls can be chained.
            return this;
        }

        private void AddCore(ChangeType changeType, ChangeInfo changeInfo)
        {
            var changeInfoCollection = GetOrCreateCollection(changeType);
            changeInfoCollection.AddOrUpdate(changeInfo);
        }

        /// <summary>
        /// A set is created the first time a change type is added and is never removed, so Count
        /// only grows.
        /// </summary>
        private ChangeInfoCollectionSet GetOrCreateCollection(ChangeType changeType)
        {
            if (_items.TryGetValue(changeType, out ChangeInfoCollectionSet collectionSet))
            {
                return collectionSet;
            }

            collectionSet = new ChangeInfoCollectionSet(changeType);
            _items.Add(changeType, collectionSet);

            return collectionSet;
        }

        /// <summary>
        /// Add ChangeInfo collection to ChangeInfoCollection for ChangeType.
        /// </summary>
        /// <param name="changeType">changeType for ChangeInfoObject.</param>
        /// <param name="changes">ChangeInfoObject collection.</param>
        public void AddRange(ChangeType changeType, IEnumerable<ChangeInfo> changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            CheckFrozen();

            AddRangeCore(changeType, changes);
        }

        private void AddRangeCore(ChangeType changeType, IEnumerable<ChangeInfo> source)
        {
            var changeInfoCollection = GetOrCreateCollection(changeType);
            changeInfoCollection.AddOrUpdateRange(source);
        }

        /// <summary>
        /// Append to the current collection.
        /// </summary>
        /// <param name="changes">changes.</param>
        public void AddRange(ChangeInfoCollection changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            CheckFrozen();
            // Binding types go into a hash set, so repeats from the source collection are dropped.
            foreach (var changedBinding in changes.ChangedBindingTypes)
            {
                ChangedBindingTypes.Add(changedBinding);
            }

            // Each source group is merged by its own change type, using the same property merge
            // rule as a single add.
            foreach (var changeType in changes)
            {
                AddRangeCore(changeType.Key, changeType.Value);
            }
        }

        /// <summary>
        /// The argument and frozen checks run at once; the items are only read when the returned
        /// task is awaited.
        /// </summary>
        public Task AddRangeAsync(ChangeType changeType, IAsyncEnumerable<ChangeInfo> changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            CheckFrozen();

            return AddRangeCoreAsync(changeType, changes);
        }

        private Task AddRangeCoreAsync(ChangeType changeType, IAsyncEnumerable<ChangeInfo> source)
        {
            var changeInfoCollection = GetOrCreateCollection(changeType);
            return changeInfoCollection.AddOrUpdateRangeAsync(source);
        }

        /// <summary>
        /// Add ChangeInfo to ChangeInfoCollection for ChangeType.
        /// </summary>
        /// <param name="changeType">changeType for ChangeInfoObject.</param>
        /// <param name="objectType">objectType of ChangeInfoObject.</param>
        /// <param name="objectId">objectId of ChangeInfoObject.</param>
        /// <param name="objectName">objectName of ChangeInfoObject; without a name it is stored as empty.</param>
        /// <returns>Return ChangeInfo Object.</returns>
        public ChangeInfo Add(ChangeType changeType, ObjectType objectType, Guid objectId, string objectName = null)
        {
            // There is no null check on objectName; ChangeInfo receives it as given.
            CheckFrozen();

            var changeInfo = new ChangeInfo(objectType, objectId, objectName);
            AddCore(changeType, changeInfo);

            return changeInfo;
        }

        /// <summary>
        /// Add ChangeInfo to ChangeInfoCollection for ChangeType.
        /// </summary>
        /// <param name="changeType">changeType for ChangeInfoObject.</param>
        /// <param name="objectType">objectType of ChangeInfoObject.</param>
        /// <param name="subType">subType of ChangeInfoObject.</param>
        /// <param name="objectId">objectId of ChangeInfoObject.</param>
        /// <param name="objectName">objectName of ChangeInfoObject.</param>
        /// <returns>Return ChangeInfo Object.</returns>
        public ChangeInfo Add(ChangeType changeType, ObjectType objectType, string subType, Guid objectId, string objectName)
        {
            CheckFrozen();

            var changeInfo = new ChangeInfo(objectType, subType, objectId, objectName);
            AddCore(changeType, changeInfo);

            return changeInfo;
        }

        /// <summary>
        /// Returns true if ChangeInfoCollection contains ChangeInfoObject for requested ChangeType.
        /// </summary>
        /// <param name="type">changeType.</param>
        /// <returns>true or false.</returns>
        public bool ContainsKey(ChangeType type)
        {
            return _items.ContainsKey(type);
        }

        /// <summary>
        /// Return ChangeInfo object collection for provided ChangeType.
        /// </summary>
        /// <param name="changeType">changeType.</param>
        /// <returns>ChangeInfo object collection.</returns>
        public IReadOnlyCollection<ChangeInfo> GetChanges(ChangeType changeType)
        {
            // Returns null for an unknown change type, while the two grouped getters below return
            // a frozen Empty instead.
            return TryGetCollectionSet(changeType, out var changeInfoCollectionSet) ? changeInfoCollectionSet.CollectionById : null;
        }

        /// <summary>
        /// Return ChangeCollectionById for provided ChangeType.
        /// </summary>
        /// <param name="changeType">changeType.</param>
        /// <returns>Change key value collection by SchemeId for changeType.</returns>
        public ChangeCollectionById GetChangesGroupedByObjectId(ChangeType changeType)
        {
            return TryGetCollectionSet(changeType, out var changeInfoCollectionSet) ? changeInfoCollectionSet.CollectionById : ChangeCollectionById.Empty;
        }

        /// <summary>
        /// Return ChangeCollectionByName for provided ChangeType.
        /// </summary>
        /// <param name="changeType">Change key value collection by schemeName for provided changeType.</param>
        /// <returns>ChangeCollectionByName for changeType.</returns>
        public ChangeCollectionByName GetChangesGroupedByObjectName(ChangeType changeType)
        {
            return TryGetCollectionSet(changeType, out var changeInfoCollectionSet) ? changeInfoCollectionSet.CollectionByName : ChangeCollectionByName.Empty;
        }

        public IEnumerator<KeyValuePair<ChangeType, IReadOnlyCollection<ChangeInfo>>> GetEnumerator()
        {
            // Each group is exposed through its by-id view, so an item whose full name is empty
            // still shows up here.
            return _items.Select(item => new KeyValuePair<ChangeType, IReadOnlyCollection<ChangeInfo>>(item.Key, item.Value.CollectionById)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _items.Count;

        private bool TryGetCollectionSet(ChangeType changeType, out ChangeInfoCollectionSet changeInfoCollectionSet)
        {
            return _items.TryGetValue(changeType, out changeInfoCollectionSet);
        }
    }

    /// <summary>
    /// Holds the changes of one change type in two views. The by-name view skips items whose full
    /// name is empty, so it can hold fewer entries than the by-id view.
    /// </summary>
    public sealed class ChangeInfoCollectionSet
    {
        public ChangeCollectionById CollectionById { get; } = new ChangeCollectionById();

        public ChangeCollectionByName CollectionByName { get; } = new ChangeCollectionByName();

        private ChangeType ChangeType { get; }

        public ChangeInfoCollectionSet(ChangeType changeType)
        {
            ChangeType = changeType;
        }

        public void AddOrUpdate(ChangeInfo changeInfo)
        {
            if (changeInfo == null)
            {
                throw new ArgumentNullException(nameof(changeInfo));
            }

            // Except for property changes, a later ChangeInfo with the same ObjectId replaces the
            // earlier one in both views.
            if (ChangeType != ChangeType.PropertyChange)
            {
                CollectionById[changeInfo.ObjectId] = changeInfo;
                CollectionByName.AddOrUpdate(changeInfo);
                return;
            }

            // For property changes, the first ChangeInfo for an id is kept, and later ones only
            // add their property names to it. The stored instance is modified in place.
            if (!CollectionById.TryGetValue(changeInfo.ObjectId, out var objectWithProperties))
            {
                CollectionById[changeInfo.ObjectId] = changeInfo;
                CollectionByName.AddOrUpdate(changeInfo);
                return;
            }

            // Duplicate property names are only dropped if the PropertyFullNames collection itself
            // removes them.
            AddRange(objectWithProperties.PropertyFullNames, changeInfo.PropertyFullNames);
        }

        public void AddOrUpdateRange(IEnumerable<ChangeInfo> changeInfoCollection)
        {
            if (changeInfoCollection == null)
            {
                throw new ArgumentNullException(nameof(changeInfoCollection));
            }

            if (ChangeType != ChangeType.PropertyChange)
            {
                foreach (var changeInfo in changeInfoCollection)
                {
                    CollectionById[changeInfo.ObjectId] = changeInfo;
                    CollectionByName.AddOrUpdate(changeInfo);
                }

                return;
            }

            // Same merge rule as AddOrUpdate, applied to each item in order. A null item throws
            // NullReferenceException here rather than ArgumentNullException.
            foreach (var changeInfo in changeInfoCollection)
            {
                if (!CollectionById.TryGetValue(changeInfo.ObjectId, out var objectWithProperties))
                {
                    CollectionById[changeInfo.ObjectId] = changeInfo;
                    CollectionByName.AddOrUpdate(changeInfo);
                }
                else
                {
                    AddRange(objectWithProperties.PropertyFullNames, changeInfo.PropertyFullNames);
                }
            }
        }

        /// <summary>
        /// The local function lets the null check throw synchronously instead of being captured in
        /// the returned task.
        /// </summary>
        public Task AddOrUpdateRangeAsync(IAsyncEnumerable<ChangeInfo> changeInfoCollection)
        {
            if (changeInfoCollection == null)
            {
                throw new ArgumentNullException(nameof(changeInfoCollection));
            }

            return AddOrUpdateRangeCoreAsync(changeInfoCollection);

            async Task AddOrUpdateRangeCoreAsync(IAsyncEnumerable<ChangeInfo> source)
            {
                if (ChangeType != ChangeType.PropertyChange)
                {
                    // ConfigureAwait(false) means later items may be added on a thread-pool
                    // thread; the sets have no locking, so callers must not add concurrently.
                    await foreach (var changeInfo in source.ConfigureAwait(false))
                    {
                        CollectionById[changeInfo.ObjectId] = changeInfo;
                        CollectionByName.AddOrUpdate(changeInfo);
                    }

                    return;
                }

                await foreach (var changeInfo in source.ConfigureAwait(false))
                {
                    if (!CollectionById.TryGetValue(changeInfo.ObjectId, out var objectWithProperties))
                    {
                        CollectionById[changeInfo.ObjectId] = changeInfo;
                        CollectionByName.AddOrUpdate(changeInfo);
                    }
                    else
                    {
                        AddRange(objectWithProperties.PropertyFullNames, changeInfo.PropertyFullNames);
                    }
                }
            }
        }

        /// <summary>
        /// Plain Add with no duplicate check; any de-duplication depends on the target collection.
        /// </summary>
        private static void AddRange<T>(ICollection<T> target, IEnumerable<T> source)
        {
            foreach (var item in source)
            {
                target.Add(item);
            }
        }
    }

    /// <summary>
    /// Key collection for schemeId grouping.
    /// </summary>
    public sealed class ChangeCollectionById : KeyedFreezableCollection<Guid, ChangeInfo>
    {
        /// <summary>
        /// Returns key for schemeId.
        /// </summary>
        /// <param name="value">Value is changeInfo object.</param>
        /// <returns>SchemeId key.</returns>
        protected override Guid GetKey(ChangeInfo value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return value.ObjectId;
        }

        protected override IEqualityComparer<Guid> GetKeyComparer()
        {
            return EqualityComparer<Guid>.Default;
        }

        /// <summary>
        /// static readonly ChangeCollectionById.Empty.
        /// </summary>
        public static readonly ChangeCollectionById Empty = new ChangeCollectionById().AsFrozen();

        /// <summary>
        /// Returns true if this collection contains key with the specified objectId.
        /// </summary>
        /// <param name="objectId">The objectId to check if collection contains the key for.</param>
        /// <returns>true if this collection contains the key with the specified objectId; otherwise, false.</returns>
        public bool ContainsId(Guid objectId)
        {
            return ContainsKey(objectId);
        }
    }

    /// <summary>
    /// Key collection for objectName grouping.
    /// </summary>
    public sealed class ChangeCollectionByName : KeyedFreezableCollection<(ObjectType ObjectType, string ObjectName), ChangeInfo>
    {
        public static readonly ChangeCollectionByName Empty = new ChangeCollectionByName().AsFrozen();

        /// <summary>
        /// The name part of the key is normalised the same way in GetKey, ContainsName,
        /// GetChangeInfo and AddOrUpdate, so lookups match stored keys.
        /// </summary>
        protected override (ObjectType ObjectType, string ObjectName) GetKey(ChangeInfo value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return (value.ObjectType, FormatName(value.ObjectType, value.ObjectFullName));
        }

        /// <summary>
        /// Equipment names are passed through TrimEquipmentNameFromBinding, so differing equipment
        /// paths can share a key; other types use the full name unchanged.
        /// </summary>
        private static string FormatName(ObjectType objectType, string fullName) => 
            objectType == ObjectType.Equipment ? fullName.TrimEquipmentNameFromBinding() : fullName;

        protected override IEqualityComparer<(ObjectType ObjectType, string ObjectName)> GetKeyComparer()
        {
            return EqualityComparer<(ObjectType ObjectType, string ObjectName)>.Default;
        }

        /// <summary>
        /// Returns true if this collection contains key with the specified objectName.
        /// </summary>
        /// <param name="type">object type to look for.</param>
        /// <param name="fullName">Full name of object (bindingPath) to look for.</param>
        /// <returns>True or false.</returns>
        public bool ContainsName(ObjectType type, string fullName)
        {
            return ContainsKey((type, FormatName(type, fullName)));
        }

        /// <summary>
        /// Gets the ChangeInfo object with the specified objectName.
        /// </summary>
        /// <param name="type">object type to look for.</param>
        /// <param name="fullName">Full name of object (bindingPath) to look for.</param>
        /// <returns>ChangeInfo object for the given objectname.</returns>
        public ChangeInfo GetChangeInfo(ObjectType type, string fullName)
        {
            // Returns null for a null or empty name without a lookup, matching AddOrUpdate, which
            // never stores such names.
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }

            var retVal = TryGetValue((type, FormatName(type, fullName)), out var changeInfo);
            return retVal ? changeInfo : null;
        }

        public void AddOrUpdate(ChangeInfo value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Names that are null or empty are not indexed. The item still exists in the by-id
            // view.
            if (string.IsNullOrEmpty(value.ObjectFullName))
            {
                return;
            }

            // The indexer overwrites, so the last change with the same type and formatted name
            // wins.
            this[(value.ObjectType, FormatName(value.ObjectType, value.ObjectFullName))] = value;
        }
    }
}
