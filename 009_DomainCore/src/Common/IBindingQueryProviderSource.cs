/*
 * A contract that returns a binding query provider for a given store.
 */
using Domain.Core.BindingSystem;

namespace Domain.Core.Common;

internal interface IBindingQueryProviderSource
{
    IBindingQueryProvider GetProvider(StoreInfo storeInfo);
}
