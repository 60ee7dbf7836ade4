/*
 * Creates the validation repository for one store.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    internal interface IValidationRepositoryFactory
    {
        IValidationRepository CreateValidationRepository(StoreInfo storeInfo);
    }
}
