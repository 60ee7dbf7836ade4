using Domain.Core.Common;

namespace Domain.Core.PropertySystem;

/// <summary>
/// This is a store holding the versioned defintion set by Id.
/// </summary>
public interface IPropertyDefinitionStore
{
    /// <summary>
    /// Returns the versioned default value by object type, sub-type name and property full name.
    /// </summary>
    /// <param name="objectType">Specify the object type.</param>
    /// <param name="subTypeName">Specify the sub type name.</param>
    /// <param name="propertyFullName">Specify the full name of the property.</param>
    object GetDefaultValue(ObjectType objectType, string subTypeName, string propertyFullName, StoreInfo storeInfo = null);

    /// <summary>
    /// Returns the property definition by object type, sub-type name and property full name.
    /// </summary>
    PropertyDefinition GetPropertyDefinition(ObjectType objectType, string subTypeName, string propertyFullName, StoreInfo storeInfo = null);

    /// <summary>
    /// Returns the versioned property definitions by object type and sub-type name.
    /// </summary>
    PropertyDefinitionCollection GetPropertyDefinitions(ObjectType objectType, string subTypeName = null, StoreInfo storeInfo = null);

    /// <summary>
    /// Used internally and for unit test only.
    /// </summary>
    internal void RefreshDefaults();
}
