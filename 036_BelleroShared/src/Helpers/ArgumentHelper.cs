using System;

namespace Bellero.Shared.Helpers
{
    /// <summary>
    /// Argument checks that throw ArgumentNullException naming the argument.
    /// </summary>
    public static class ArgumentHelper
    {
        public static void AssertNotNull<T>(T value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Returns the value when it is not null, so a check and an assignment can be one statement.
        /// </summary>
        public static T AssertNotNullReturn<T>(T value, string argumentName)
        {
            AssertNotNull(value, argumentName);
            return value;
        }
    }
}
