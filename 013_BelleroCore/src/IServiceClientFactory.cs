using System;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Bellero.Core
{
    /// <summary>
    /// Provides the service client instances.
    /// </summary>
    public interface IServiceClientFactory
    {
        /// <summary>
        /// Gets the instance of the requested service client.
        /// </summary>
        T GetInstance<T>() where T : class;

        /// <summary>
        /// Gets the instance of the requested service client for the given store.
        /// </summary>
        T GetInstance<T>(StoreInfo storeInfo) where T : class;

        /// <summary>
        /// Gets the instance of the requested service client for the given store and screen.
        /// </summary>
        T GetInstance<T>(StoreInfo storeInfo, Guid screenId) where T : class;

        /// <summary>
        /// Creates a new instance of the requested service client.
        /// </summary>
        T CreateInstance<T>(params object[] args) where T : class;

        /// <summary>
        /// Waits for all running tasks.
        /// </summary>
        Task WaitForAllRunningTasks();
    }
}
