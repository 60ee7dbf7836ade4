/*
 * Wraps a Comparison delegate as an IComparer, which the OrderBy overloads in LinqExtensions use
 * to sort with an inline comparison; a null delegate throws at construction.
 */
using System;
using System.Collections.Generic;

namespace Bellero.Shared.Extensions
{    
    public class GenericComparer<T> : IComparer<T>
    {
        private readonly Comparison<T> _compare;
        
        public GenericComparer(Comparison<T> compare)
        {
            _compare = compare ?? throw new ArgumentNullException(nameof(compare));
        }
        
        public int Compare(T x, T y)
        {
            return _compare.Invoke(x, y);
        }
    }
}
