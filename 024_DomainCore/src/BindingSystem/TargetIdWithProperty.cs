/*
 * Pairs a target object id with property names. The first two constructors fill the built-in list;
 * the third replaces it with the caller's list, held by reference, and throws on null.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

public sealed class TargetIdWithProperty
{
    public Guid ObjectId { get; }
    public IList<string> PropertyNames { get; } = new List<string>();

    public TargetIdWithProperty(Guid objectId)
    {
        ObjectId = objectId;
    }

    public TargetIdWithProperty(Guid objectId, string propertyName)
    {
        ObjectId = objectId;
        PropertyNames.Add(propertyName);
    }

    public TargetIdWithProperty(Guid objectId, IList<string> propertyNames)
    {
        ObjectId = objectId;
        PropertyNames = propertyNames ?? throw new ArgumentNullException(nameof(propertyNames));
    }
}
