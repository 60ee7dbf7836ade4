namespace Domain.Core.Common
{
    /// <summary>
    /// Why an entry left the cache; None is the default state of an entry still held.
    /// </summary>
    public enum CacheEvictionReason
    {
        /// <summary>
        /// The entry was not removed from the cache
        /// </summary>
        None = 0,

        /// <summary>
        /// The entry was removed by a call to <see cref="IInMemoryCache{T}.RemoveAsync(object)"/> or
        /// <see cref="IInMemoryCache{T}.RemoveByFilterAsync"/>.
        /// </summary>
        Removed = 1,

        /// <summary>
        /// The entry was removed by a call to 
        /// <see cref="IInMemoryCache{T}.GetOrCreateAsync"/>
        /// with the same key, or a call to <see cref="IInMemoryCache{T}.ClearAsync"/>.
        /// </summary>
        Replaced = 2,

        /// <summary>
        /// The entry was removed because the cache was full.
        /// </summary>
        Capacity = 3,
    }
}
