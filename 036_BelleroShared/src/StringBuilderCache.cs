using System;
using System.Text;

namespace Bellero.Shared
{
    /// <summary>
    /// Keeps one spare StringBuilder per thread so that short-lived string building does not
    /// allocate a new builder each time. Acquire takes the spare (or a new builder), and
    /// Release / GetStringAndRelease hand it back.
    /// </summary>
    public static class StringBuilderCache
    {
        /// <summary>
        /// Builders larger than this are never kept, which caps the memory each thread holds.
        /// </summary>
        private const int MaxBuilderSize = 360;

        private const int DefaultCapacity = 16;

        [ThreadStatic]
        private static StringBuilder _cachedInstance;

        public static StringBuilder Acquire(int capacity = DefaultCapacity)
        {
            if (capacity <= MaxBuilderSize)
            {
                var sb = _cachedInstance;
                if (sb != null && capacity <= sb.Capacity)
                {
                    // The slot is cleared first, so a nested Acquire on the same thread gets a
                    // different builder.
                    _cachedInstance = null;
                    sb.Clear();
                    return sb;
                }
            }

            return new StringBuilder(capacity);
        }

        public static void Release(StringBuilder sb)
        {
            if (sb != null && sb.Capacity <= MaxBuilderSize)
            {
                _cachedInstance = sb;
            }
        }

        public static string GetStringAndRelease(StringBuilder sb)
        {
            if (sb == null)
            {
                throw new ArgumentNullException(nameof(sb));
            }

            var result = sb.ToString();
            Release(sb);
            return result;
        }

        /// <summary>
        /// Returns the text without the first <paramref name="trimStart"/> and the last
        /// <paramref name="trimEnd"/> characters, then releases the builder.
        /// </summary>
        public static string GetStringAndRelease(StringBuilder sb, int trimStart, int trimEnd)
        {
            if (sb == null)
            {
                throw new ArgumentNullException(nameof(sb));
            }

            var result = sb.ToString(trimStart, sb.Length - trimStart - trimEnd);
            Release(sb);
            return result;
        }
    }
}
