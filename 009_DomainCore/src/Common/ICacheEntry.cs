namespace Domain.Core.Common
{
    /// <summary>
    /// Out-variant, so an entry of a derived type can be used as an entry of its base type.
    /// </summary>
    public interface ICacheEntry<out T> where T : class
    {
        /// <summary>
        /// Gets the key associated with the cache entry.
        /// </summary>
        object Key { get; }

        /// <summary>
        /// Gets the value of the cache entry.
        /// </summary>
        T Value { get; }
    }
}
