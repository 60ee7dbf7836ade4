/*
 * Indexes the migrated items of one type and screen twice, once by legacy id key and once by full
 * name. Both indexes keep the first item added for a key. AllItems is read from the id index, so
 * items without a name still appear there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.BindingSystem;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class MigrationMap
    {
        /// <summary>
        /// A null item is stored under its id but not under a name, and items with empty names are
        /// not indexed by name.
        /// </summary>
        public void AddItem(string oldId, MigratedItem migratedItem)
        {
            _itemsByOldId.TryAdd(oldId, migratedItem);

            if (!string.IsNullOrEmpty(migratedItem?.FullName))
            {
                _itemsByObjectFullName.TryAdd(migratedItem.FullName, migratedItem);
            }
        }

        public IList<MigratedItem> AllItems => _itemsByOldId.Values.ToList();

        public bool TryGetValueByOldId(string key, out MigratedItem value)
        {
            return _itemsByOldId.TryGetValue(key, out value);
        }

        public bool TryGetValueByObjectFullName(string fullName, out MigratedItem value)
        {
            value = null;
            return !string.IsNullOrEmpty(fullName)
                   && _itemsByObjectFullName.TryGetValue(fullName, out value);
        }

        /// <summary>
        /// Scans every named item, keeps those whose name matches the requested array indirect name
        /// according to ExpressionHelper, and returns the variable item with the lowest Order.
        /// </summary>
        public bool TryGetValueForArrayIndirect(string fullName, out MigratedItem value)
        {
            var returnItems = this._itemsByObjectFullName
                .Select(i => i.Value)
                .Where(item => ExpressionHelper.IsNameMatchesArrayIndirectPattern(item.FullName, fullName));
            value = returnItems.OfType<VariableMigratedItem>().OrderBy(x => x.Order).FirstOrDefault();
            return value != null;
        }

        public bool TryGetValueByChildName(LegacyId parentId, string childName, out MigratedItem value)
        {
            // The prefix keeps the parent key up to and including its last dot. For example, "3.7"
            // gives "3.", so keys such as "3.1" and "3.9" are searched. A key with no dot gives an
            // empty prefix, so every key is searched. The first item whose full name equals
            // childName is returned.
            var parentKey = parentId.Key.Substring(0, parentId.Key.LastIndexOf('.') + 1);
            var keys = this._itemsByOldId.Keys.Where(x => x.StartsWith(parentKey, StringComparison.Ordinal));
            value = keys.Select(key => _itemsByOldId[key]).FirstOrDefault(childValue => childValue.FullName == childName);
            return value != null;
        }

        private readonly ConcurrentDictionary<string, MigratedItem> _itemsByOldId = new ConcurrentDictionary<string, MigratedItem>();
        private readonly ConcurrentDictionary<string, MigratedItem> _itemsByObjectFullName = new ConcurrentDictionary<string, MigratedItem>();
    }
}
