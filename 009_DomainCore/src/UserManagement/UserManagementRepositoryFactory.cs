/*
 * Creates repositories for users and user groups, both over the Security.db file in the project's
 * temporary folder; any other model type is rejected with a NotSupported exception.
 */
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.UserManagement;

internal sealed class UserManagementRepositoryFactory : ProjectRepositoryFactoryBase
{
    #region Constants

    private const string UserDbName = "Security.db";
    #endregion

    #region Constructors

    public UserManagementRepositoryFactory(IDomainServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
    #endregion

    #region Methods

    protected override IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
    {
        // Both repository types share this path; for example, a temp path of C:\Temp\P gives
        // C:\Temp\P\Security.db.
        var storePath = Path.Combine(projectTempPath, UserDbName);
        if (typeof(TModel) == typeof(User))
        {
            return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<UserRepository>(storePath, storeInfo);
        }

        if (typeof(TModel) == typeof(UserGroup))
        {
            return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<UserGroupRepository>(storePath, storeInfo);
        }

        throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)), null);
    }
    #endregion
}
