/*
 * A fluent options object whose setters return the same instance for chaining. IsPermanent stays
 * null until one of them is called.
 */
namespace Domain.Core.Common
{
    public class CacheEntryConfiguration : ICacheEntryConfiguration
    {
        /// <inheritdoc />
        public bool? IsPermanent { get; private set; }

        /// <inheritdoc />
        public ICacheEntryConfiguration MarkAsPermanent()
        {
            IsPermanent = true;
            return this;
        }

        /// <inheritdoc />
        public ICacheEntryConfiguration MarkAsTemporary()
        {
            IsPermanent = false;
            return this;
        }

        /// <summary>
        /// Starts with IsPermanent null, which tells the cache to keep an entry's current
        /// permanence.
        /// </summary>
        public static ICacheEntryConfiguration CreateDefault() => new CacheEntryConfiguration();
    }
}
