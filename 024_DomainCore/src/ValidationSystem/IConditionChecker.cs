/*
 * Works out property condition actions for objects in a store. Actions can be computed for one
 * object with a modified property name, for one object as a whole, or streamed for a list of
 * objects. It also lists available properties and maps property names to their status. The
 * internal overload takes an IValidationContext in place of a StoreInfo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	public interface IConditionChecker
    {
        Task<PropertyConditionActionsCollection> GetActionsToPerformAsync(ObjectInfo objectInfo, StoreInfo storeInfo, string modifiedPropertyFullName);

        Task<PropertyConditionActionsCollection> GetActionsToPerformAsync(ObjectInfo objectInfo, StoreInfo storeInfo);

        IAsyncEnumerable<PropertyConditionActionsCollection> GetActionsToPerformAsync(IList<ObjectInfo> objectInfo, StoreInfo storeInfo);

        Task<IReadOnlyCollection<string>> GetAvailablePropertiesAsync(ObjectInfo objectInfo, StoreInfo storeInfo);

        Task<IDictionary<string, PropertyStatusInfo>> GetPropertiesWithStatusAsync(ObjectInfo objectInfo, StoreInfo storeInfo);

        internal Task<IDictionary<string, PropertyStatusInfo>> GetPropertiesWithStatusAsync(ObjectInfo objectInfo, IValidationContext validationContext);
    }
}
