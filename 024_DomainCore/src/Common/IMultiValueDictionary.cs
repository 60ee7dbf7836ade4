using System.Collections.Generic;

namespace Domain.Core.Common
{
    /// <summary>
    /// Dictionary holding several values per key. Reading a missing key gives an empty collection;
    /// a key disappears once its last value is removed.
    /// </summary>
    /// <typeparam name="TKey">Type of the keys.</typeparam>
    /// <typeparam name="TValue">Type of the values.</typeparam>
    public interface IMultiValueDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, ICollection<TValue>>
    {
        /// <summary>
        /// Gets the keys that hold at least one value (or were added through AddRange).
        /// </summary>
        new ICollection<TKey> Keys { get; }

        /// <summary>
        /// Gets the value collections, one per key.
        /// </summary>
        new IReadOnlyCollection<ICollection<TValue>> Values { get; }

        /// <summary>
        /// Adds the value under the key and returns the key's live value collection.
        /// </summary>
        IReadOnlyCollection<TValue> Add(TKey key, TValue value);

        /// <summary>
        /// Adds all values under the key.
        /// </summary>
        void AddRange(TKey key, IEnumerable<TValue> values);

        /// <summary>
        /// Removes the key with all its values.
        /// </summary>
        bool Remove(TKey key);

        /// <summary>
        /// Removes one value from the key.
        /// </summary>
        bool Remove(TKey key, TValue value);

        /// <summary>
        /// Removes every key and value.
        /// </summary>
        void Clear();

        /// <summary>
        /// Whether the key holds the value.
        /// </summary>
        bool ContainsValue(TKey key, TValue value);

        /// <summary>
        /// Whether any key holds the value.
        /// </summary>
        bool ContainsValue(TValue value);

        /// <summary>
        /// The values of the key, or an empty collection for a missing key.
        /// </summary>
        ICollection<TValue> GetValues(TKey key);
    }
}
