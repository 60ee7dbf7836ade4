/*
 * Checks and converts IPv4 addresses between dotted text and a 32-bit unsigned integer whose
 * highest byte is the first part. Non-string values that convert to uint are rendered as dotted
 * text before the string check runs.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Linq;
using System.Net;

namespace Bellero.Shared.Helpers
{
    public class IpAddressHelper
    {
        public static bool IsAddressValid(object value)
        {
            switch (value)
            {
                case string str:
                    return IsAddressValid(str);
                default:
                    if (PrimitiveValueConverter.TryConvert<uint>(value, out uint intValue))
                    {
                        return IsAddressValid(ConvertAddressToString(intValue));
                    }
                    return false;
            }
        }

        /// <summary>
        /// GetBytes yields host order, so little-endian machines reverse the bytes to put the high
        /// byte first; 0x0A000001 becomes 10.0.0.1.
        /// </summary>
        public static string ConvertAddressToString(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return new IPAddress(bytes).ToString();
        }

        public static uint ConvertAddressToInteger(string value)
        {
            var splitIp = value.Split('.');
            return (uint)(Math.Pow(256, 3) * splitIp[0].TryParseToUInt32OrDefault()
                          + Math.Pow(256, 2) * splitIp[1].TryParseToUInt32OrDefault()
                          + Math.Pow(256, 1) * splitIp[2].TryParseToUInt32OrDefault()
                          + splitIp[3].TryParseToUInt32OrDefault());
        }

        private static bool IsAddressValid(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Fifteen characters is the length of the longest dotted form, 255.255.255.255.
            if (value.Length > 15)
            {
                return false;
            }
            var values = value.Split('.');
            return values.Length == 4 && values.All(p => p.TryParseToByte(out _));
        }
    }
}
