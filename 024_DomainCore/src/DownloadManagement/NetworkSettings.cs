/*
 * Holds names for the download Ethernet settings. Most settings have two strings: a mixed-case
 * name such as "IPv4Address" and an upper-case Key such as "IPV4". Every pair differs at least in
 * case, so a case-sensitive comparison never matches one string against the other.
 */
namespace Domain.Core.DownloadManagement;

public static class NetworkSettings
{
    public const string DownloadEthernetSettings = nameof(DownloadEthernetSettings);

    public const string Ethernet1 = nameof(Ethernet1);

    public const string Ethernet2 = nameof(Ethernet2);

    /// <summary>
    /// The value of AutoNegotiation is "AutoRecognition", a different word from its name.
    /// </summary>
    public const string AutoNegotiation = "AutoRecognition";
    public const string AutoNegotiationKey = "AUTONEGOTIATION";

    public const string DhcpEnable = "DHCPEnable";
    public const string DhcpEnableKey = "DHCPENABLE";

    public const string Ipv4 = "IPv4Address";
    public const string Ipv4Key = "IPV4";

    public const string SubnetMask = "IPv4SubnetMask";
    public const string SubnetMaskKey = "SUBNETMASK";

    public const string Gateway = "IPv4DefaultGateway";
    public const string GatewayKey = "GATEWAY";

    public const string DnsEnable = "DNSEnable";
    public const string DnsEnableKey = "DNS_ENABLE";

    public const string DnsServerIp4 = "DNSIPv4Address";
    public const string DnsServerIp4Key = "DNS_SERVERIP4";

    public const string DuplexSetting = "DuplexSetting";
    public const string DuplexSettingKey = "DUPLEXSETTING";

    public const string SpeedSetting = "SpeedSetting";
    public const string SpeedSettingKey = "SPEEDSETTING";
}
