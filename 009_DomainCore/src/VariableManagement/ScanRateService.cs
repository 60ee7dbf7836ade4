/*
 * Scan-rate service that places a count limit in front of every add. Unless IgnoreLimits is set,
 * it counts the existing scan rates and rejects any batch that would push the total past the
 * configured ScanRate limit.
 */
using Domain.Core.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
    internal class ScanRateService : VirtualizedServiceBase, IScanRateService
    {
        #region Constructor
        public ScanRateService(IServiceDependencies serviceDependencies) : base(null, new ScanRateRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
        {
        }
        #endregion //Constructor

        #region Method 
        protected override async Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models, AddOperationOptions operationOptions)
        {
            // Null options do not skip the check, so limits are enforced.
            if ((operationOptions?.IgnoreLimits ?? false)) { return; }
            var count = await GetAllCountAsync<TModel>().ConfigureAwait(false);
            // With a limit of 10 and 8 existing, adding 3 gives 11 and throws, while adding 2
            // gives exactly 10 and passes.
            if (count + models.Count > ServiceDependencies.Limits.ScanRate) { throw new ApplicationLimitExceededException("APPLICATION_LIMIT_SCANRATE", ServiceDependencies.Limits.ScanRate); }
        }
        #endregion
    }
}
