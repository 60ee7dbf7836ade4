/*
 * Groups the services that internal domain code draws on: binding, validation and service
 * factories, application limits, change tracking, source info, the domain service provider, the
 * application environment, and the project's StoreInfo. All of them are exposed as read-only
 * properties.
 */
using Domain.Core.ValidationSystem;
using Domain.Core.BindingSystem;

namespace Domain.Core.Common
{
    internal interface IServiceDependencies
    {
        IBindingServiceFactory BindingServiceFactory { get; }

        IApplicationLimits Limits { get; }

        IValidationContextFactory ValidationContextFactory { get; }

        IDataChangeTracker DataChangeTracker { get; }

        IValidationServiceFactory ValidationServiceFactory { get; }

        ISourceInfoProviderFactory SourceInfoProviderFactory { get; }

        IDomainServiceProvider ServiceProvider { get; }

        IServiceFactory ServiceFactory { get; }

        IAppEnvService AppEnvService { get; }

        StoreInfo ProjectStoreInfo { get; }
    }
}
