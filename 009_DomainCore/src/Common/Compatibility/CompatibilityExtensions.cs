using System.Collections.Generic;
namespace Domain.Core.Common.Compatibility
{
    internal static class CompatibilityExtensions
    {
        /// <summary>
        /// Gets the convertFromValue with the specified key.
        /// Returns null if key is null, or if
        /// dictionary is null.
        /// </summary>
        internal static string GetStringValueOrEmpty(this IDictionary<string, object> dictionary, string key)
        {
            // Despite the name, a missing key yields whatever ConvertToString returns for null,
            // not necessarily an empty string.
            if (dictionary == null || key == null)
            {
                return null;
            }

            dictionary.TryGetValue(key, out var value);

            return PrimitiveValueConverter.ConvertToString(value);
        }

        /// <summary>
        /// Gets the convertFromValue with the specified key.
        /// Returns null if key is null, or if
        /// dictionary is null.
        /// </summary>
        internal static object GetValueOrNull(this IDictionary<string, object> dictionary, string key)
        {
            if (dictionary == null || key == null)
            {
                return null;
            }

            // A missing key leaves value at its default, so null is returned.
            dictionary.TryGetValue(key, out var value);

            return value;
        }
    }
}
