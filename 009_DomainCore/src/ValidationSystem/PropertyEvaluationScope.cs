/*
 * Translates property paths between a concrete form and a zeroth form. Each segment that parses as
 * an int becomes [0], or [1] when it directly follows a Channels or DataScalesDivide segment, and
 * name segments are rejoined with dots. A scope built from one concrete path lazily works out its
 * zeroth path and the indices it replaced. MapToScope then feeds those indices, in order, into the
 * numeric segments of another zeroth path. Paths with no numeric segment are returned unchanged.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;

namespace Domain.Core.ValidationSystem
{
    internal class PropertyEvaluationScope
    {
        /// <summary>
        /// Cached zeroth path. Null means Init has not run yet.
        /// </summary>
        private string _propertyNameBasedOnZero;
        /// <summary>
        /// Indices taken from PropertyFullName in the order they appear. Stays null when the path
        /// has no numeric segment.
        /// </summary>
        private List<int> _indices;

        public string PropertyFullName { get; }

        public string ZerothPropertyFullName
        {
            get
            {
                Init();
                return _propertyNameBasedOnZero;
            }
        }

        private PropertyEvaluationScope(string propertyFullName)
        {
            PropertyFullName = propertyFullName ?? throw Exceptions.ArgumentNull(nameof(propertyFullName));
        }

        public static PropertyEvaluationScope CreateScopeFromProperty(string propertyFullName)
        {
            return new PropertyEvaluationScope(propertyFullName);
        }

        /// <summary>
        /// Runs its work once: for a non-null PropertyFullName, GetZerothProperty never returns a
        /// null path, so later calls return at the null check.
        /// </summary>
        private void Init()
        {
            if (_propertyNameBasedOnZero != null)
                return;

            var tuple = GetZerothProperty(PropertyFullName, true);

            _propertyNameBasedOnZero = tuple.Item1;
            _indices = tuple.Item2;
        }

        public static string GetZerothProperty(string propertyFullName)
        {
            return GetZerothProperty(propertyFullName, false).Item1;
        }

        public string MapToScope(string zerothPropertyFullName)
        {
            Init();

            return MapToScope(zerothPropertyFullName, _indices);
        }

        /// <summary>
        /// Each numeric segment is replaced by the next scope index, whatever its own value. With
        /// segments Items, 0, Name and indices [3], the result is Items[3].Name. Extra indices are
        /// ignored.
        /// </summary>
        public static string MapToScope(string zerothPropertyFullName, IList<int> scopeIndices)
        {
            if (zerothPropertyFullName == null)
                throw Exceptions.ArgumentNull(nameof(zerothPropertyFullName));

            var sb = StringBuilderCache.Acquire(zerothPropertyFullName.Length);

            var isFirst = true;
            var overriden = false;
            var contextCount = 0;

            foreach (var propMame in zerothPropertyFullName.EnumeratePropertyNames())
            {
                if (!PrimitiveValueConverter.TryConvert<int>(propMame, out var _))
                {
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        sb.Append('.');
                    }
                    sb.Append(propMame);
                }
                else
                {
                    overriden = true;
                    // A zeroth path with more numeric segments than the scope has indices cannot
                    // be placed in this scope.
                    if (scopeIndices == null || scopeIndices.Count <= contextCount)
                        throw Exceptions.NotSupported($"Property '{zerothPropertyFullName}' is not in the scope.");

                    var idx = scopeIndices[contextCount++];
                    var strIdx = idx.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    sb.Append('[').Append(strIdx).Append(']');
                }
            }

            // Without a numeric segment, the original string is returned, so the rebuilt text is
            // thrown away.
            if (overriden)
                return StringBuilderCache.GetStringAndRelease(sb);

            StringBuilderCache.Release(sb);
            return zerothPropertyFullName;
        }

        /// <summary>
        /// When createIndices is false, no index list is allocated and the second item stays null.
        /// </summary>
        private static (string, List<int>) GetZerothProperty(string propertyFullName, bool createIndices)
        {
            if (propertyFullName == null)
                throw Exceptions.ArgumentNull(nameof(propertyFullName));

            var sb = StringBuilderCache.Acquire(propertyFullName.Length);

            var isFirst = true;
            var overriden = false;
            List<int> indices = null;

            string beforeIndex = null;
            foreach (var propMame in propertyFullName.EnumeratePropertyNames())
            {
                if (!PrimitiveValueConverter.TryConvert<int>(propMame, out var overrideIndex))
                {
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        sb.Append('.');
                    }
                    sb.Append(propMame);
                    beforeIndex = propMame;
                }
                else
                {
                    overriden = true;
                    if (createIndices)
                    {
                        if (indices == null)
                        {
                            indices = new List<int>();
                        }
                        indices.Add(overrideIndex);
                    }
                    var zeroIndex = '0';
                    if (beforeIndex == nameof(DeviceChannelAttributes.Channels) || beforeIndex == "DataScalesDivide")
                        zeroIndex = '1';

                    sb.Append('[').Append(zeroIndex).Append(']');
                    beforeIndex = propMame;
                }
            }

            // For Items, 3, Name this returns Items[0].Name with indices [3], or null indices when
            // createIndices is false.
            if (overriden)
                return (StringBuilderCache.GetStringAndRelease(sb), indices);
            StringBuilderCache.Release(sb);
            return (propertyFullName, null);
        }
    }
}
