/*
 * Identifies a binding source by object type, full name, optional property and optional screen,
 * with value equality so it can serve as a dictionary or set key.
 */
using System;

using Domain.Core.Common;

namespace Domain.Core.BindingSystem.Internal
{
    internal sealed class SourceKey : IEquatable<SourceKey>
    {
        public ObjectType ObjectType { get; }

        public string ObjectFullName { get; }

        public string? PropertyName { get; }

        public Guid? ScreenId { get; }

        /// <summary>
        /// Empty property names and Guid.Empty screens are stored as null, so keys built with ""
        /// and with null compare equal and hash alike.
        /// </summary>
        public SourceKey(ObjectType objectType, string objectFullName, string? propertyName, Guid? screenId)
        {
            ObjectType = objectType;
            ObjectFullName = objectFullName;
            PropertyName = string.IsNullOrEmpty(propertyName) ? null : propertyName;
            ScreenId = screenId == Guid.Empty ? null : screenId;
        }

        public bool Equals(SourceKey other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // ScreenId matches when this key has none and the other has none or Guid.Empty, or
            // when both values are equal.
            return (ObjectType == other.ObjectType
                && ObjectFullName == other.ObjectFullName
                &&  PropertyName == other.PropertyName
                && ((ScreenId == null && (other.ScreenId is null || other.ScreenId == Guid.Empty)) || ScreenId == other.ScreenId));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            return obj is SourceKey skey && Equals(skey);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ObjectType, ObjectFullName, PropertyName, ScreenId);
        }
    }
}
