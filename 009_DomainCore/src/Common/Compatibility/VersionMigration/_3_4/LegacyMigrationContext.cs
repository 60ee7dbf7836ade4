/*
 * Keeps property name and value pairs recorded during load, grouped by object type, so later steps
 * can read them back by type and property name. A list is created for a type on its first add and
 * only grows after that.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class LegacyMigrationContext
    {
        private readonly ConcurrentDictionary<ObjectType, List<LegacyItem>> _concurrentDictionary = new ConcurrentDictionary<ObjectType, List<LegacyItem>>();

        public void AddAfterLoadLegacyItem(ObjectType objectType, LegacyItem legacyItem)
        {
            // The check and TryAdd together ensure a list exists. The List itself is not thread
            // safe, so adds to it are made under a lock on the list.
            if (!_concurrentDictionary.ContainsKey(objectType))
            {
                _concurrentDictionary.TryAdd(objectType, new List<LegacyItem>());
            }
            var legacyItems = _concurrentDictionary[objectType];
            lock (legacyItems)
            {
                legacyItems.Add(legacyItem);
            }
        }

        /// <summary>
        /// Returns the value of the first item with that exact property name. Null means the type
        /// was never recorded, no name matched, or the stored value itself is null.
        /// </summary>
        public object GetAfterLoadLegacyItemValue(ObjectType objectType, string propertyName)
        {
            if (!_concurrentDictionary.TryGetValue(objectType, out var legacyItems))
            {
                return null;
            }
            var legacyItem = legacyItems.FirstOrDefault(x => x.PropertyName == propertyName)?.PropertyValue;
            return legacyItem;
        }

        /// <summary>
        /// An unseen type gives null rather than an empty sequence, and a seen type gives the
        /// stored list itself, not a copy.
        /// </summary>
        public IEnumerable<LegacyItem> GetAfterLoadLegacyItems(ObjectType objectType)
        {
            if (!_concurrentDictionary.TryGetValue(objectType, out var legacyItems))
            {
                return null;
            }
            return legacyItems;
        }
    }

    internal class LegacyItem
    {
        public LegacyItem(string propertyName, object propertyValue)
        {
            PropertyName = propertyName;
            PropertyValue = propertyValue;
        }

        public string PropertyName { get; }

        public object PropertyValue { get; }
    }
}
