/*
 * Creates a typed IPatch<TModel> for the object with the given id.
 */
namespace Domain.Core.Common
{
    public interface IPatchFactory
    {
        IPatch<TModel> CreatePatch<TModel>(System.Guid id) where TModel : class;
    }
}
