/*
 * Carries flags for serializing property objects, plus a registry of value transformers keyed by
 * ObjectType. IncludeClrProperties starts true and the other flags start false. Converters is a
 * get-only list that starts empty and is filled in place.
 */
using Domain.Core.Common;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Domain.Core.Serialization;

public class PropertyObjectSerializationOptions
{
    /// <summary>
    /// The dictionary is created lazily on the first registration; until then it stays null, and
    /// GetPropertyTransformer returns null for every type.
    /// </summary>
    private Dictionary<ObjectType, IPropertyValueTransformer> _typeBasedTransformers;

    public bool IncludeBinding { get; set; }

    public bool WriteOnlyBindingText { get; set; }

    public bool EmitDefaultValue { get; set; }

    public bool Format { get; set; }
        
    public bool ExcludeTypeName { get; set; }

    public bool ExcludeUniqueId { get; set; }

    public bool ExcludeName { get; set; }

    public bool ExcludeChildren { get; set; }

    public bool IncludeClrProperties { get; set; } = true;

    public IList<object> Converters { get; } = new List<object>();

    public void RegisterPropertyTransformer(ObjectType objectType, IPropertyValueTransformer transformer)
    {
        if (_typeBasedTransformers == null)
        {
            _typeBasedTransformers = new Dictionary<ObjectType, IPropertyValueTransformer>();
        }

        // Registering again for the same type replaces the earlier transformer. A null transformer
        // throws, even though the dictionary may already have been created by then.
        _typeBasedTransformers[objectType] = transformer ?? throw new ArgumentNullException(nameof(transformer));
    }

    public IPropertyValueTransformer GetPropertyTransformer(ObjectType objectType)
    {
        if (_typeBasedTransformers == null)
        {
            return null;
        }

        return _typeBasedTransformers.TryGetValue(objectType, out var response) ? response : null;
    }
}
