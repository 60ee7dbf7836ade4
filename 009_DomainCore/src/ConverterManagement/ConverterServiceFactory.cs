/*
 * Creates a converter service for a given store through the domain service provider.
 */
using Domain.Core.Common;
using System;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterServiceFactory : IServiceFactory<IConverterService>
    {
        private readonly IDomainServiceProvider _serviceProvider;

        public ConverterServiceFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// Although both parameters default to null, a store is required; screenId is not used.
        /// </summary>
        public IConverterService GetService(StoreInfo storeInfo = null, Guid? screenId = null)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return _serviceProvider.CreateInstance<ConverterService>(storeInfo);
        }
    }
}
