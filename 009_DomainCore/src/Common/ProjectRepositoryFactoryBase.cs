/*
 * Creates repositories for the open project. CreateRepository checks the store argument, requires
 * the app environment to report a project temp path, and passes that path to the subclass's
 * CreateOverride.
 */
using System;
using Bellero.Shared.Extensions;

namespace Domain.Core.Common
{
	internal abstract class ProjectRepositoryFactoryBase : IRepositoryFactory
	{
		protected ProjectRepositoryFactoryBase(IDomainServiceProvider serviceProvider) =>
			ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

		protected IDomainServiceProvider ServiceProvider { get; }

		public IRepositoryBase<TModel> CreateRepository<TModel>(StoreInfo storeInfo) where TModel : class
		{
			if (storeInfo == null)
			{
				throw new ArgumentNullException(nameof(storeInfo));
			}

			// Only project stores are handled; any other store type throws
			// NotSupportedException.
			if (storeInfo.StoreType != StoreType.Project)
			{
				throw new NotSupportedException($"The {storeInfo.StoreType} not supported.");
			}

			// A null or empty ProjectTempPath is treated as no project being open, so
			// CreateOverride always receives a non-empty path.
			var appEnvService = ServiceProvider.GetService<IAppEnvService>();
			if (string.IsNullOrEmpty(appEnvService.ProjectTempPath))
			{
				throw new InvalidOperationException("Project not opened.");
			}

			return CreateOverride<TModel>(storeInfo, appEnvService.ProjectTempPath);
		}

		protected abstract IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath) where TModel : class;
	}
}
