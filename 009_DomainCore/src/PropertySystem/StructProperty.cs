using System.Collections.Generic;
using Bellero.Shared;

namespace Domain.Core.PropertySystem
{
  /// <summary>
  /// Structure property is used to expose composite properties For standard UI widgets like slider,
  /// slider synchro or hidden mask slider in which the underlyning member properties have onchange
  /// triggers to update other propeties
  /// e.g:
  /// Alpha.Value -----------> SliderRange.Min
  /// Alpha.Hideen.Min ------> HiddenMask.Begin
  /// Alpha.Hideen.Max ------> HiddenMask.End
  /// Alpha.Hideen.Current --> HiddenMask.Sector
  /// HiddenMask.Current ----> Alpha.Hideen.Current
  /// </summary>
  internal sealed class StructProperty : CollectionPropertyBase, IStructProperty, IPropertyInternal
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="StructProperty"/> class.
    /// </summary>
    /// <param name="propertyObject">Property Object.</param>
    /// <param name="name">The name of the property.</param>
    /// <param name="type">The type of the property.</param>
    /// <param name="properties">Sub properties.</param>
    public StructProperty(PropertyObject propertyObject, string name, string type, IEnumerable<IProperty> properties)
      : base(propertyObject, name, type, properties, 0)
    {
    }

    /// <summary>
    /// DO NOT use this anywhere else other than property xml. It is used for lua scripting.
    /// </summary>
    [System.Obsolete("Used by Lua to access type of brush. Do no use this in code or XAML.")]
    public new object Type => base["Type"];

    /// <summary>
    /// Should not be called with any kind of value
    /// </summary>
    /// <param name="value">Internal value</param>
    void IPropertyInternal.SetValueInternal(object value)
    {
      // A struct has no single value of its own; its state lives only in its member properties.
      throw new System.NotSupportedException("Internal Value setting is not supported for struct property");
    }
  }
}
