/*
 * Builds repositories for logging models, placing both group and record repositories on the same
 * Logging.db file in the project's temp folder. Each is created with that path and the store info
 * through the service provider. Any other model type is rejected with a not-supported exception.
 */
using Domain.Core.Common;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.DataLoggingManagement;

internal class LoggingRepositoryFactory : ProjectRepositoryFactoryBase
{
    public LoggingRepositoryFactory(IDomainServiceProvider serviceProvider) : base(serviceProvider)
    {

    }

    protected override IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
    {
        var dbFullPath = Path.Combine(projectTempPath, "Logging.db");
        if (typeof(TModel) == typeof(LoggingGroup))
        {
            return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<LoggingGroupRepository>(dbFullPath, storeInfo);
        }
        else if (typeof(TModel) == typeof(LoggingRecord))
        {
            return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<LoggingRecordRepository>(dbFullPath, storeInfo);
        }
        throw NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
    }
}
