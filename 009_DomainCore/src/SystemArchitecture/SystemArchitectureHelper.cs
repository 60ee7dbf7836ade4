using System;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// A class to aid in the SystemArchitecture experience
    /// </summary>
    public static class SystemArchitectureHelper
    {
        /// <summary>
        /// Stored name differs from the display name only by case, so every comparison here must
        /// stay ordinal and case-sensitive.
        /// </summary>
        const string IPAddressPropertyName = "IPAddressString";
        const string IpAddressPropertyName = "IpAddress";
        const string UnitIdNumericPropertyName = "UnitIdNumeric";
        const string UnitIdPropertyName = "UnitId";

        /// <summary>
        /// Formats the property propertyName.
        /// </summary>
        /// <param name="propertyName">propertyName.</param>
        /// <param name="objectType">The object type.</param>
        ///<returns>Formatted attribute propertyName</returns>
        public static string FormatEquipmentPropertyNameForMigrate(string propertyName, ObjectType objectType)
        {
            // Only equipment properties are renamed; a null name or any other object type passes
            // through unchanged.
            if (propertyName != null && objectType == ObjectType.Equipment)
            {
                if (propertyName.Equals(IpAddressPropertyName, StringComparison.Ordinal))
                {
                    return IPAddressPropertyName;
                }

                if (propertyName.Equals(UnitIdPropertyName, StringComparison.Ordinal))
                {
                    return UnitIdNumericPropertyName;
                }
            }

            return propertyName;
        }

        /// <summary>
        /// Replaces IpAddress/UnitIDNumeric for equipment for the purpose of displaying correct propertyNames to users.
        /// </summary>
        /// <param name="propertyFullName">propertyFullName</param>
        /// <returns>Replaced attribute propertyName</returns>
        public static string FormatEquipmentPropertyNames(this string propertyFullName)
        {
            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            // Only the first dot splits the name, so "A.B.IPAddressString" gives path "A" and
            // short name "B.IPAddressString", which is not renamed.
            var propIndex = propertyFullName.IndexOf('.');
            var shortName = propIndex < 0 ? propertyFullName : propertyFullName.Substring(propIndex + 1);
            // Empty when there is no dot, which makes the result a bare display name rather than
            // ".IpAddress".
            var upperPath = propIndex < 0 ? string.Empty : propertyFullName.Substring(0, propIndex); // This will be the complex property name

            if (shortName.Equals(IPAddressPropertyName, StringComparison.Ordinal))
            {
                // Example: "Comm.IPAddressString" becomes "Comm.IpAddress"; this is the reverse of
                // the migrate mapping.
                return upperPath == string.Empty ? IpAddressPropertyName : upperPath + "." + IpAddressPropertyName;
            }
            else if (shortName.Equals(UnitIdNumericPropertyName, StringComparison.Ordinal))
            {
                return upperPath == string.Empty ? UnitIdPropertyName : upperPath + "." + UnitIdPropertyName;
            }

            return propertyFullName;
        }
    }
}
