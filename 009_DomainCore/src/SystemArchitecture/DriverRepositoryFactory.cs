/*
 * Picks the repository class for a requested model type and creates it. The driver, equipment and
 * combined driver-and-equipment repositories all point at the same database file under the project
 * temp path.
 */
using System.IO;
using Domain.Core.Common;
using static Bellero.Shared.Exceptions;
namespace Domain.Core.SystemArchitecture
{
    class DriverRepositoryFactory : ProjectRepositoryFactoryBase
    {
        public const string DriverDbName = "DriverConfig.db";
        public DriverRepositoryFactory(IDomainServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        protected override IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
        {
            var dbPath = Path.Combine(projectTempPath, DriverDbName);
            if (typeof(TModel) == typeof(Driver))
                return (IRepositoryBase<TModel>)(object)ServiceProvider.CreateInstance<DriverRepository>(dbPath, storeInfo);
            if (typeof(TModel) == typeof(Equipment))
                return (IRepositoryBase<TModel>)(object)ServiceProvider.CreateInstance<EquipmentRepository>(dbPath, storeInfo);
            if (typeof(TModel) == typeof(DriverEquipmentBase))
                return (IRepositoryBase<TModel>)(object)ServiceProvider.CreateInstance<DriverAndEquipmentRepository>(dbPath, storeInfo);
            // The checks use exact type equality, so any other model type, including subtypes of
            // the three listed, ends in a NotSupported exception.
            throw NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
        }
    }
}
