namespace Domain.Core.Common
{
    /// <summary>
    /// Defines an interface for a service factory to create service objects.
    /// </summary>
    /// <typeparam name="T">The type of the service object to create.</typeparam>
    internal interface IServiceFactory<out T>
        where T : class
    {
        /// <summary>
        /// Get an instance of <see cref="T"/>
        ///  </summary>
        /// <param name="storeInfo">The store info associated with <see cref="T"/>. </param>
        /// <param name="screenId">The screen id associated with <see cref="T"/></param>
        /// <returns>The service synchronously.</returns>
        T GetService(StoreInfo storeInfo = null, Guid? screenId = null);
    }
}
