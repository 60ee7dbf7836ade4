// Stand-in for the IOManager's communication interface library (CommunicationInterface.dll, CommunicationInterface.x64.dll),
// the native host of the device drivers that Domain.Core reaches through ICppAccessor. It talks to no device: it keeps
// the drivers and equipment the program registers, with their properties, and handles device addresses after each
// driver's address layout, AddressConfig.xml beside the driver's Driver.xml under IOManager/Drivers (the document it
// hands out as the address configuration). An address is an area of the layout followed by a decimal offset within
// the layout's range, e.g. HR100; an offset of a bit-only area (a layout for BOOL alone) holds one bit, any other 16.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.VariableManagement;

namespace IOManager
{
    public sealed class CommunicationInterface : ICppAccessor
    {
        private const string DriverFileName = "Driver.xml";
        private const string AddressConfigFileName = "AddressConfig.xml";
        private const int WordBits = 16;

        private static readonly Regex AddressPattern = new Regex(@"^\s*([A-Za-z]+)\s*(\d+)\s*$", RegexOptions.CultureInvariant);

        private readonly object _lock = new object();
        private readonly string _driversFolder;
        private readonly Dictionary<(string Driver, ushort DriverId), Dictionary<string, string>> _drivers =
            new Dictionary<(string, ushort), Dictionary<string, string>>();
        private readonly Dictionary<(string Driver, ushort DriverId, ushort EquipmentId), Dictionary<string, string>> _equipments =
            new Dictionary<(string, ushort, ushort), Dictionary<string, string>>();
        private readonly Dictionary<string, XDocument> _addressConfigs = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);
        private bool _disposed;

        /// <summary>
        /// Reads the drivers beside the library (IOManager/Drivers) when it is loaded from the
        /// IOManager folder, else those under BelleroData/IOManager of the program's folder.
        /// </summary>
        public CommunicationInterface()
            : this(DefaultDriversFolder())
        {
        }

        public CommunicationInterface(string driversFolder)
        {
            _driversFolder = driversFolder ?? throw new ArgumentNullException(nameof(driversFolder));
        }

        public bool Valid => !_disposed;

        public bool AddDriver(string drvName, ushort driverId, IDictionary<string, string> properties, nint unused)
        {
            lock (_lock)
            {
                ThrowIfDisposed();
                return _drivers.TryAdd((drvName, driverId), Copy(properties));
            }
        }

        public void AddEquipment(string drvName, ushort driverId, ushort equipId, IDictionary<string, string> properties, nint unused)
        {
            lock (_lock)
            {
                ThrowIfDisposed();
                if (!_drivers.ContainsKey((drvName, driverId)))
                {
                    throw new InvalidOperationException($"Driver {drvName} {driverId} is not registered.");
                }

                _equipments[(drvName, driverId, equipId)] = Copy(properties);
            }
        }

        public void RemoveDriver(string drvName, ushort driverId, nint unused)
        {
            lock (_lock)
            {
                _drivers.Remove((drvName, driverId));
                foreach (var key in _equipments.Keys.Where(k => k.Driver == drvName && k.DriverId == driverId).ToList())
                {
                    _equipments.Remove(key);
                }
            }
        }

        public void RemoveEquipment(string drvName, ushort driverId, ushort equipId, nint unused)
        {
            lock (_lock)
            {
                _equipments.Remove((drvName, driverId, equipId));
            }
        }

        /// <summary>
        /// Replaces the driver's properties; 1 when the driver is registered, 0 when it is not.
        /// </summary>
        public int SetAllProperties(string drvName, ushort driverId, IDictionary<string, string> properties, nint unused)
        {
            lock (_lock)
            {
                ThrowIfDisposed();
                if (!_drivers.ContainsKey((drvName, driverId)))
                {
                    return 0;
                }

                _drivers[(drvName, driverId)] = Copy(properties);
                return 1;
            }
        }

        /// <summary>
        /// Replaces the equipment's properties; 1 when one of them changed (the program then
        /// rebuilds the equipment's addresses), 0 when nothing changed or the equipment is not
        /// registered.
        /// </summary>
        public int SetEquipmentAllProperties(string drvName, ushort driverId, ushort equipId, IDictionary<string, string> properties, nint unused)
        {
            lock (_lock)
            {
                ThrowIfDisposed();
                if (!_equipments.TryGetValue((drvName, driverId, equipId), out var current))
                {
                    return 0;
                }

                var changed = current.Count != properties.Count ||
                              properties.Any(p => !current.TryGetValue(p.Key, out var value) || value != p.Value);
                _equipments[(drvName, driverId, equipId)] = Copy(properties);
                return changed ? 1 : 0;
            }
        }

        public string GetAddressConfig(string drvName, ushort driverId, ushort equipId, nint unused)
        {
            return GetAddressConfigDocument(drvName).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The layouts carry their texts in one language, so every language gets the same document.
        /// </summary>
        public string GetAddressConfigLang(string drvName, ushort driverId, ushort equipId, string language, nint unused)
        {
            return GetAddressConfig(drvName, driverId, equipId, unused);
        }

        /// <summary>
        /// Builds an address from its fields, area then offset; empty when they make no valid
        /// address for the type.
        /// </summary>
        public string CreateAddress(string drvName, ushort driverId, ushort equipId, string[] properties, uint type, ushort size, nint unused)
        {
            if (properties == null || properties.Length < 2)
            {
                return string.Empty;
            }

            var address = ValidateAddress(drvName, driverId, equipId, properties[0] + properties[1], type, size, out var result, unused);
            return result == ResultCode.Ok ? address : string.Empty;
        }

        /// <summary>
        /// The fields of an address, area then offset; empty when it is no address of the layout.
        /// </summary>
        public string[] SplitAddress(string drvName, ushort driverId, ushort equipId, string address, uint type, ushort size, nint unused)
        {
            var layout = FindLayout(drvName, type);
            if (layout == null || !TryParse(address, layout, out var area, out var offset))
            {
                return Array.Empty<string>();
            }

            return new[] { area, offset.ToString(CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// Returns the address in its plain form (upper-case area, offset without leading zeros)
        /// with Ok, or an empty string with the reason it is refused.
        /// </summary>
        public string ValidateAddress(string drvName, ushort driverId, ushort equipId, string address, uint type, ushort size, out ResultCode result, nint unused)
        {
            var layout = FindLayout(drvName, type);
            if (layout == null)
            {
                result = ResultCode.UnsupportedDataTypeError;
                return string.Empty;
            }

            var match = AddressPattern.Match(address ?? string.Empty);
            if (!match.Success || !ulong.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var offset))
            {
                result = ResultCode.FormatError;
                return string.Empty;
            }

            var area = match.Groups[1].Value.ToUpperInvariant();
            if (!layout.Areas.Contains(area))
            {
                result = ResultCode.InvalidAddress;
                return string.Empty;
            }

            // The whole value must lie within the range, not only its first offset.
            var last = offset + (ulong)Units(layout, NameOf(type), size) - 1;
            if (offset < layout.Min || last > layout.Max)
            {
                result = ResultCode.OverRangeError;
                return string.Empty;
            }

            result = ResultCode.Ok;
            return Format(area, offset);
        }

        public string RebuildAddressString(string drvName, ushort driverId, ushort equipId, string address, uint type, ushort size, nint unused)
        {
            var rebuilt = ValidateAddress(drvName, driverId, equipId, address, type, size, out var result, unused);
            return result == ResultCode.Ok ? rebuilt : address;
        }

        /// <summary>
        /// The address a number of bits after the start address; empty when it leaves the range.
        /// </summary>
        public string CalculateAddress(string drvName, ushort driverId, ushort equipId, string startAddress, uint type, uint bitOffset, nint unused)
        {
            var layout = FindLayout(drvName, type);
            if (layout == null || !TryParse(startAddress, layout, out var area, out var offset))
            {
                return string.Empty;
            }

            var next = offset + bitOffset / (ulong)layout.BitsPerOffset;
            return next > layout.Max ? string.Empty : Format(area, next);
        }

        /// <summary>
        /// The bits from the start address to the next address, when both lie in one area.
        /// </summary>
        public bool CalculateAddressOffset(string drvName, ushort driverId, ushort equipId, string startAddress, uint type, string nextAddress, ref int bitOffset, nint unused)
        {
            var layout = FindLayout(drvName, type);
            if (layout == null || !TryParse(startAddress, layout, out var startArea, out var start) ||
                !TryParse(nextAddress, layout, out var nextArea, out var next) || startArea != nextArea)
            {
                return false;
            }

            bitOffset = (int)((long)next - (long)start) * layout.BitsPerOffset;
            return true;
        }

        /// <summary>
        /// The addresses of a structure's members laid one after another from the base address:
        /// parameters[0] holds the members' types, parameters[1] their sizes (a string's length).
        /// </summary>
        public string[] GetAllMemberAddress(string drvName, ushort driverId, ushort equipId, string baseAddress, uint baseType, ushort itemCount, uint[][] parameters, uint version, nint unused)
        {
            if (parameters == null || parameters.Length < 2)
            {
                return Array.Empty<string>();
            }

            var addresses = new string[itemCount];
            var current = baseAddress;
            for (var i = 0; i < itemCount; i++)
            {
                var type = parameters[0][i];
                var layout = FindLayout(drvName, type);
                if (layout == null || !TryParse(current, layout, out var area, out var offset))
                {
                    return addresses.Take(i).ToArray();
                }

                addresses[i] = Format(area, offset);
                current = Format(area, offset + (ulong)Units(layout, NameOf(type), parameters[1][i]));
            }

            return addresses;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _drivers.Clear();
                _equipments.Clear();
            }
        }

        private static string DefaultDriversFolder()
        {
            var libraryFolder = Path.GetDirectoryName(typeof(CommunicationInterface).Assembly.Location) ?? AppContext.BaseDirectory;
            var besideLibrary = Path.Combine(libraryFolder, "Drivers");
            return Directory.Exists(besideLibrary)
                ? besideLibrary
                : Path.Combine(AppContext.BaseDirectory, "BelleroData", "IOManager", "Drivers");
        }

        private static Dictionary<string, string> Copy(IDictionary<string, string> properties)
        {
            return properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(CommunicationInterface));
            }
        }

        private static string Format(string area, ulong offset)
        {
            return area + offset.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The type names behind a type flag (USINT and BYTE share one).
        /// </summary>
        private static IEnumerable<string> NamesOf(uint type)
        {
            return VariableDataTypeMapper.Mapper.Where(m => m.Value == type).Select(m => m.Key);
        }

        private static string NameOf(uint type)
        {
            return NamesOf(type).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Offsets a value takes: one in a bit area, else its bits (a string's per character, times
        /// its length) over 16.
        /// </summary>
        private static int Units(AddressLayout layout, string typeName, uint size)
        {
            if (layout.BitsPerOffset == 1 || !VariableDataTypeMapper.BitLengthMapper.TryGetValue(typeName, out var bits))
            {
                return 1;
            }

            if (typeName == "STRING" || typeName == "WSTRING")
            {
                bits *= Math.Max(size, 1u);
            }

            return (int)Math.Max(1, (bits + WordBits - 1) / WordBits);
        }

        private static bool TryParse(string address, AddressLayout layout, out string area, out ulong offset)
        {
            area = null;
            offset = 0;
            var match = AddressPattern.Match(address ?? string.Empty);
            if (!match.Success || !ulong.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out offset))
            {
                return false;
            }

            area = match.Groups[1].Value.ToUpperInvariant();
            return layout.Areas.Contains(area) && offset >= layout.Min && offset <= layout.Max;
        }

        private AddressLayout FindLayout(string drvName, uint type)
        {
            var names = NamesOf(type).ToList();
            return GetAddressConfigDocument(drvName).Descendants("Configuration")
                .Select(AddressLayout.Read)
                .FirstOrDefault(l => l.Types.Overlaps(names));
        }

        private XDocument GetAddressConfigDocument(string drvName)
        {
            lock (_lock)
            {
                ThrowIfDisposed();
                if (_addressConfigs.TryGetValue(drvName, out var document))
                {
                    return document;
                }

                var driverFile = Directory.Exists(_driversFolder)
                    ? Directory.EnumerateFiles(_driversFolder, DriverFileName, SearchOption.AllDirectories)
                        .FirstOrDefault(f => string.Equals(ModuleNameOf(f), drvName, StringComparison.OrdinalIgnoreCase))
                    : null;
                var configFile = driverFile == null ? null : Path.Combine(Path.GetDirectoryName(driverFile)!, AddressConfigFileName);
                if (configFile == null || !File.Exists(configFile))
                {
                    throw new InvalidOperationException($"No address configuration for driver '{drvName}' under '{_driversFolder}'.");
                }

                document = XDocument.Load(configFile);
                _addressConfigs[drvName] = document;
                return document;
            }
        }

        private static string ModuleNameOf(string driverFile)
        {
            return XDocument.Load(driverFile).Descendants("PropertyInfo").Elements("Property")
                .FirstOrDefault(p => (string)p.Attribute("Name") == "ModuleName")?.Value;
        }

        /// <summary>
        /// One Configuration of a layout: the types it serves, its areas (the Area field's items)
        /// and the range of its offsets (the Offset property's Range rule, "min..max").
        /// </summary>
        private sealed class AddressLayout
        {
            public ISet<string> Types { get; private set; }
            public ISet<string> Areas { get; private set; }
            public ulong Min { get; private set; }
            public ulong Max { get; private set; }
            public int BitsPerOffset { get; private set; }

            public static AddressLayout Read(XElement configuration)
            {
                var types = ((string)configuration.Attribute("Type") ?? string.Empty).Split('|', ',', StringSplitOptions.RemoveEmptyEntries);
                var areas = configuration.Descendants("Field")
                    .Where(f => (string)f.Attribute("Name") == "Area")
                    .Descendants("Item")
                    .Select(i => ((string)i.Attribute("Value") ?? string.Empty).ToUpperInvariant());
                var range = configuration.Descendants("Property")
                    .Where(p => (string)p.Attribute("Name") == "Offset")
                    .Elements("Rule")
                    .FirstOrDefault(r => (string)r.Attribute("Type") == "Range")?.Value.Split("..");
                var layout = new AddressLayout
                {
                    Types = new HashSet<string>(types, StringComparer.Ordinal),
                    Areas = new HashSet<string>(areas, StringComparer.Ordinal),
                    Min = range != null && ulong.TryParse(range[0], NumberStyles.None, CultureInfo.InvariantCulture, out var min) ? min : 0,
                    Max = range != null && range.Length > 1 && ulong.TryParse(range[1], NumberStyles.None, CultureInfo.InvariantCulture, out var max) ? max : ushort.MaxValue,
                };
                layout.BitsPerOffset = layout.Types.All(t => t == "BOOL") ? 1 : WordBits;
                return layout;
            }
        }
    }
}
