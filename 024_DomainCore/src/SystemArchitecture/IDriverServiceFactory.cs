/*
 * Hands out the IDriverService bound to a given StoreInfo.
 */
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
	public interface IDriverServiceFactory
    {
        IDriverService GetService(StoreInfo store);
    }
}
