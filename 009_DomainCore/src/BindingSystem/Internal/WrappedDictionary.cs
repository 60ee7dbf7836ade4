/*
 * Presents a Dictionary of BindingEntry values as a read-only dictionary of IBindingFilter without
 * copying it. Every member reads the wrapped dictionary directly, so the view always reflects its
 * current content and cannot change it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.BindingSystem.Internal
{
    internal sealed class WrappedDictionary<TKey> : IReadOnlyDictionary<TKey, IBindingFilter>
    {
        private readonly Dictionary<TKey, BindingEntry> _bindings;

        public WrappedDictionary(Dictionary<TKey, BindingEntry> bindings)
        {
            _bindings = bindings;
        }

        /// <summary>
        /// Each enumeration builds new key/value pairs on the fly, upcasting the values.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, IBindingFilter>> GetEnumerator()
            => _bindings.Select(kv => new KeyValuePair<TKey, IBindingFilter>(kv.Key, kv.Value)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int Count => _bindings.Count;

        public bool ContainsKey(TKey key) => _bindings.ContainsKey(key);

        public bool TryGetValue(TKey key, out IBindingFilter value)
        {
            if (_bindings.TryGetValue(key, out var v))
            {
                value = v;
                return true;
            }

            // A missing key sets the out value to null and returns false.
            value = null;
            return false;
        }

        public IBindingFilter this[TKey key] => _bindings[key];

        public IEnumerable<TKey> Keys => _bindings.Keys;

        public IEnumerable<IBindingFilter> Values => _bindings.Values;
    }
}
