/*
 * Conversion keyed by type name: CanCovert answers whether Covert handles that type name.
 */
namespace Domain.Core.Serialization
{
    public interface IDeserializationPropertyValueConverter
    {
        bool CanCovert(string typeName);

        object Covert(string typeName, object value);
    }
}
