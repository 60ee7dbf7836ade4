namespace Domain.Core.Common
{
    using System;

    /// <summary>
    /// Provides service for creating a service for a given type and project.
    /// </summary>
    public interface IServiceFactory
    {
        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <returns>Return instance of T. Throw exception if no service of given type found.</returns>
        T GetService<T>()
            where T : class;

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <param name="storeInfo">The store identifier.</param>
        /// <returns>Return instance of T. Throw exception if no service of given type and store id found.</returns>
        T GetService<T>(StoreInfo storeInfo)
            where T : class;

        /// <summary>
        /// Gets the script service.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <param name="storeInfo">The store identifier.</param>
        /// <param name="screenId">The screen identifier.</param>
        /// <returns>Return instance of T. Throw exception if no service of given type and store id and screen id found.</returns>
        T GetService<T>(StoreInfo storeInfo, Guid? screenId)
            where T : class;
    }
}
