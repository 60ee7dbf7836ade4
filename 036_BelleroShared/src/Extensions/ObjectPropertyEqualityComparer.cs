/*
 * Compares objects by one selected property, so hashed collections treat items as equal when that
 * property matches. With a property comparer, equality and hashing both go through it; without
 * one, object.Equals and the value's own GetHashCode are used.
 */
using System;
using System.Collections.Generic;

namespace Bellero.Shared.Extensions
{
    public class ObjectPropertyEqualityComparer<TType, TProperty> : IEqualityComparer<TType>
    {
        private readonly IEqualityComparer<TProperty>? _propertyComparer;
        private readonly Func<TType, TProperty> _propertySelector;

        public ObjectPropertyEqualityComparer(Func<TType, TProperty> propertySelector)
        {
            _propertySelector = propertySelector ?? throw new ArgumentNullException(nameof(propertySelector));
        }

        public ObjectPropertyEqualityComparer(Func<TType, TProperty> propertySelector, IEqualityComparer<TProperty>? propertyComparer)
        : this(propertySelector)
        {
            _propertyComparer = propertyComparer;
        }

        public bool Equals(TType x, TType y)
        {
            return _propertyComparer?.Equals(_propertySelector(x), _propertySelector(y))
                   ?? Equals(_propertySelector(x), _propertySelector(y));
        }

        public int GetHashCode(TType obj)
        {
            TProperty value;
            // A null property hashes to 0, matching object.Equals treating two nulls as equal.
            // Example: two items whose property is null are equal and both hash to 0.
            return _propertyComparer == null
                       ? (value = _propertySelector(obj)) == null ? 0 : value.GetHashCode() 
                       : _propertyComparer.GetHashCode(_propertySelector(obj));
        }
    }
}
