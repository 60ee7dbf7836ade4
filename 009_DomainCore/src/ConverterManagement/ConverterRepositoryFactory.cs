/*
 * Builds converter repositories for a store, first working out which database file the store uses.
 * Repositories come from the domain service provider with the path and store passed in. ACO file
 * stores use the ACO temp folder, imported stores a subfolder of the project temp folder, and
 * others the project temp folder itself.
 */
using Bellero.Shared;
using Domain.Core.Common;
using System;
using System.IO;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterRepositoryFactory : IRepositoryFactory
    {
        private readonly IDomainServiceProvider _serviceProvider;

        public ConverterRepositoryFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw Exceptions.ArgumentNull(nameof(serviceProvider));
        }

        public IRepositoryBase<TModel> CreateRepository<TModel>(StoreInfo storeInfo) where TModel : class
        {
            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }

            // Only Converter is supported, which makes the cast on the return safe.
            if (typeof(TModel) != typeof(Converter))
            {
                throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
            }

            var dbPath = GetDbPath(storeInfo);
            var repository = _serviceProvider.CreateInstance<ConverterRepository>(dbPath, storeInfo);
            return (IRepositoryBase<TModel>)repository;
        }

        private object GetDbPath(StoreInfo storeInfo)
        {
            var appEnvService = _serviceProvider.GetService<IAppEnvService>();

            // ACO file stores do not need an open project, so they are handled before the project
            // check.
            if (storeInfo.StoreType == StoreType.ACOFile)
            {
                return Path.Combine(appEnvService.ACOTempPath, storeInfo.StoreId.ToString(), "Converters.db");
            }

            // Every other store type lives under the project temp folder, so without an open
            // project there is nowhere to put the file.
            if (appEnvService.ProjectTempPath == null)
            {
                throw Exceptions.InvalidOperation("Project not opened.");
            }

            // With project temp P and store id S, an imported store uses P/S/Converters.db and any
            // other store P/Converters.db.
            return storeInfo.StoreType == StoreType.Imported
                ? Path.Combine(appEnvService.ProjectTempPath, storeInfo.StoreId.ToString(), "Converters.db")
                : Path.Combine(appEnvService.ProjectTempPath, "Converters.db");
        }
    }
}
