namespace Domain.Core.ScreenDesign
{
    using global::System;
    using Common;
    using Domain.Core.ScreenDesign.Internals;

    /// <summary>
    /// Factory class that creates <see cref="ScreenService"/> instance.
    /// </summary>
    public class ScreenServiceFactory : IScreenServiceFactory, IServiceFactory<IScreenService>
    {
        /// <summary>
        /// Set only in the constructor and never null afterwards.
        /// </summary>
        private readonly IDomainServiceProvider _domainServiceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenServiceFactory"/> class.
        /// </summary>
        /// <param name="domainServiceProvider">The service provider.</param>
        /// <exception cref="ArgumentNullException"><paramref name="domainServiceProvider"/> is null.</exception>
        public ScreenServiceFactory(IDomainServiceProvider domainServiceProvider)
        {
            _domainServiceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));
        }

        /// <summary>
        /// Gets the <see cref="ScreenService" /> corresponding to the specified screen unique id.
        /// </summary>
        /// <param name="screenUniqueId">The screen unique id.</param>
        /// <param name="storeInfo">The information of where the form is stored.</param>
        /// <returns>
        /// Screen service for managing the form window.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="storeInfo"/> is null.</exception>
        /// <exception cref="NotSupportedException">Only project store is currently supported.</exception>
        public IScreenService GetScreenService(Guid screenUniqueId, StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return this.GetScreenServiceCore(screenUniqueId, storeInfo);
        }

        /// <inheritdoc/>
        public IScreenService GetService(StoreInfo storeInfo = null, Guid? screenId = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // The parameter defaults to null, so a caller that omits the screen id is rejected
            // here rather than getting a service for Guid.Empty.
            if (screenId == null)
            {
                throw new ArgumentNullException(nameof(screenId));
            }

            return this.GetScreenServiceCore(screenId.Value, storeInfo);
        }

        /// <summary>
        /// Gets the screen service core.
        /// </summary>
        /// <param name="screenUniqueId">The screen unique id.</param>
        /// <param name="storeInfo">The store information.</param>
        /// <returns><see cref="ScreenService"/> object.</returns>
        /// <exception cref="NotSupportedException">Only project store is currently supported.</exception>
        private IScreenService GetScreenServiceCore(Guid screenUniqueId, StoreInfo storeInfo)
        {
            // Both public entry points funnel here, so this is the single place where a
            // non-project store is refused, after the null checks have already run.
            if (storeInfo.StoreType != StoreType.Project)
            {
                throw new NotSupportedException("Only project store is currently supported.");
            }

            // The repository is resolved on every call, so each returned service gets whatever
            // instance the provider hands out at that moment; the factory keeps no repository of
            // its own.
            var repository = this._domainServiceProvider.GetService<IScreenDesignRepository>();

            // Arguments are passed in this order (screen id, store info, repository); the provider
            // must find a ScreenService constructor that accepts them so.
            return this._domainServiceProvider.CreateInstance<ScreenService>(screenUniqueId, storeInfo, repository);
        }
    }
}
