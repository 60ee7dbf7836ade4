/*
 * Creates a validation service from a StoreInfo, or internally from a ready IValidationContext.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	public interface IValidationServiceFactory
    {
        IValidationService CreateValidationService(StoreInfo storeInfo);

        internal IValidationService CreateValidationService(IValidationContext validationContext);
    }
}
