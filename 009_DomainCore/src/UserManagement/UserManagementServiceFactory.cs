/*
 * Hands out the user management service by asking the domain service provider to create a
 * UserManagementService.
 */
using Domain.Core.Common;

namespace Domain.Core.UserManagement;

internal sealed class UserManagementServiceFactory : IServiceFactory<IUserManagementService>
{
    #region Fields

    private readonly IDomainServiceProvider _domainServiceProvider;
    #endregion

    #region Constructors

    public UserManagementServiceFactory(IDomainServiceProvider domainServiceProvider)
    {
        _domainServiceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));
    }
    #endregion

    #region Methods

    public IUserManagementService GetService(StoreInfo storeInfo = null, Guid? screenId = default)
    {
        // storeInfo and screenId are not used, so every call gets the same kind of instance
        // whatever it passes.
        return _domainServiceProvider.CreateInstance<UserManagementService>();
    }
    #endregion
}
