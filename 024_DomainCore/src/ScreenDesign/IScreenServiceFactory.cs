/*
 * Gets one screen's service by unique id and store info.
 */
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    public interface IScreenServiceFactory
    {
        IScreenService GetScreenService(global::System.Guid screenUniqueId, StoreInfo storeInfo);
    }
}
