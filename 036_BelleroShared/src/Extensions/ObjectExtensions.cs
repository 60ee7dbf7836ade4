using System;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Argument guards and checks written as calls on the value itself.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException naming the argument when the value is null.
        /// </summary>
        public static void ThrowIfNull<T>(this T value, string argumentName) where T : class
        {
            if (value == null)
            {
                throw Exceptions.ArgumentNull(argumentName);
            }
        }

        /// <summary>
        /// Throws an ArgumentException naming the argument when the id is Guid.Empty.
        /// </summary>
        public static void ThrowIfEmpty(this Guid value, string argumentName)
        {
            if (value == Guid.Empty)
            {
                throw Exceptions.ArgumentCannotBeEmpty(argumentName);
            }
        }

        /// <summary>
        /// True when the value is not null.
        /// </summary>
        public static bool NotNull(this object value)
        {
            return value != null;
        }

        /// <summary>
        /// The value as T, or null when it is null or of another type (the as operator written as a call).
        /// </summary>
        public static T As<T>(this object value) where T : class
        {
            return value as T;
        }
    }
}
