/*
 * Builds IProperty instances for a PropertyObject from its definitions, and switches an existing
 * object to another subtype.
 */
namespace Domain.Core.PropertySystem
{
    internal interface IPropertyObjectFactoryInternal
    {
        IEnumerable<IProperty> CreatePropertiesFromDefinitions(
            PropertyObject propertyObject,
            PropertyDefinitionCollection propertyDefinitions);

        void ChangeType(PropertyObject propertyObject, string subType);
    }
}
