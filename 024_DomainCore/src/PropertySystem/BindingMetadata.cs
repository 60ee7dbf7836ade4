/*
 * Holds binding-related flags for a property, plus a collection of supported type names, on top of
 * the FreezableBase freeze mechanism. Each flag setter goes through the inherited SetProperty
 * helper. Freezing the object also freezes SupportedTypes through FreezeOverride.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem;

/// <summary>
/// Describes additional metadata for bindings.
/// </summary>
public class BindingMetadata : FreezableBase
{
    /// <summary>
    /// A fresh instance permits converters, indirect binding, binding removal and the binding
    /// marker, because those four flags start true; only BindToObject starts false.
    /// </summary>
    private bool _bindToObject;

    private bool _allowConverter = true;

    private bool _allowIndirectBinding = true;

    private bool _canRemoveBinding = true;

    private bool _canShowBindingMarker = true;

    [SerializationOrder(1)]
    public bool BindToObject
    {
        get { return _bindToObject; }
        set { this.SetProperty(ref _bindToObject, value); }
    }

    [SerializationOrder(2)]
    public bool AllowConverter
    {
        get { return _allowConverter; }
        set { this.SetProperty(ref _allowConverter, value); }
    }

    [SerializationOrder(3)]
    public bool AllowIndirectBinding
    {
        get { return _allowIndirectBinding; }
        set { this.SetProperty(ref _allowIndirectBinding, value); }
    }

    [SerializationOrder(4)]
    public bool CanRemoveBinding
    {
        get { return _canRemoveBinding; }
        set { this.SetProperty(ref _canRemoveBinding, value); }
    }

    [SerializationOrder(5)]
    public bool CanShowBindingMarker
    {
        get { return _canShowBindingMarker; }
        set { this.SetProperty(ref _canShowBindingMarker, value); }
    }

    [SerializationOrder(5)]
    public FreezableCollection<string> SupportedTypes { get; } = new FreezableCollection<string>();

    /// <inheritdoc/>
    protected override void FreezeOverride()
    {
        this.SupportedTypes.Freeze();
    }
}
