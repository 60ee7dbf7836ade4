/*
 * Finds the IP address property of any property object by trying a fixed set of property paths,
 * and reads its value as text. GetIpAddressString builds on GetIpAddressProperty, and both throw
 * on a null object.
 */
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.SystemArchitecture
{
    public static class DriverEquipmentHelper
    {
        private static readonly ICollection<string> IpAddressPropertyFullNames = new HashSet<string>
        {
            "ProtocolConfig.IPAddressString",
            "EquipmentConfig.IPAddressString",
            "TCPIPConfig.IPAddressString",
            "NetAddress.IPAddressString",
            "IPAddressString"
        };

        /// <summary>
        /// Gives null when no listed property exists or its value is null, otherwise the value's
        /// ToString result.
        /// </summary>
        public static string GetIpAddressString(this PropertyObject propertyObject)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            return GetIpAddressProperty(propertyObject)?.GetValue()?.ToString();
        }

        public static IProperty GetIpAddressProperty(this PropertyObject propertyObject)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            // Looks up each listed path and returns the first property that exists, or null when
            // none does.
            return IpAddressPropertyFullNames.Select(propertyObject.GetProperty).FirstOrDefault(p => p != null);
        }
    }
}
