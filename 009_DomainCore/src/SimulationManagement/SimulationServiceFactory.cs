using Domain.Core.Common;
using System;

namespace Domain.Core.SimulationManagement
{
    public class SimulationServiceFactory : IServiceFactory<ISimulationService>
    {
        private readonly IDomainServiceProvider _domainServiceProvider;

        public SimulationServiceFactory(IDomainServiceProvider domainServiceProvider)
        {
            this._domainServiceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));
        }

        /// <summary>
        /// Only project stores get a simulation service; every other store type yields null, so
        /// callers must check the result. The screen id is ignored.
        /// </summary>
        public ISimulationService GetService(StoreInfo storeInfo = null, Guid? screenId = null)
        {
            // Null is the parameter default but is rejected here.
            if (storeInfo is null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            switch (storeInfo.StoreType)
            {
                case StoreType.Project:
                    {
                        return this._domainServiceProvider.CreateInstance<SimulationService>();
                    }

                default:
                    {
                        return null;
                    }
            }
        }
    }
}
