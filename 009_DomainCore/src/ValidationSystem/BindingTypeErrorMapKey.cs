/*
 * Identifies a conversion from one primitive type to another as an immutable value for use as a
 * dictionary key. Direction matters: (Bool, String) and (String, Bool) are different keys. Its
 * hash combines the same two fields that Equals compares.
 */
using Domain.Core.Common;
using System;

namespace Domain.Core.ValidationSystem
{
    readonly struct BindingTypeErrorMapKey : IEquatable<BindingTypeErrorMapKey>
    {
        public BindingTypeErrorMapKey(PrimitiveType sourceType, PrimitiveType targetType)
        {
            SourceType = sourceType;
            TargetType = targetType;
        }

        public PrimitiveType SourceType { get; }
        public PrimitiveType TargetType { get; }

        public bool Equals(BindingTypeErrorMapKey other)
        {
            return SourceType == other.SourceType && TargetType == other.TargetType;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type is never equal.
            if (obj is BindingTypeErrorMapKey)
            {
                var other = (BindingTypeErrorMapKey)obj;
                return Equals(other);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(SourceType, TargetType);
        }
    }
}
