/*
 * Singleton marker that tells a value never set apart from null. The private constructor keeps
 * Value the only instance, and IsUnSetValue tests against it.
 */
using System.Diagnostics;

namespace Domain.Core.PropertySystem
{
    [DebuggerDisplay("(UnsetValue)")]
    public sealed class UnsetValue
    {
        /// <summary>
        /// The singleton instance of the UnsetValue.
        /// </summary>
        public static readonly UnsetValue Value = new UnsetValue();

        public static bool IsUnSetValue(object value)
        {
            // Null is not treated as unset. Equals is not overridden, so only the singleton itself
            // matches.
            return value != null && Value.Equals(value);
        }

        private UnsetValue()
        {
        }
    }
}
