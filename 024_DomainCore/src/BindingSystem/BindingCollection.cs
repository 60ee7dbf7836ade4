/*
 * Serializable, freezable collection of bindings keyed by the full name of each binding's target
 * property, so a lookup by property name finds that property's binding.
 */
using System;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

[Serializable]
public class BindingCollection : KeyedFreezableCollection<string, Binding>
{
    public BindingCollection() { }

    protected BindingCollection(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }

    protected override string GetKey(Binding value)
    {
        if (value is null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        return value.BindingTarget.PropertyFullName;
    }

    protected override System.Collections.Generic.IEqualityComparer<string> GetKeyComparer()
    {
        // Ordinal keys: "Text" and "text" are different properties.
        return StringComparer.Ordinal;
    }
}
