/*
 * Hands out the IUserManagementService for a given StoreInfo.
 */
using Domain.Core.Common;

namespace Domain.Core.UserManagement
{
	public interface IUserManagementServiceFactory
    {
        IUserManagementService GetService(StoreInfo storeInfo);
    }
}
