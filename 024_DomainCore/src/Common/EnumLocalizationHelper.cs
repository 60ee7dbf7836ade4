/*
 * Turns a value into display text: the first DescriptionAttribute on its field, or else the
 * value's own ToString text.
 */
using System;
using System.ComponentModel;

namespace Domain.Core.Common
{
    public static class EnumLocalizationHelper
    {
        /// <summary>
        /// Gets enum description attribute value.
        /// </summary>
        /// <param name="value">Enum value.</param>
        /// <returns>Enum decsription attribute value. </returns>
        public static string GetEnumDescriptionAttributeValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The field is looked up by the ToString text; when no field has that name, such as
            // "A, B" for combined flags, null propagates and the plain text is returned.
            if (value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] descriptions && descriptions.Length > 0)
            {
                return descriptions[0].Description;
            }

            return value.ToString();
        }
    }
}
