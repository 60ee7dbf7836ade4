using System;
using System.Collections.Generic;

namespace Domain.Core.Common
{
    /// <summary>
    /// This interface is adapter that uses IOC container
    /// </summary>
    public interface IDomainServiceProvider
    {
        /// <summary>
        /// Registration methods return the provider so calls can be chained.
        /// </summary>
        IDomainServiceProvider AddTransient(Type serviceType, Type implementationType);
        IDomainServiceProvider AddTransient<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService;
        IDomainServiceProvider AddTransient<TService, TImplementation>(
            Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService;

        IDomainServiceProvider AddSingleton(Type serviceType, Type implementationType);
        IDomainServiceProvider AddSingleton(Type serviceType, object implementationInstance);
        IDomainServiceProvider AddSingleton<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService;
        IDomainServiceProvider AddSingleton<TService>(TService implementationInstance) where TService : class;
        IDomainServiceProvider AddSingleton<TService, TImplementation>(
            Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService;

        /// <summary>
        /// GetService is the required lookup; the GetOptionalService forms exist for services that
        /// may not be registered.
        /// </summary>
        TService GetService<TService>();

        /// <summary>
        /// Create an instance of TService if it is not registered in IOC Container
        /// </summary>
        TService CreateInstance<TService>(params object[] args);
        /// <summary>
        /// Create an instance of type if it is not registered in IOC Container
        /// </summary>
        object CreateInstance(Type type, params object[] args);

        object GetService(Type serviceType);
        TService GetOptionalService<TService>();
        object GetOptionalService(Type serviceType);
        IEnumerable<TService> GetServices<TService>();
    }
}
