/*
 * Adds a typed lookup over object-valued dictionaries that succeeds only when the key exists and
 * its value is a T.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.Common.Compatibility
{
    public static class DictionaryExtensions
    {
        public static bool TryGetValue<T>(
            this IDictionary<string, object> dictionary,
            string key,
            out T result)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            result = default;

            // A stored null fails the is-T test, so the method returns false with result left at
            // default, the same as for a missing key.
            if (dictionary.TryGetValue(key, out var objResult) &&
                objResult is T value)
            {
                result = value;

                return true;
            }

            return false;
        }
    }
}
