/*
 * Transforms one property's value given the owning object, the property name and its type,
 * returning a TransformResult.
 */
using Domain.Core.PropertySystem;

namespace Domain.Core.Serialization
{
    public interface IPropertyValueTransformer
    {
        TransformResult Transform(PropertyObject propertyObject, string propertyName, string propertyType, object value);
    }
}
