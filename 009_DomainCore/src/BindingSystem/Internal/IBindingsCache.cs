/*
 * A cached data store that returns the indexed binding collection for a given store.
 */
using Domain.Core.BindingSystem.Internal;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    internal interface IBindingsCache : ICachedDataStore
    {
        IndexedBindingCollection GetBindingsCollection(StoreInfo storeInfo);
    }
}
