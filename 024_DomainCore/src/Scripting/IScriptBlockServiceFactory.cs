/*
 * Gets the script service for one screen by id and store info.
 */
using Domain.Core.Common;

namespace Domain.Core.Scripting
{
    public interface IScriptBlockServiceFactory
    {
        IScriptService GetService(System.Guid screenId, StoreInfo storeInfo);
    }
}
