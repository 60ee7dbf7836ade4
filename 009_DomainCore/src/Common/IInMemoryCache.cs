using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.Common
{
    /// <summary>
    /// Async keyed cache of reference values; evicted entries are reported through
    /// CacheEvictionReason.
    /// </summary>
    public interface IInMemoryCache<T> : IDisposable where T : class
    {
        /// <summary>
        /// Asynchronously gets the value associated with this key if it exists, or generates a new entry using the provided key and a value from the given factory if the key is not found.
        /// </summary>
        /// <param name="key">An object identifying the requested cache entry.</param>
        /// <param name="objectFactory">The factory that creates the output object.</param>
        /// <returns>The value associated with this key.</returns>
        Task<ICacheEntry<T>> GetOrCreateAsync(object key, ICacheEntryConfiguration configuration, Func<object, ICacheEntryConfiguration?, Task<T?>> objectFactory);

        /// <summary>
        /// Asynchronously gets the value associated with this key if it exists or null otherwise, and also update it into cache.
        /// </summary>
        /// <param name="key">An object identifying the requested cache entry.</param>
        /// <param name="updateCallback">The action that updates target object</param>
        Task<ICacheEntry<T>?> TryGetAndUpdateAsync(object key, Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task> updateCallback);

        /// <summary>
        /// Asynchronously update the cache entry value associated with this key if it exists.
        /// </summary>
        /// <param name="key">An object identifying the requested cache entry.</param>
        /// <param name="updateCallback">The action that updates target object</param>
        /// <returns>true if the update value associated with this key.; false otherwise</returns>
        Task<bool> TryUpdateAsync(object key, Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task> updateCallback);

        /// <summary>
        /// Asynchronously update the cache entry value associated with this filter if it exists.
        /// </summary>
        /// <param name="filter">The item that compare target entry with</param>
        /// <param name="updateCallback">The action that updates target object</param>
        /// <returns>true if there was at least one entry updated; false if the filter not matched on any entries.</returns>
        Task<bool> TryUpdateByFilterAsync(Func<ICacheEntry<T>, bool> filter, Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task> updateCallback);

        /// <summary>
        /// Asynchronously update the cache entry value associated with this filter if it exists.
        /// </summary>
        /// <param name="filter">The item that compare target entry with</param>
        /// <param name="updateCallback">The action that updates target object</param>
        /// <returns>The entries matching the filter.</returns>
        Task<IList<ICacheEntry<T>>> GetByFilterAndUpdateAsync(Func<ICacheEntry<T>, bool> filter, Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task> updateCallback);

        /// <summary>
        /// Removes the cache entry associated with this key.
        /// </summary>
        /// <param name="key">An object identifying the requested cache entry.</param>
        Task RemoveAsync(object key);

        /// <summary>
        /// Removes the cache entry based on the filter
        /// </summary>
        Task RemoveByFilterAsync(Func<ICacheEntry<T>, bool> filter);

        /// <summary>
        /// Clears all cache entry.
        /// </summary>
        Task ClearAsync();
    }
}
