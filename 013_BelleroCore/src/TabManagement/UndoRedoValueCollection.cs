/*
 * Maps object ids to values, where the entry stored under Guid.Empty serves as the value returned
 * for any id that has no entry of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellero.Core.TabManagement
{
    public class UndoRedoValueCollection
    {
        private readonly Dictionary<Guid, object> _items = new Dictionary<Guid, object>();

        public bool Any()
        {
            return _items.Count > 0;
        }

        public bool Any(Func<object, bool> valueFilter)
        {
            if (valueFilter == null)
                throw new ArgumentNullException(nameof(valueFilter));

            return _items.Select(i => i.Value).Any(valueFilter);
        }

        public void SetValue(object value)
        {
            // Stored under Guid.Empty, so it becomes the fallback for every id without its own
            // value.
            _items[Guid.Empty] = value;
        }

        public void SetValues(UndoRedoValueCollection values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            foreach (var value in values._items)
            {
                // Entries from the other collection overwrite entries with the same id here,
                // including the Guid.Empty fallback.
                _items[value.Key] = value.Value;
            }
        }

        public void SetValue(Guid objectId, object value)
        {
            _items[objectId] = value;
        }

        public object GetValue(Guid objectId)
        {
            if (_items.TryGetValue(objectId, out var value))
                return value;

            // For example, with only SetValue(5) stored, GetValue(anyId) returns 5; with nothing
            // stored it returns null.
            return !_items.TryGetValue(Guid.Empty, out value) 
                ? null 
                : value;
        }
    }
}
