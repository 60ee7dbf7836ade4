/*
 * Hands out accessory services through the domain service provider, and a null provider is
 * rejected at construction.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.AccessoryManagement
{
    internal class AccessoryServiceFactory : IServiceFactory<IAccessoryService>
    {
        private readonly IDomainServiceProvider _serviceProvider;

        public AccessoryServiceFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// storeInfo and screenId are ignored, and every call asks the provider for a new
        /// AccessoryService.
        /// </summary>
        public IAccessoryService GetService(StoreInfo storeInfo = null, Guid? screenId = null) => _serviceProvider.CreateInstance<AccessoryService>();
    }
}
