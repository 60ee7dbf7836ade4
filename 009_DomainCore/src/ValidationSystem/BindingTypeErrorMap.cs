/*
 * Pairs a source-to-target primitive type key with an error level as one immutable value. Equality
 * and hashing cover both parts, so two maps with the same key and the same level compare equal and
 * land in the same hash bucket.
 */
using Domain.Core.Common;
using System;

namespace Domain.Core.ValidationSystem
{
    internal readonly struct BindingTypeErrorMap : IEquatable<BindingTypeErrorMap>
    {
        public BindingTypeErrorMap(BindingTypeErrorMapKey bindingTypeErrorMapKey, ErrorLevel errorLevel)
        {
            BindingTypeErrorMapKey = bindingTypeErrorMapKey;
            ErrorLevel = errorLevel;
        }

        public BindingTypeErrorMapKey BindingTypeErrorMapKey { get; }
        public ErrorLevel ErrorLevel { get; }

        public bool Equals(BindingTypeErrorMap other)
        {
            // The level is a cheap enum check, so it is compared first and the key comparison runs
            // only when the levels match.
            if (ErrorLevel != other.ErrorLevel)
            {
                return false;
            }

            return BindingTypeErrorMapKey.Equals(other.BindingTypeErrorMapKey);
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type returns false.
            if (obj is BindingTypeErrorMap)
            {
                var other = (BindingTypeErrorMap)obj;
                return Equals(other);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal instances always get
            // equal hashes.
            return HashCode.Combine(ErrorLevel, BindingTypeErrorMapKey);
        }
    }
}
