/*
 * Device capability record whose values are set internally. GetPorts filters SupportedPorts by
 * matching port keywords within each name. The remaining members are plain values, or simple
 * checks over them.
 */
using Domain.Core.Common;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domain.Core.SystemArchitecture
{
#pragma warning disable CA1002, CA1034
    public class TargetDeviceInfo
    {
        public const string SerialPort = "COM";
        public const string EthernetPort = "ETHERNET";
        public const string UsbPort = "USB";
        public const string AdditionalPort = "ADDITIONALPORT";

        public int ApplicationMemory
        {
            get
            {
                // Only the exact, case-sensitive code "ZO" yields 45. Any other code, null
                // included, yields 12.
                if (SeriesCode == "ZO")
                    return 45;

                return 12;
            }
        }

        public int Height { get; internal set; }

        public string Model { get; internal set; }

        public string ModelNameResourceKey { get; internal set; }

        public int SDCard { get; internal set; }

        public string SeriesName { get; internal set; }

        public IEnumerable<string> SupportedPorts { get; internal set; }

        public string TargetType { get; internal set; }

        public int UsbPortCount { get; internal set; }

        public int Width { get; internal set; }

        public string BaseboardId { get; internal set; }

        public string OutputModelName { get; internal set; }

        public string LocalStorageSupported { get; internal set; }

        public TargetResolution Resolution { get; set; }

        public int SRAM { get; internal set; }

        public double ProjectFileSize { get; internal set; }

        public double PageSize { get; internal set; }

        public string SeriesCode { get; internal set; }

        public string TargetOS { get; internal set; }

        /// <summary>
        /// This and the following dictionaries start empty, so readers can enumerate them without
        /// null checks unless an internal setter replaces them.
        /// </summary>
        public IDictionary<string, IDictionary<string, IList<string>>> FlowTypes { get; internal set; }

            = new Dictionary<string, IDictionary<string, IList<string>>>();

        public IDictionary<string, int> Limits { get; internal set; } = new Dictionary<string, int>();

        public IList<TargetResolution> Resolutions { get; set; } = new List<TargetResolution>();

        public IDictionary<string, List<string>> SioTypes { get; internal set; } = new Dictionary<string, List<string>>();

        public IDictionary<string, IList<string>> SpeedTypes { get; internal set; } = new Dictionary<string, IList<string>>();

        /// <summary>
        /// Collects supported port names for each flag set in portType, in the fixed order
        /// Ethernet, COM, USB, then additional. For example, Ethernet|USB with ports
        /// ["Ethernet1","COM1","usb0"] gives ["Ethernet1","usb0"]. A name containing two keywords
        /// is added twice when both flags are set. SupportedPorts must be non-null whenever any
        /// flag matches.
        /// </summary>
        public IEnumerable<string> GetPorts(PortType portType)
        {
            List<string> ports = new List<string>();

            if (portType.HasFlag(PortType.Ethernet))
            {
                // Upper-casing with the invariant culture makes the keyword match
                // case-insensitive, so "ethernet0" contains ETHERNET.
                ports.AddRange(SupportedPorts.Where(
                    x => x.ToUpper(CultureInfo.InvariantCulture).Contains(EthernetPort)));
            }

            if (portType.HasFlag(PortType.COM))
            {
                ports.AddRange(SupportedPorts.Where(
                    x => x.ToUpper(CultureInfo.InvariantCulture).Contains(SerialPort)));
            }

            if (portType.HasFlag(PortType.USB))
            {
                ports.AddRange(SupportedPorts.Where(
                    x => x.ToUpper(CultureInfo.InvariantCulture).Contains(UsbPort)));
            }

            // CanOpen and Profibus share the same ADDITIONALPORT entries, which are added once
            // even when both flags are set.
            if (portType.HasFlag(PortType.CanOpen) || portType.HasFlag(PortType.Profibus))
            {
                ports.AddRange(SupportedPorts.Where(
                    x => x.ToUpper(CultureInfo.InvariantCulture).Contains(AdditionalPort)));
            }

            return ports;
        }

        /// <summary>
        /// True only for a positive count. Zero or negative means not supported.
        /// </summary>
        public bool IsSdCardSupported() => SDCard > 0;

        public bool IsUsbSupported() => UsbPortCount > 0;

        /// <summary>
        /// The setting is stored as a string. It counts as supported only when it converts to a
        /// bool and that bool is true, so null or unparsable text gives false.
        /// </summary>
        public bool IsLocalStorageSupported() =>
                PrimitiveValueConverter.TryConvert(LocalStorageSupported, out bool lssResult)
             && lssResult;
    }
#pragma warning restore CA1002, CA1034
}
