/*
 * Checks whether a dotted IPv4 subnet mask has all its one bits ahead of all its zero bits. The
 * public method parses the string, packs the four bytes into a big-endian uint, and runs a
 * carry-based bit test on that number.
 */
using System.Net;
using System.Net.Sockets;

namespace Domain.Core.TargetManagement;

public static class SubnetMaskValidator
{
    const int Val24 = 24;
    const int Val16 = 16;
    const int Val2 = 2;
    const int Val8 = 8;
    const int Val3 = 3;

    /// <summary>
    /// Validates ipv4 subnet mask.
    /// </summary>
    /// <param name="subnetMask">Input subnet mask for validation.</param>
    /// <returns>tuple, bool - is contiguous, bool - is a valid ipv4 address.</returns>
    public static (bool, bool) IsSubnetMaskContiguous(string subnetMask)
    {
        // IPv6 addresses and unparseable strings both give (false, false).
        if (IPAddress.TryParse(subnetMask, out var subnetMaskIP) &&
           subnetMaskIP.AddressFamily == AddressFamily.InterNetwork)
        {
            return (IsSubnetMaskContiguous(subnetMaskIP), true);
        }
        return (false, false);
    }

    private static uint IpAddressToUInt(this IPAddress ipAddress)
    {
        byte[] ipBytes = ipAddress.GetAddressBytes();
        uint ip = ((uint)ipBytes[0] << Val24) +
                  ((uint)ipBytes[1] << Val16) +
                  ((uint)ipBytes[2] << Val8) +
                  ipBytes[3];
            
        return ip;
    }

    private static bool IsSubnetMaskContiguous(IPAddress ipAddress)
    {
        return IsSubnetMaskContiguous(ipAddress.IpAddressToUInt());
    }

    private static bool IsSubnetMaskContiguous(uint mask)
    {
        if (mask == 0)
        {
            return false;
        }

        // Inverting turns the trailing zeros into a low run of ones, and adding one carries out of
        // that run without overlap. For example, ~0xFFFFFF00 = 0xFF, and 0x100 & 0xFF = 0, so the
        // mask passes.
        var remainder = ~mask;

        // Check that 1 and 0 are contiguous.
        return ((remainder + 1) & remainder) == 0;
    }
}
