/*
 * Builds a list of ints from an int sequence, a comma-separated string or any other sequence, and
 * an element that does not convert becomes 0. Null and other inputs leave the list empty. The
 * switch order matters: a string is also an IEnumerable of chars, so its case must come before the
 * general IEnumerable case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// This only exists to prevent automatic data conversion of the value.
    /// Converting the object to a primitive type while loading a symbol object
    /// will throw error as the value contains commas (','). 
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PointsValue : List<int>, ICloneable
    {
        private static readonly char[] Separator = new[] {','};

        public PointsValue()
        {
        }

        public PointsValue(object data)
        {
            switch (data)
            {
                case IEnumerable<int> points:
                    AddRange(points);
                    break;
                case string points:
                    AddPoints(points);
                    break;
                case IEnumerable points:
                    AddPoints(points);
                    break;
            }
        }

        private void AddPoints(string points)
        {
            if (string.IsNullOrEmpty(points))
            {
                return;
            }

            // Empty parts are dropped before conversion, so "10,,x,20" gives three parts. If "x"
            // does not convert, the list becomes 10, 0, 20.
            var values = points.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length == 0)
            {
                return;
            }

            // Grows capacity once for all parts instead of reallocating during AddRange.
            Capacity += values.Length;
            AddRange(values.Select(s => PrimitiveValueConverter.TryConvert<int>(s, out var value) ? value : 0));
        }

        private void AddPoints(IEnumerable points)
        {
            if (points is ICollection collection)
            {
                if (collection.Count == 0)
                {
                    return;
                }

                Capacity += collection.Count;
            }

            // OfType<object> skips null elements, and sequences that are not an ICollection skip
            // the capacity step.
            AddRange(points.OfType<object>().Select(o => PrimitiveValueConverter.TryConvert<int>(o, out var value) ? value : 0));
        }

        object ICloneable.Clone()
        {
            // Rebuilds through the IEnumerable<int> case, so the clone gets its own copy of the
            // points.
            return new PointsValue(this);
        }
    }
}
