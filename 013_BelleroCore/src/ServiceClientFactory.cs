using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Domain.Core.Common;

namespace Bellero.Core
{
    /// <summary>
    /// Every service handed out is wrapped in a ServiceProxy sharing one TaskMonitor, so
    /// WaitForAllRunningTasks covers all calls made through this factory.
    /// </summary>
    public class ServiceClientFactory : IServiceClientFactory
    {
        /// <summary>
        /// Shared by all proxies of all factory instances, with one slot, so wrapped asynchronous
        /// service calls run strictly one at a time application-wide.
        /// </summary>
        public static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        private readonly IDomainServiceProvider _serviceProvider;
        private readonly TaskMonitor _taskMonitor;

        public ServiceClientFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

            _taskMonitor = new TaskMonitor();
        }

        /// <summary>
        /// Gets instance of a service.
        /// </summary>
        /// <typeparam name="T">Type of the service contract.</typeparam>
        /// <returns>An instance of the service.</returns>
        /// <remarks>
        /// Convenient for getting the current model service.
        /// </remarks>
        public T GetInstance<T>()
            where T : class
        {
            return GetInstanceImpl<T>(null, null);
        }

        /// <summary>
        /// Gets instance of a service.
        /// </summary>
        /// <typeparam name="T">Type of the service contract.</typeparam>
        /// <param name="storeInfo">Store information for choosing service implementation.</param>
        /// <returns>An instance of the service.</returns>
        public T GetInstance<T>(StoreInfo storeInfo)
            where T : class
        {
            return GetInstanceImpl<T>(storeInfo, null);
        }

        /// <summary>
        /// Gets instance of a service.
        /// </summary>
        /// <typeparam name="T">Type of the service contract.</typeparam>
        /// <param name="storeInfo">Store information for choosing service implementation.</param>
        /// <param name="screenId">Screen ID.</param>
        /// <returns>An instance of the service.</returns>
        /// <remarks>
        /// Convenient for getting the model service by specifying screenId.
        /// </remarks>
        public T GetInstance<T>(StoreInfo storeInfo, Guid screenId)
            where T : class
        {
            return GetInstanceImpl<T>(storeInfo, screenId);
        }

        /// <summary>
        /// Creates an instance of a service.
        /// </summary>
        /// <typeparam name="T">Type of the service contract.</typeparam>
        /// <param name="args">Arguments for the service constructor.</param>
        /// <returns>An instance of the service.</returns>
        public T CreateInstance<T>(params object[] args)
            where T : class
        {
            var service = _serviceProvider.CreateInstance<T>(args);

            return Proxy(service);
        }

        /// <summary>
        /// Waits for the all tasks to complete.
        /// </summary>
        /// <returns>A task presenting asynchronous operation.</returns>
        public Task WaitForAllRunningTasks()
        {
            // Only tasks registered up to this call are awaited; calls started afterwards are not
            // included.
            return _taskMonitor.WaitForAllTasks();
        }

        private T GetInstanceImpl<T>(StoreInfo storeInfo, Guid? screenId)
           where T : class
        {
            var factory = _serviceProvider.GetService<IServiceFactory>();

            // The store-specific factory is tried first; when it returns null the provider's
            // default registration is used.
            var service = factory.GetService<T>(storeInfo, screenId) ?? _serviceProvider.GetService<T>();

            return Proxy(service);
        }

        private T Proxy<T>(T service)
            where T : class
        {
            var proxy = new ServiceProxy<T>(service, _taskMonitor);

            // The transparent proxy implements T, so callers cannot tell it from the real service.
            return proxy.GetTransparentProxy();
        }
    }
}
