/*
 * Builds binding services and bundles the services they depend on. BindingServiceFactory has three
 * entry points: the public CreateBindingService and the two GetService overloads for
 * IBindingService and IBindingServiceInternal. All three route into CreateBindingServiceCore,
 * which rejects a null store and leaves construction to the domain service provider.
 * BindingServiceDependencies is an immutable holder whose constructor checks its services once, so
 * code reading its properties can skip null checks on all of them except PropertyDefinitionStore.
 */
#nullable disable

using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Microsoft.CodeAnalysis;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

namespace Domain.Core.BindingSystem
{
    internal class BindingServiceFactory : IBindingServiceFactory, IServiceFactory<IBindingService>, IServiceFactory<IBindingServiceInternal>
    {
        private readonly IDomainServiceProvider _serviceProvider;
        public BindingServiceFactory(IDomainServiceProvider serviceProvider)
        {
            // The provider is required at construction because every service this factory returns
            // is created through it.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }
        /// <summary>
        /// This is the shared path for all three entry points. A null store throws here, before the
        /// provider is reached. Otherwise storeInfo is passed as the argument to the provider's
        /// CreateInstance call.
        /// </summary>
        private BindingService CreateBindingServiceCore(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }
            return _serviceProvider.CreateInstance<BindingService>(storeInfo);
        }
        public IBindingService CreateBindingService(StoreInfo storeInfo)
        {
            return CreateBindingServiceCore(storeInfo);
        }
        /// <summary>
        /// Both parameters are optional, but storeInfo must still be non-null. Calling GetService()
        /// without it reaches CreateBindingServiceCore and throws.
        /// </summary>
        public IBindingService GetService(StoreInfo storeInfo = null, Guid? screenId = null)
        {
            return CreateBindingServiceCore(storeInfo);
        }
        /// <summary>
        /// This is an explicit implementation, so the overload is only reachable through
        /// IServiceFactory&lt;IBindingServiceInternal&gt;. It builds the same BindingService as the
        /// public methods and returns it through the internal interface.
        /// </summary>
        IBindingServiceInternal IServiceFactory<IBindingServiceInternal>.GetService(StoreInfo storeInfo, Guid? screenId)
        {
            return CreateBindingServiceCore(storeInfo);
        }
    }

    internal class BindingServiceDependencies : IBindingServiceDependencies
    {
        public BindingServiceDependencies(
            IBindingFactory bindingFactory,
            IBindingTextParser bindingTextParser,
            IBindingListeners bindingListeners,
            IValidationServiceFactory validationServiceFactory,
            IValidationContextFactory validationContextFactory,
            IDataChangeTracker dataChangeTracker,
            IEventManager eventManager,
            IAppEnvService appEnvService,
            IBindingsCache bindingsCache,
            IPropertyDefinitionStore propertyDefinitionStore)
        {
            BindingFactory = bindingFactory ?? throw new ArgumentNullException(nameof(bindingFactory));
            BindingTextParser = bindingTextParser ?? throw new ArgumentNullException(nameof(bindingTextParser));
            BindingListeners = bindingListeners ?? throw new ArgumentNullException(nameof(bindingListeners));
            ValidationServiceFactory = validationServiceFactory ?? throw new ArgumentNullException(nameof(validationServiceFactory));
            ValidationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
            DataChangeTracker = dataChangeTracker ?? throw new ArgumentNullException(nameof(dataChangeTracker));
            EventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
            AppEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            BindingsCache = bindingsCache ?? throw new ArgumentNullException(nameof(bindingsCache));
            // PropertyDefinitionStore is the one dependency stored without a null check, so it may
            // be null and anything reading it has to allow for that.
            PropertyDefinitionStore = propertyDefinitionStore;
        }
        public IBindingFactory BindingFactory { get; }
        public IBindingTextParser BindingTextParser { get; }
        public IBindingListeners BindingListeners { get; }
        public IValidationServiceFactory ValidationServiceFactory { get; }
        public IValidationContextFactory ValidationContextFactory { get; }
        public IDataChangeTracker DataChangeTracker { get; }
        public IEventManager EventManager { get; }
        public IAppEnvService AppEnvService { get; }
        public IBindingsCache BindingsCache { get; }
        public IPropertyDefinitionStore PropertyDefinitionStore { get; }
    }
}
