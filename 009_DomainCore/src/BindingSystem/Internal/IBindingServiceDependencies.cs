/*
 * Groups the services a binding service draws on into one interface, so that all of them can be
 * passed or replaced as a single dependency.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.BindingSystem
{
    interface IBindingServiceDependencies
    {
        IBindingFactory BindingFactory { get; }

        IBindingTextParser BindingTextParser { get; }

        /// <summary>
        /// Source of the listeners notified when bindings change.
        /// </summary>
        IBindingListeners BindingListeners { get; }

        IValidationServiceFactory ValidationServiceFactory { get; }

        IValidationContextFactory ValidationContextFactory { get; }

        IDataChangeTracker DataChangeTracker { get; }

        IEventManager EventManager { get; }

        IAppEnvService AppEnvService { get; }

        /// <summary>
        /// Cache that hands out indexed binding collections per store.
        /// </summary>
        IBindingsCache BindingsCache { get; }

        IPropertyDefinitionStore PropertyDefinitionStore { get; }
    }
}
