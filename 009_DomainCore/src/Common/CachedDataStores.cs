/*
 * Wraps a list of cached data stores supplied at construction and hands that same list back as an
 * enumerable, without copying or changing it.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.Common
{
    /// <summary>
    /// Holds a list of all cached data elements.
    /// </summary>
    public class CachedDataStores : ICachedDataStores
    {
        private readonly IList<ICachedDataStore> _cachedDataStores;

        public CachedDataStores(IList<ICachedDataStore> cachedDataStores)
        {
            _cachedDataStores = cachedDataStores ?? throw new ArgumentNullException(nameof(cachedDataStores));
        }

        public IEnumerable<ICachedDataStore> GetCachedDataStores()
        {
            return _cachedDataStores;
        }
    }
}
