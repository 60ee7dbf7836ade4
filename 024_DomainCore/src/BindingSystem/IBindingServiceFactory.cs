/*
 * Creates an IBindingService for a given StoreInfo.
 */
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    public interface IBindingServiceFactory
    {
        IBindingService CreateBindingService(StoreInfo storeInfo);
    }
}
