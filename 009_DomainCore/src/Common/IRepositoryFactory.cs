/*
 * Creates the IRepositoryBase for a model type, bound to a given StoreInfo.
 */
namespace Domain.Core.Common
{
    internal interface IRepositoryFactory
    {
        IRepositoryBase<TModel> CreateRepository<TModel>(StoreInfo storeInfo) where TModel : class;
    }
}
