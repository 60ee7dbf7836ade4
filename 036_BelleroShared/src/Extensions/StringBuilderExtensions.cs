using System;
using System.Text;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Chainable helpers over StringBuilder.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the value only when the condition holds; returns the builder either way.
        /// </summary>
        public static StringBuilder AppendIf(this StringBuilder stringBuilder, string value, bool condition)
        {
            if (stringBuilder == null)
                throw new ArgumentNullException(nameof(stringBuilder));

            return condition ? stringBuilder.Append(value) : stringBuilder;
        }

        /// <summary>
        /// Appends the value formatted with the given provider, e.g. a double with the invariant
        /// culture always gets a '.' as decimal separator.
        /// </summary>
        public static StringBuilder Append(this StringBuilder stringBuilder, object value, IFormatProvider provider)
        {
            if (stringBuilder == null)
                throw new ArgumentNullException(nameof(stringBuilder));

            return value is IFormattable formattable
                ? stringBuilder.Append(formattable.ToString(null, provider))
                : stringBuilder.Append(value);
        }
    }
}
