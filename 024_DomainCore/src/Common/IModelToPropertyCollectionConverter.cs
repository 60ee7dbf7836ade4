/*
 * Turns a model into a PropertyInfoCollection. The generic form adds a typed overload and is
 * contravariant, so a converter for a base model type can stand in for a derived one.
 */
namespace Domain.Core.Common
{
    public interface IModelToPropertyCollectionConverter
    {
        PropertyInfoCollection ConvertToPropertyInfoCollection(object model);
    }
    
    public interface IModelToPropertyCollectionConverter<in TModel> : IModelToPropertyCollectionConverter where TModel : class, IUniqueModel
    {
        PropertyInfoCollection ConvertToPropertyInfoCollection(TModel model);
    }
}
