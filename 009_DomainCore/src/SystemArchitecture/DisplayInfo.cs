/*
 * Holds an immutable name and display name with value equality. Both Equals overloads compare the
 * two strings ordinally. The object overload also requires the exact same runtime type, so a
 * subclass instance never equals a base instance. GetHashCode hashes the same two strings, so
 * equal instances share a hash. Clone returns a new instance that compares equal.
 */
using System;

namespace Domain.Core.SystemArchitecture;

internal class DisplayInfo : IDisplayInfo, IEquatable<DisplayInfo>
{
    public DisplayInfo(string name, string displayName)
    {
        Name = name;
        DisplayName = displayName;
    }

    public string DisplayName { get; }

    public string Name { get; }

    public IDisplayInfo Clone()
    {
        return new DisplayInfo(Name, DisplayName);
    }
    
    public bool Equals(DisplayInfo? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal)
               && string.Equals(Name, other.Name, StringComparison.Ordinal);
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj.GetType() == GetType() && Equals(obj as DisplayInfo);
    }

    public override int GetHashCode()
    {
            
        unchecked
        {
            return ((DisplayName != null ? DisplayName.GetHashCode() : 0) * 397) ^ (Name != null ? Name.GetHashCode() : 0);
        }
    }
}
