/*
 * Contracts for listing cached data stores and for saving or closing one store, identified by a
 * StoreInfo, asynchronously; saving accepts cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Common
{
    public interface ICachedDataStores
    {
        IEnumerable<ICachedDataStore> GetCachedDataStores();
    }

    public interface ICachedDataStore
    {
        Task SaveAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default);

        Task CloseAsync(StoreInfo storeInfo);
    }
}
