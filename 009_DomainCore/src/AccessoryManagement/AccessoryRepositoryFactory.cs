/*
 * Builds the accessory repository for a project and places its database as Accessory.db inside the
 * project's temporary folder. Only Accessory is accepted as the model type, and any other type
 * raises a not-supported error.
 */
using Bellero.Shared;
using Domain.Core.Common;
using System.IO;

namespace Domain.Core.AccessoryManagement
{
    internal class AccessoryRepositoryFactory : ProjectRepositoryFactoryBase
    {
        private const string AccessoryDbName = "Accessory.db";

        public AccessoryRepositoryFactory(IDomainServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        protected override IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
        {
            if (typeof(TModel) != typeof(Accessory))
            {
                throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
            }

            var fileName = Path.Combine(projectTempPath, AccessoryDbName);

            // The cast goes through object because the compiler can't convert AccessoryRepository
            // to IRepositoryBase<TModel> for a generic TModel, even after the type check.
            return (IRepositoryBase<TModel>)(object)ServiceProvider.CreateInstance<AccessoryRepository>(fileName, storeInfo);
        }
    }
}
