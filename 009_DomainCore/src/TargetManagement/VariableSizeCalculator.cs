/*
 * Reports the variable storage size of a store by handing the whole calculation to that store's
 * variable service.
 */
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace Domain.Core.TargetManagement
{
    internal class VariableSizeCalculator : ISizeCalculator
    {
        private readonly IServiceFactory _serviceFactory;

        public VariableSizeCalculator(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
        }

        public virtual Task<double> CalculateSizeAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            // This calls the overload without an id list, while the data logging calculator passes
            // each group's variable ids; the service's task is returned without being awaited.
            return _serviceFactory.GetService<IVariableService>(storeInfo).CalculateVariableSizeAsync(cancellationToken);
        }
    }
}
