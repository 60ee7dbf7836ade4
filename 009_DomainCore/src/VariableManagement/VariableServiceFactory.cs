/*
 * Supplies variable services by asking the injected service provider for a VariableService
 * instance on each call.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
    internal class VariableServiceFactory : IServiceFactory<IVariableService>
    {
        private readonly IDomainServiceProvider _serviceProvider;

        public VariableServiceFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IVariableService GetService(StoreInfo? storeInfo = null, Guid? screenId = null)
        {
            return _serviceProvider.CreateInstance<VariableService>();
        }
    }
}
