/*
 * Bundles the services that domain services need, resolving the app environment and service
 * factory from the provider at construction, and derives the current project's store info on
 * demand.
 */
using Domain.Core.BindingSystem;
using Domain.Core.Extensions;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Common
{
	internal class ServiceDependencies : IServiceDependencies
	{
		private StoreInfo _projectStoreInfo;

		public ServiceDependencies(
			IBindingServiceFactory bindingServiceFactory,
			IApplicationLimits limits,
			IValidationContextFactory validationContextFactory,
			IDataChangeTracker dataChangeTracker,
			IValidationServiceFactory validationServiceFactory,
			ISourceInfoProviderFactory sourceInfoProviderFactory,
			IDomainServiceProvider serviceProvider)
		{
			BindingServiceFactory = bindingServiceFactory;
			Limits = limits;
			ValidationContextFactory = validationContextFactory;
			DataChangeTracker = dataChangeTracker;
			ValidationServiceFactory = validationServiceFactory;
			SourceInfoProviderFactory = sourceInfoProviderFactory;
			ServiceProvider = serviceProvider;
			AppEnvService = serviceProvider.GetService<IAppEnvService>();
			ServiceFactory = serviceProvider.GetService<IServiceFactory>();
		}

		public IBindingServiceFactory BindingServiceFactory { get; }
		public IDomainServiceProvider ServiceProvider { get; }
		public IApplicationLimits Limits { get; }
		public IValidationContextFactory ValidationContextFactory { get; }
		public IDataChangeTracker DataChangeTracker { get; }
		public IValidationServiceFactory ValidationServiceFactory { get; }
		public ISourceInfoProviderFactory SourceInfoProviderFactory { get; }
		public IServiceFactory ServiceFactory { get; }
		public IAppEnvService AppEnvService { get; }

		public StoreInfo ProjectStoreInfo
		{
			get
			{
				// Returns null while no project is open. The cached StoreInfo is reused while the
				// project id stays the same and rebuilt when it changes: opening project A and
				// then B yields a new StoreInfo for B, and switching back to A builds another.
				if (AppEnvService.CurrentProjectId == null)
				{
					return null;
				}

				if (_projectStoreInfo == null || _projectStoreInfo.StoreId != AppEnvService.CurrentProjectId)
				{
					_projectStoreInfo = new StoreInfo { StoreType = StoreType.Project, StoreId = AppEnvService.CurrentProjectId.Value };
				}

				return _projectStoreInfo;
			}
		}
	}
}
