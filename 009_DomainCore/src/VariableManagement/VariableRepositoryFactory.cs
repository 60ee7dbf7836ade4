/*
 * Builds the repository for a requested model type inside a project's temporary folder. Each
 * supported type gets its repository from the service provider with the same storage path and
 * store info, so all of them point at one database file. Any other type raises a not-supported
 * error.
 */
using System.IO;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    internal class VariableRepositoryFactory : ProjectRepositoryFactoryBase
    {
        /// <summary>
        /// Joined onto the project temp path, so a temp path of C:\Temp\Proj gives
        /// C:\Temp\Proj\Variables.db.
        /// </summary>
        private const string VariableDbName = "Variables.db";

        public VariableRepositoryFactory(IDomainServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// Exact type comparisons are used, so a subclass of a supported model does not match and
        /// falls through to the exception.
        /// </summary>
        protected override IRepositoryBase<TModel>? CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
        {
            var storagePath = Path.Combine(projectTempPath, VariableDbName);

            if (typeof(TModel) == typeof(Variable))
            {
                // The as cast gives null if the created repository does not implement
                // IRepositoryBase<TModel>.
                return ServiceProvider.CreateInstance<VariableRepository>(storagePath, storeInfo) as IRepositoryBase<TModel>;
            }

            if (typeof(TModel) == typeof(VariableFolder))
            {
                return ServiceProvider.CreateInstance<VariableFolderRepository>(storagePath, storeInfo) as IRepositoryBase<TModel>;
            }

            if (typeof(TModel) == typeof(VariableType))
            {
                return ServiceProvider.CreateInstance<VariableTypeRepository>(storagePath, storeInfo) as IRepositoryBase<TModel>;
            }

            if (typeof(TModel) == typeof(ScanRate))
            {
                return ServiceProvider.CreateInstance<ScanRateRepository>(storagePath, storeInfo) as IRepositoryBase<TModel>;
            }

            // PropertyObject requests are served by the symbol view repository.
            if (typeof(TModel) == typeof(PropertyObject))
            {
                return ServiceProvider.CreateInstance<SymbolViewRepository>(storagePath, storeInfo) as IRepositoryBase<TModel>;
            }

            throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
        }
    }
}
