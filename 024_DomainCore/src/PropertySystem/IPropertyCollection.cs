using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Domain.Core.PropertySystem;

/// <summary>
/// A read-only list of properties, also addressable by full name.
/// </summary>
public interface IPropertyCollection : IReadOnlyList<IProperty>
{
    /// <summary>
    /// This indexer is obsolete and only for compatibility. Do not use it anymore.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This method is kept for lua compatibility. Use GetValue for getting the property value or SetValue to set the value instead.")]
    object this[string propertyFullName] { get; set; }

    /// <summary>
    /// Returns the property with specified full name.
    /// </summary>
    IProperty GetProperty(string propertyFullName);

    /// <summary>
    /// Returns the value of a property specified by its full name.
    /// </summary>
    object GetValue(string propertyFullName);

    /// <summary>
    /// Sets the value for a property specified by full name.
    /// </summary>
    bool SetValue(string propertyFullName, object value);

    /// <summary>
    /// Resets the value to default for a property specified by full name.
    /// </summary>
    bool ResetValue(string propertyFullName);

    /// <summary>
    /// Looks up one direct child by its short name, unlike the full name lookups.
    /// </summary>
    internal IProperty GetDirectProperty(string propertyName);
}
