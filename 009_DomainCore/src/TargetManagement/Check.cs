using System;
using System.Globalization;

namespace Domain.Core.TargetManagement
{
    /// <summary>
    /// Guards for the arguments of the target rule functions.
    /// </summary>
    internal static class Check
    {
        internal static class Argument
        {
            /// <summary>
            /// Throws ArgumentNullException when the argument is null.
            /// </summary>
            public static void IsNotNull(object argument, string argumentName)
            {
                if (argument == null)
                {
                    throw new ArgumentNullException(argumentName);
                }
            }

            /// <summary>
            /// Throws ArgumentOutOfRangeException when the value is below the given minimum, e.g. a
            /// rule given one argument where it needs two.
            /// </summary>
            public static void IsNotBelow(int argument, int minimum)
            {
                if (argument < minimum)
                {
                    throw new ArgumentOutOfRangeException(nameof(argument), argument,
                        string.Format(CultureInfo.InvariantCulture, "The value must not be below {0}.", minimum));
                }
            }
        }
    }
}
