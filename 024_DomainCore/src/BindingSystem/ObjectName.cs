/*
 * Immutable identity of a named object: kind, full name and optional screen. The constructor turns
 * Guid.Empty into null, so a name built with an empty screen id equals one built with none.
 * Equality compares all three, the names ordinally and case-sensitively, and the hash combines the
 * same three, so instances work as dictionary or set keys.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

public sealed class ObjectName : IEquatable<ObjectName>
{
    public ObjectType ObjectType { get; }

    public string ObjectFullName { get; }

    public Guid? ScreenId { get; }

    public ObjectName(ObjectType objectType, string objectFullName, Guid? screenId)
    {
        ObjectType = objectType;
        ObjectFullName = objectFullName;
        ScreenId = screenId == Guid.Empty ? null : screenId;
    }

    public bool Equals(ObjectName other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return ObjectType == other.ObjectType &&
               ObjectFullName == other.ObjectFullName &&
               ScreenId == other.ScreenId;
    }

    public override bool Equals(object obj)
    {
        return (ReferenceEquals(this, obj) || obj is ObjectName other && Equals(other));
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(ObjectType, ObjectFullName, ScreenId);
    }
}
