/*
 * Normalizes Range property names: a name that does not start with "Range[" or has no period comes
 * back unchanged, and a member starting with ToData or FromData is cut down to that word.
 */
using System;

namespace Domain.Core.Common
{
    public static class ConverterHelper
    {
        private static readonly string ToData = "ToData";

        private static readonly string OpenBracket = "[";

        private static readonly string RangeProperty = "Range";

        private static readonly string FromData = "FromData";

        /// <summary>
        /// Format Range based property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="isPropertyFullNameRequired">is propertyFullName required or not. default true.</param>
        /// <returns>Formatted Range based property name.</returns>
        public static string FormatRangePropertyName(string propertyName, bool isPropertyFullNameRequired = true)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // The prefix match ignores case, so "range[" qualifies too; any other name is returned
            // as given, whatever the flag says.
            if (!propertyName.StartsWith(RangeProperty + OpenBracket, StringComparison.OrdinalIgnoreCase))
            {
                return propertyName;
            }

            var periodIndex = propertyName.IndexOf('.');
            if (periodIndex == -1)
            {
                return propertyName;
            }

            // Splits at the first period, e.g. "Range[2].ToDataValue" gives prefix "Range[2]." and
            // short path "ToDataValue", so the ToData branch returns "Range[2].ToData", or
            // "ToData" when the flag is false.
            var rangePropertyNamePrefix = propertyName.Substring(0, periodIndex + 1);
            var shortPropertyPath = propertyName.Substring(periodIndex + 1);
            if (shortPropertyPath.StartsWith(ToData, StringComparison.InvariantCultureIgnoreCase))
            {
                return isPropertyFullNameRequired ? rangePropertyNamePrefix + ToData : ToData;
            }

            if (shortPropertyPath.StartsWith(FromData, StringComparison.InvariantCultureIgnoreCase))
            {
                return isPropertyFullNameRequired ? rangePropertyNamePrefix + FromData : FromData;
            }

            // Any other member is kept whole; the flag only picks between the full name and the
            // part after the period.
            return isPropertyFullNameRequired ? propertyName : shortPropertyPath;
        }
    }
}
