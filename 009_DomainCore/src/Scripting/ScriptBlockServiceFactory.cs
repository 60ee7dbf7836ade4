/*
 * Creates script services for a screen and store. Each call builds a new ScriptService through the
 * provider's CreateInstance, passing the screen id and StoreInfo. The generic IServiceFactory
 * entry rejects a null screen id and then forwards to the typed method, so both paths share one
 * null check on the store.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.Scripting
{
    public class ScriptBlockServiceFactory : IScriptBlockServiceFactory, IServiceFactory<IScriptService>
    {
        private readonly IDomainServiceProvider _serviceProvider;

        public ScriptBlockServiceFactory(IDomainServiceProvider domainServiceProvider)
        {
            _serviceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));
        }

        IScriptService IServiceFactory<IScriptService>.GetService(StoreInfo storeInfo, Guid? screenId)
        {
            if (screenId == null)
            {
                throw new ArgumentNullException(nameof(screenId));
            }

            return GetService(screenId.Value, storeInfo);
        }

        public IScriptService GetService(Guid screenId, StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return CreateServiceCore(screenId, storeInfo);
        }

        private IScriptService CreateServiceCore(Guid screenId, StoreInfo storeInfo)
        {
            return _serviceProvider.CreateInstance<ScriptService>(screenId, storeInfo);
        }
    }
}
