/*
 * Caches migrated items per object type and optional screen id, so later steps can map legacy ids,
 * full names or child names to new unique ids and parent ids. A null screen id keys the
 * project-level map for a type. Each key holds one MigrationMap, which AddItem fills and the Get
 * methods read. A second table collects AddedOrUpdated change entries per screen for screen
 * contents and script blocks. GetAllChanges and GetAllScreenChanges hand both sets out as change
 * collections for the same store.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class MigrationBindingCache
    {
        private readonly StoreInfo _storeInfo;

        public MigrationBindingCache(StoreInfo storeInfo)
        {
            _storeInfo = storeInfo;
        }

        /// <summary>
        /// Because the key pairs the type with the screen id, lookups with different screen ids,
        /// null included, never see each other's items.
        /// </summary>
        private readonly ConcurrentDictionary<(ObjectType ObjectType, Guid? ScreenId), MigrationMap> _allIdsByTypeMap
            = new ConcurrentDictionary<(ObjectType ObjectType, Guid? ScreenId), MigrationMap>();

        private readonly ConcurrentDictionary<Guid, ChangeInfoCollection> _screenChanges
            = new ConcurrentDictionary<Guid, ChangeInfoCollection>();

        /// <summary>
        /// Returns an empty list, not null, when nothing was added for the key.
        /// </summary>
        public IList<MigratedItem> GetAllItems(ObjectType type, Guid? screenUniqueId = null)
        {
            if (!_allIdsByTypeMap.TryGetValue((type, screenUniqueId), out var migrationMap))
            {
                return new List<MigratedItem>(0);
            }
            return migrationMap.AllItems;
        }

        public MigratedItem GetItemById(ObjectType type, LegacyId id, Guid? screenUniqueId = null)
        {
            if (!_allIdsByTypeMap.TryGetValue((type, screenUniqueId), out var migrationMap)
                || !migrationMap.TryGetValueByOldId(id.Key, out var value))
            {
                return null;
            }

            return value;
        }

        public MigratedItem GetItemIdByName(ObjectType type, string objectFullName, Guid? screenUniqueId = null)
        {
            if (!_allIdsByTypeMap.TryGetValue((type, screenUniqueId), out var migrationMap)
                || !migrationMap.TryGetValueByObjectFullName(objectFullName, out var value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Gives only the unique id of the matched child, or null when the map or the child is
        /// missing; MigrationMap narrows the search by the parent id.
        /// </summary>
        public Guid? GetItemIdByChildName(ObjectType objectType, LegacyId parentId, string childName, Guid? screenUniqueId = null)
        {
            if (_allIdsByTypeMap.TryGetValue((objectType, screenUniqueId), out var migrationMap)
                && migrationMap.TryGetValueByChildName(parentId, childName, out var value))
            {
                return value.UniqueId;
            }

            return null;
        }

        /// <summary>
        /// The map for the key is created on the first add, and MigrationMap.AddItem decides how
        /// duplicate ids and names are handled.
        /// </summary>
        public void AddItem(ObjectType type, LegacyId id, MigratedItem item, Guid? screenUniqueId = null)
        {
            _allIdsByTypeMap
                .GetOrAdd((type, screenUniqueId), new MigrationMap())
                .AddItem(id.Key, item);
        }

        /// <summary>
        /// Records the screen and every child it enumerates as AddedOrUpdated changes tagged with
        /// the screen's id. Repeat calls for the same screen add to the same collection.
        /// </summary>
        public void PrepareGraphicObjectChangeInfo(PropertyObject screen)
        {
            if (screen == null)
            {
                return;
            }

            var childDict = _screenChanges.GetOrAdd(screen.UniqueId, new ChangeInfoCollection(_storeInfo, screen.UniqueId));

            screen.EnumerateSelfAndAllChildren().ForEach(x =>
            {
                var changeInfo = new ChangeInfo(x.Type, x.SubType, x.UniqueId, x.Name, screen.UniqueId);

                childDict.Add(ChangeType.AddedOrUpdated, changeInfo);
            });
        }

        /// <summary>
        /// Works like the method above, but for script blocks, using each block's display name and
        /// the given screen id.
        /// </summary>
        public void PrepareBlockChangeInfo(Guid screenId, ScriptSectionCollection sections)
        {
            if (sections == null)
            {
                return;
            }

            var childDict = _screenChanges.GetOrAdd(screenId, new ChangeInfoCollection(_storeInfo, screenId));

            sections.EnumerateBlocks().ForEach(x =>
            {
                var changeInfo = new ChangeInfo(x.Type, x.SubType, x.UniqueId, x.GetDisplayName(), screenId);

                childDict.Add(ChangeType.AddedOrUpdated, changeInfo);
            });
        }

        /// <summary>
        /// Builds one change entry per cached item, with its parent ids and no screen id. Types in
        /// excludeTypes are skipped, and a call with no arguments keeps every type. The per-screen
        /// changes are not part of this result.
        /// </summary>
        public ChangeInfoCollection GetAllChanges(params ObjectType[] excludeTypes)
        {
            ChangeInfoCollection changeInfoCollection = new ChangeInfoCollection(this._storeInfo);
            foreach (var item in _allIdsByTypeMap.Where(x => !excludeTypes.Contains(x.Key.Item1)))
            {
                foreach (var migratedItem in item.Value.AllItems)
                {
                    changeInfoCollection.Add(ChangeType.AddedOrUpdated, new ChangeInfo(
                        item.Key.Item1,
                        migratedItem.SubType,
                        migratedItem.UniqueId,
                        migratedItem.FullName).WithParents(migratedItem.ParentIds));
                }
            }
            return changeInfoCollection;
        }

        public ICollection<ChangeInfoCollection> GetAllScreenChanges()
        {
            return _screenChanges.Values;
        }

        /// <summary>
        /// The screen id goes through Utils.CheckScreenId before the lookup, so the key used may
        /// differ from the argument. The result holds only names that were found; missing names are
        /// absent, and an unknown key gives an empty dictionary.
        /// </summary>
        public IDictionary<string, ObjectMetadata> GetObjectMetadataAsync(ObjectType objectType, ICollection<string> objectFullNames, Guid? screenId)
        {
            if (objectFullNames == null)
            {
                throw new ArgumentNullException(nameof(objectFullNames));
            }
            screenId = Utils.CheckScreenId(objectType, screenId, null);

            Dictionary<string, ObjectMetadata> result = new Dictionary<string, ObjectMetadata>();
            if (!_allIdsByTypeMap.TryGetValue((objectType, screenId), out var migratedItems))
            {
                return result;
            }

            // For indirect addresses, a missing exact name gets a second try against array
            // indirect items whose pattern matches it.
            objectFullNames.ForEach(objectFullName =>
            {
                if(migratedItems.TryGetValueByObjectFullName(objectFullName, out var migratedItem))
                {
                    result[objectFullName] = new ObjectMetadata(objectType, migratedItem.SubType, migratedItem.UniqueId, migratedItem.FullName, migratedItem.ParentIds);
                }
                else if (objectType == ObjectType.IndirectAddress)
                {
                    // itt lehet, hogy csak tömb indirect van, aminek nem szerepel a mappben a név
                    if (migratedItems.TryGetValueForArrayIndirect(objectFullName, out migratedItem))
                    {
                        result[objectFullName] = new ObjectMetadata(objectType, migratedItem.SubType, migratedItem.UniqueId, migratedItem.FullName, migratedItem.ParentIds);
                    }
                }
            });

            return result;
        }
    }
}
