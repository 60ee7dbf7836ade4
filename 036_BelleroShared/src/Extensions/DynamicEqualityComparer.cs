/*
 * Adapts a pair of delegates into an IEqualityComparer, so hashed collections and LINQ set
 * operators can use equality logic written at the call site. Both callbacks are required and must
 * agree: items the equality callback calls equal need equal hash codes.
 */
using System;
using System.Collections.Generic;

namespace Bellero.Shared.Extensions
{
    public class DynamicEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equalityCallback;
        private readonly Func<T, int> _hashCodeCallback;

        public DynamicEqualityComparer(Func<T, T, bool> equalityCallback, Func<T, int> hashCodeCallback)
        {
            _equalityCallback = equalityCallback ?? throw new ArgumentNullException(nameof(equalityCallback));
            _hashCodeCallback = hashCodeCallback ?? throw new ArgumentNullException(nameof(hashCodeCallback));
        }

        public bool Equals(T x, T y)
        {
            return _equalityCallback(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _hashCodeCallback(obj);
        }
    }
}
