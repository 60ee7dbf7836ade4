/*
 * Caches per-key values computed by a supplied function, such as per-property visibility or
 * editability flags, and raises an indexer change so that bindings read the values again.
 */
using Bellero.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;

namespace Bellero.Core.TabManagement
{
    public class GridViewItemFlags<T> : BindableBase
    {
        private readonly Func<string, T> _valueSource;
        private readonly Dictionary<string, T> _flags = new Dictionary<string, T>();

        public GridViewItemFlags(Func<string, T> valueSource)
        {
            _valueSource = valueSource ?? throw new ArgumentNullException(nameof(valueSource));
        }

        public T this[string key]
        {
            get
            {
                if (key == null)
                    throw new ArgumentNullException(nameof(key));

                // A key with no cached entry is computed fresh on every read and is not stored;
                // only Reevaluate(key) puts a value into the cache.
                return _flags.TryGetValue(key, out var value)
                    ? value
                    : _valueSource(key);
            }
            private set
            {
                if (key == null)
                    throw new ArgumentNullException(nameof(key));

                // When the cached value already equals the new one, no notification is raised; a
                // key that is not yet cached always notifies.
                if (_flags.TryGetValue(key, out var currentState) && Equals(currentState, value))
                    return;

                _flags[key] = value;
                // "Item[]" is the property name WPF bindings watch for indexer changes, so every
                // bound key is read again, not just this one.
                OnPropertyChanged("Item[]");
            }
        }

        public void Reevaluate()
        {
            // Once the cache is cleared, every read falls back to the value source, so bindings
            // get freshly computed values.
            _flags.Clear();
            OnPropertyChanged("Item[]");
        }

        public void Reevaluate(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            this[key] = _valueSource(key);
        }

        /// <summary>
        /// Unlike Reevaluate(), this clears without notifying, so bound views keep showing the old
        /// values until they read again for some other reason.
        /// </summary>
        public void Clear() => _flags.Clear();
    }
}
