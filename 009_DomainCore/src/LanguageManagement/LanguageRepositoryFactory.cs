/*
 * Builds the repositories for one store's language data. CreateRepository first resolves the
 * store's Language.db path, then has the domain service provider construct the repository matching
 * the requested model type, passing it that path and the store info. Only LanguageTable and
 * LanguageText are served; any other model type throws NotSupported.
 */
using System.IO;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageRepositoryFactory : IRepositoryFactory
    {
        private readonly IDomainServiceProvider _serviceProvider;

        public LanguageRepositoryFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw Exceptions.ArgumentNull(nameof(serviceProvider));
        }

        public IRepositoryBase<TModel> CreateRepository<TModel>(StoreInfo storeInfo) where TModel : class
        {
            if (storeInfo == null) throw Exceptions.ArgumentNull(nameof(storeInfo));
            // The path is resolved before the type check, so a non-ACO store without a project
            // path throws InvalidOperation even for an unsupported model type.
            var dbPath = GetDbPath(storeInfo);

            // Exact type equality, so a subclass of either model falls through to the NotSupported
            // error.
            if (typeof(TModel) == typeof(LanguageTable))
                return (IRepositoryBase<TModel>)_serviceProvider.CreateInstance<LanguageTableRepository>(dbPath, storeInfo);
            else if (typeof(TModel) == typeof(LanguageText))
                return (IRepositoryBase<TModel>)_serviceProvider.CreateInstance<LanguageTextRepository>(dbPath, storeInfo);

            throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
        }

        /// <summary>
        /// ACO stores use the shared temp folder under their StoreId. Otherwise ProjectTempPath
        /// must be set. StoreType.Project shares one project-level Language.db, and other types get a
        /// StoreId subfolder.
        /// </summary>
        private object GetDbPath(StoreInfo storeInfo)
        {
            var appEnvService = _serviceProvider.GetService<IAppEnvService>();
            // Checked before ProjectTempPath, so ACO stores resolve to
            // ACOTempPath/<StoreId>/Language.db even when no project path is set.
            if (storeInfo.StoreType == StoreType.ACO) return Path.Combine(appEnvService.ACOTempPath, storeInfo.StoreId.ToString(), "Language.db");

            if (appEnvService.ProjectTempPath == null) throw Exceptions.InvalidOperation("Project path not set.");
            if (storeInfo.StoreType == StoreType.Project) return Path.Combine(appEnvService.ProjectTempPath, "Language.db");
            else
                return Path.Combine(appEnvService.ProjectTempPath, storeInfo.StoreId.ToString(), "Language.db");
        }
    }
}
