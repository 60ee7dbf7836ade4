/*
 * Validates an object's device addresses in a store and returns the errors found as a collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	internal interface IDeviceAddressValidator
    {
        Task<ICollection<ErrorInfo>> ValidateAsync(ObjectInfo objectInfo, StoreInfo storeInfo);
    }
}
