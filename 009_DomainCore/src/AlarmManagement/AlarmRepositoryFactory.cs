/*
 * Picks the repository for a model type: AlarmGroup gets AlarmGroupRepository and AlarmObject gets
 * AlarmRepository. Both are built by the service provider on the same Alarm.db in the project temp
 * path, with the given store info. Any other model type throws a not-supported error.
 */
using System.IO;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.AlarmManagement
{
    internal class AlarmRepositoryFactory : ProjectRepositoryFactoryBase
    {
        public AlarmRepositoryFactory(IDomainServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
        
        protected override IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
        {
            var alarmViewDbFullPath = Path.Combine(projectTempPath, "Alarm.db");
            if (typeof(TModel) == typeof(AlarmGroup))
            {
                return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<AlarmGroupRepository>(alarmViewDbFullPath, storeInfo);
            }

            if (typeof(TModel) == typeof(AlarmObject))
            {
                return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<AlarmRepository>(alarmViewDbFullPath, storeInfo);
            }

            throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
        }
    }
}
