/*
 * Hands out an IInMemoryObjectStore per StoreInfo; the factory is also a cached data store and
 * binding listener.
 */
using Domain.Core.BindingSystem;

namespace Domain.Core.Common
{
    internal interface IInMemoryObjectStoreFactory : ICachedDataStore, IBindingListener
    {
        IInMemoryObjectStore GetStore(StoreInfo storeInfo);
    }
}
