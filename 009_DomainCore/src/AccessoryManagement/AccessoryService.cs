/*
 * Checks an accessory add against a configured limit before it goes through. The base class's
 * add-validation hook counts the stored USB barcode readers through the repository built from the
 * service provider. It adds the size of the incoming batch and throws an application-limit
 * exception when the total passes the limit. Every model in the batch counts toward the total,
 * whatever its type.
 */
using Bellero.Shared;

using Domain.Core.Common;

using EfCore.Extensions;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.AccessoryManagement
{
    class AccessoryService : VirtualizedServiceBase, IAccessoryService, IServiceBase
    {
        public AccessoryService(IServiceDependencies serviceDependencies) : base(null, new AccessoryRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
        {
        }

        protected override async Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models, AddOperationOptions? operationOptions)
        {
            // Null options count as not ignoring limits, so the check still runs; only an explicit
            // IgnoreLimits of true skips it.
            if (operationOptions?.IgnoreLimits ?? false)
                return;

            // The exception names the model type being added, not the reader type that was
            // counted.
            if (!await CanAddUsbBarcodeReader(models.Count).ConfigureAwait(false))
                throw Exceptions.ApplicationLimitExceeded(typeof(TModel).Name);
        }

        /// <summary>
        /// The stored readers plus the incoming batch must not exceed the limit: with a limit of 2 and 1 reader
        /// stored, adding 2 accessories throws while adding 1 passes.
        /// </summary>
        private async Task<bool> CanAddUsbBarcodeReader(int addCount)
            => await GetAccessoryCountByTypeAsync(AccessoryType.USBBarcodeReader).ConfigureAwait(false) + addCount <= ServiceDependencies.Limits.UsbBarCodeReader;

        /// <summary>
        /// Compares the underlying integer values of the two enum members inside the count
        /// predicate.
        /// </summary>
        private async Task<int> GetAccessoryCountByTypeAsync(AccessoryType accessoryType)
          => await GetCountAsync<Accessory>(x => (int)x.AccessoryType == (int)accessoryType).ConfigureAwait(false);
    }
}
