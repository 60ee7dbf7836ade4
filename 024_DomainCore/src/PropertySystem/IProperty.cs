namespace Domain.Core.PropertySystem;

/// <summary>
/// Represents a property.
/// </summary>
public interface IProperty
{
    /// <summary>
    /// Gets the name of this property.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the full name of this property, which is a complete path to this property, e.g. A.B.C.
    /// </summary>
    string FullName { get; }

    /// <summary>
    /// Gets the type of this property.
    /// </summary>
    string Type { get; }

    /// <summary>
    /// Determines whether this property is set to default.
    /// </summary>
    bool IsDefault();

    /// <summary>
    /// Parent property, if this property sits inside another one.
    /// </summary>
    IProperty Parent { get; }

    /// <summary>
    /// Returns the value of this property.
    /// </summary>
    object GetValue();

    /// <summary>
    /// Restores the default value for this property.
    /// </summary>
    bool ResetValue();

    /// <summary>
    /// Returns the default value (if any) for this property.
    /// </summary>
    object GetDefaultValue();

    /// <summary>
    /// The property object that owns this property.
    /// </summary>
    PropertyObject ParentPropertyObject { get; }

    /// <summary>
    /// Internal members are set only inside the assembly while properties are added to collections.
    /// </summary>
    internal void SetName(string name);

    internal void SetParent(IProperty parent, PropertyObject propertyObject);

    /// <summary>
    /// Records whether this property has been added to a collection.
    /// </summary>
    internal bool IsAddedInCollection { get; set; }
}
