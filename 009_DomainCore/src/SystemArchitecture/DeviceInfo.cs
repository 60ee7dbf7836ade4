/*
 * Builds a catalogue of PLC series and their models from XML files under the application data path
 * and answers lookups against it. The series list is read lazily on first use: PLCs.xml names each
 * series, a per-series XML file lists its models, and every Driver.xml under IOManager/Drivers
 * supplies version and equipment data keyed by the driver's internal name. The per-target
 * hidden-manufacturer map is read eagerly in the constructor from Config.dat. GetPlcSeries
 * combines the two to drop series whose manufacturer is hidden for the current target. The TCP
 * config definition is set as a side effect of loading the series list, so it depends on the lazy
 * list having been evaluated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.TargetManagement;

namespace Domain.Core.SystemArchitecture
{
    internal class DeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Built once on first access to Value, together with the driver data and the TCP config
        /// definition that loading it fills in.
        /// </summary>
        private readonly Lazy<IList<SeriesInfo>> _seriesInfoList;
        private readonly string _infoFolder;
        private readonly string _ioManagerFolder;
        private const string ComPort = "COMPort";
        private const string Ethernet = "Ethernet";
        private const string Profibus = "Profibus";
        private const string CanOpen = "CanOpen";
        private const string SupportsCopla = "SupportsCopla";
        private const string UsbPort = "USBPort";
        private const string PlcInfoFileName = "PLCs.xml";
        private const string DriverFileName = "Driver.xml";
        private readonly IDomainServiceProvider _domainServiceProvider;
        private readonly IAppEnvService _appEnvService;

        public DeviceInfo(IAppEnvService appEnvService, IDomainServiceProvider domainServiceProvider)
        {
            _domainServiceProvider = domainServiceProvider;
            _infoFolder = Path.Combine(appEnvService.BelleRoDataPath, "DeviceInfo");
            _ioManagerFolder = Path.Combine(appEnvService.BelleRoDataPath, "IOManager");
            _appEnvService = appEnvService;

            // Reading PLCs.xml, every per-series file and every Driver.xml is deferred to the
            // first use of the list; an exception from any file read surfaces at that first use.
            _seriesInfoList = new Lazy<IList<SeriesInfo>>(() =>
            {
                var plcInfoFilePath = Path.Combine(_infoFolder, PlcInfoFileName);

                // Driver data is collected before any series is built so each model can look up
                // its driver entry by the Driver property value.
                var plcSeriesPropertyObjects = GetPlcVersionAndEquipment();

                return LoadFromFile(plcInfoFilePath)
                    .Descendants(PlcSeries)
                    .Select(s =>
                    {
                        return CreateSeriesInfo(s, plcSeriesPropertyObjects);
                    })
                    .Select(x => x)
                    .ToList()
                    .AsReadOnly();
            });
            // Read in the constructor, so Config.dat must be readable when this object is created.
            _targetAndHiddenDriversDictionary = GetAllHiddenDrivers();

        }

        private static XDocument LoadFromFile(string filePath)
        {
            // FileShare.Read lets other readers open the file while it is loaded.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return XDocument.Load(stream);
        }

        /// <summary>
        /// Builds one series entry from a PLCSeries element and then fills its models from the file
        /// named after the series. First() throws if no DisplayName element carries a StringID
        /// attribute.
        /// </summary>
        private SeriesInfo CreateSeriesInfo(XElement plcSeries, IDictionary<string, PlcSeriesPropertyObject> plcSeriesPropertyObjects)
        {
            var displayId = plcSeries
                .Descendants("DisplayName")
                .Attributes("StringID").First().Value;
            var displayName = plcSeries
                .Descendants("DisplayName")
                .Select(x=>x.Value)
                .FirstOrDefault()
                ?.ToString();
            var seriesName = plcSeries.Attributes("Name").FirstOrDefault()?.Value;
            // Takes the same first DisplayName element as displayName, so ManufacturerName holds
            // that text and is what the hidden-manufacturer check in GetPlcSeries compares
            // against.
            var manufacturerName = plcSeries.Descendants("DisplayName").FirstOrDefault()?.Value;
            var seriesInfo = new SeriesInfo
            {
                DisplayId = displayId,
                SeriesName = seriesName,
                DisplayName = displayName,
                ManufacturerName = manufacturerName
            };

            CreateModelInfoFromFile(seriesInfo, plcSeriesPropertyObjects);

            return seriesInfo;
        }

        /// <summary>
        /// Reads "&lt;SeriesName&gt;.xml" from the DeviceInfo folder and builds a ModelInfo from
        /// each Series element in it.
        /// </summary>
        private void CreateModelInfoFromFile(SeriesInfo seriesInfo, IDictionary<string, PlcSeriesPropertyObject> plcSeriesPropertyObjects)
        {
            var modelInfos =
                LoadFromFile(Path.Combine(_infoFolder, seriesInfo.SeriesName + XmlFormat))
                    .Descendants(Series)
                    .Select(x => CreateModelInfo(x, seriesInfo, plcSeriesPropertyObjects))
                    .Select(x => x);

            (seriesInfo.ModelInfoList as List<ModelInfo>)?.AddRange(modelInfos);
        }

        /// <summary>
        /// When the model's Driver property names a known driver, it also copies that driver's
        /// version and equipment count and stamps the series with the driver name. With several
        /// models, the series keeps the name from the last matching one.
        /// </summary>
        private static ModelInfo CreateModelInfo(XElement xElement, SeriesInfo seriesInfo, IDictionary<string, PlcSeriesPropertyObject> plcSeriesPropertyObjects)
        {
            var displayId = xElement
                .Descendants("DisplayName")
                .Attributes("StringID").First().Value;
            var driverProperty = xElement
                .Descendants("Property")
                .FirstOrDefault(x => x.Attribute("ID")?.Value == "Driver")
                ?.Value;
            var modelInfo = new ModelInfo(CacheModelPropertyLocalizationKeys(xElement))
            {
                DisplayName = xElement.Descendants("DisplayName").Select(x=>x.Value).FirstOrDefault()?.ToString(),
                CpuDetails = xElement.Descendants("CPUs").Select(x=>x.Value).FirstOrDefault()?.ToString(),
                DisplayId = displayId,
                LinkInterfaces = xElement.Descendants("LinkInterfaces").Select(x=>x.Value).FirstOrDefault()?.ToString(),
                ModelInternalName = xElement.Descendants("Property").FirstOrDefault(x => x.Attribute("ID")?.Value == "Equipment1")?.Value,
                SupportedPorts = (PortType)GetSupportedPorts(xElement),     
            };

            // Models without a Driver property, or naming a driver with no Driver.xml, keep
            // SeriesInternalName, Version and NoEquipment unset.
            if (driverProperty == null || !plcSeriesPropertyObjects.ContainsKey(driverProperty))
                return modelInfo;
            modelInfo.SeriesInternalName = driverProperty;
            modelInfo.Version = plcSeriesPropertyObjects[driverProperty].Version;
            modelInfo.NoEquipment = plcSeriesPropertyObjects[driverProperty].MaxAllowedEquipment;
            seriesInfo.SeriesInternalName = driverProperty;
            return modelInfo;
        }

        /// <summary>
        /// Combines port flags from the child elements of the first Ports element with bitwise OR.
        /// For example, children COMPort then Ethernet yield ComPort | Ethernet. CanOpen and
        /// SupportsCopla both set the CanOpen flag.
        /// </summary>
        private static int GetSupportedPorts(XElement xElement)
        {
            var supportedPorts = (int)PortType.None;

            if (xElement == null)
                return supportedPorts;

            var port = xElement.Descendants("Ports").FirstOrDefault()?.Elements();

            if (port == null)
                return supportedPorts;

            foreach (var p in port)
            {
                switch (p.Name.LocalName)
                {
                    case ComPort:
                        supportedPorts |= (int)PortType.ComPort;
                        break;
                    case Ethernet:
                        supportedPorts |= (int)PortType.Ethernet;
                        break;
                    case UsbPort:
                        supportedPorts |= (int)PortType.UsbPort;
                        break;
                    case Profibus:
                        supportedPorts |= (int)PortType.Profibus;
                        break;
                    case CanOpen:
                    case SupportsCopla:
                        supportedPorts |= (int)PortType.CanOpen;
                        break;
                    // An unrecognised element stops the scan, so any port listed after it is
                    // ignored.
                    default:
                        return supportedPorts;
                }
            }

            return supportedPorts;
        }

        /// <summary>
        /// Returns the ports of the first model in any series whose driver name matches exactly
        /// (case-sensitive), or the default PortType value when none matches.
        /// </summary>
        public PortType GetSupportedPorts(string driverInternalName)
        {
            return _seriesInfoList.Value.SelectMany(seriesInfo => seriesInfo.ModelInfoList.Where(modelInfo => modelInfo.SeriesInternalName == driverInternalName).Select(info => info.SupportedPorts)).FirstOrDefault();
        }

        /// <summary>
        /// Finds the series by display name, ignoring case, then the model within it whose driver
        /// name matches, also ignoring case. Returns null when either lookup finds nothing. Empty
        /// strings are rejected with ArgumentNullException, as null is.
        /// </summary>
        public ModelInfo GetDriverModelInfo(string displayName, string internalName)
        {
            if (string.IsNullOrEmpty(displayName))
                throw new ArgumentNullException(nameof(displayName));
            if (string.IsNullOrEmpty(internalName))
                throw new ArgumentNullException(nameof(internalName));

            var seriesInfo = _seriesInfoList.Value
                .FirstOrDefault(seriesInfo => seriesInfo.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));

            // Models with no driver have a null SeriesInternalName and never match
            // during the search.
            return seriesInfo?.ModelInfoList.FirstOrDefault(modelInfo =>
                string.Equals(modelInfo.SeriesInternalName, internalName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Set only while the series list loads and only if a driver named SiemensTCPDriver was
        /// found; before that it is null.
        /// </summary>
        public EnumValueDefinitionCollection GetTcpConfigSeriesDefinition()
        {
            return _siemensTcpConfigSeriesDefinition;
        }

        private IDictionary<string, object> GetTargetConfigKeyValuePair()
        {
            // Deserializes Configs/TargetAndDriver/Config.dat on each call; the cast yields null
            // when the result is not a string-keyed dictionary.
            return Serializer.DeserializeFromFile(Path.Combine(_appEnvService.BelleRoDataPath, "Configs", "TargetAndDriver", "Config.dat")) as IDictionary<string, object>;
        }

        private IEnumerable<object> GetObjectsByJsonNodeName(string nodeName)
        {
            // A missing node gives an empty list.
            return GetTargetConfigKeyValuePair().TryGetValue(nodeName, out var jsonValue) ? jsonValue as IList<object> : new List<object>();
        }

        /// <summary>
        /// Maps each target type to the manufacturer names hidden for it. Both the target keys and
        /// the names compare case-insensitively. Entries missing TargetType, DriverNotSupported or
        /// ManufacturerName, or of an unexpected type, are skipped.
        /// </summary>
        private MultiValueDictionary<string, string> GetAllHiddenDrivers()
        {
            var targetToHiddenDriversNameMapping = new MultiValueDictionary<string, string>(() => new HashSet<string>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);

            foreach (var key in GetObjectsByJsonNodeName("HideDriverDetails"))
            {
                if (!(key is Dictionary<string, object> targetHiddenDrivers) || !targetHiddenDrivers.ContainsKey("TargetType"))
                    continue;

                // Only the first entry for a target is used; a later entry for the same target, in
                // any letter case, is skipped whole.
                if (!(targetHiddenDrivers["TargetType"] is string target) || targetToHiddenDriversNameMapping.ContainsKey(target) || !targetHiddenDrivers.ContainsKey("DriverNotSupported"))
                    continue;

                if (!(targetHiddenDrivers["DriverNotSupported"] is List<object> supportedDrivers))
                    continue;

                foreach (var value in supportedDrivers)
                {
                    if (!(value is Dictionary<string, object> driverToHiddenDriverNames))
                        continue;

                    if (!driverToHiddenDriverNames.ContainsKey("ManufacturerName"))
                        continue;

                    targetToHiddenDriversNameMapping.Add(target, driverToHiddenDriverNames["ManufacturerName"].ToString());
                }
            }
            return targetToHiddenDriversNameMapping;
        }

        private async Task<string> GetCurrentTargetTypeAsync()
        {
            var targetDeviceInfo = (await _domainServiceProvider.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false)).TargetDeviceInfo;
            // The key is TargetType directly followed by TargetOS, so the TargetType values in
            // Config.dat must be written in that combined form to match.
            return targetDeviceInfo.TargetType + targetDeviceInfo.TargetOS;
        }

        /// <summary>
        /// When the current target hides any manufacturers, it removes those series and also every
        /// series with no driver match. Otherwise it returns all series, including ones with no
        /// driver. The optional search is applied afterwards in both cases.
        /// </summary>
        public async Task<IEnumerable<SeriesInfo>> GetPlcSeries(SearchParams search = null)
        {
            var targetType = await GetCurrentTargetTypeAsync().ConfigureAwait(false);

            if (targetType != null && _targetAndHiddenDriversDictionary.TryGetValue(targetType, out var hiddenDriverManufacturers) && hiddenDriverManufacturers.Count > 0)
            {
                var plcSeries = _seriesInfoList.Value.Where(s => !hiddenDriverManufacturers.Contains(s.ManufacturerName) && !string.IsNullOrEmpty(s.SeriesInternalName));
                return GetFilteredSeriesInfos(search, plcSeries);
            }

            return GetFilteredSeriesInfos(search, _seriesInfoList.Value);
        }

        /// <summary>
        /// Without search parameters the input passes through unchanged. Otherwise it keeps series
        /// whose display name, or any of whose model display names, contains SearchKey, ignoring
        /// case. The result is deferred.
        /// </summary>
        private static IEnumerable<SeriesInfo> GetFilteredSeriesInfos(SearchParams searchParams, IEnumerable<SeriesInfo> plcSeries)
        {
            if (searchParams == null)
                return plcSeries;

            return plcSeries.Where(series =>
                series.DisplayName.IndexOf(searchParams.SearchKey, StringComparison.OrdinalIgnoreCase) >= 0 ||
                series.ModelInfoList.Any(model => model.DisplayName.IndexOf(searchParams.SearchKey, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// Matches the series by exact, case-sensitive SeriesName and returns a new list for the
        /// first match. It is filtered by an invariant-culture lowercase substring test when search
        /// is given. An unknown series gives an empty list.
        /// </summary>
        public IList<ModelInfo> GetPlcModels(string plcSeriesName, SearchParams search = null)
        {
            foreach (var seriesInfo in _seriesInfoList.Value)
            {
                if (seriesInfo.SeriesName != plcSeriesName) continue;

                IList<ModelInfo> lstModelInfo;

                if (search != null)
                {
                    var matchingModelInfo = seriesInfo.ModelInfoList.Where(x => x.DisplayName.ToLower(CultureInfo.InvariantCulture)
                        .Contains(search.SearchKey.ToLower(CultureInfo.InvariantCulture))).ToList();
                    lstModelInfo = matchingModelInfo;
                }
                else
                {
                    var modelInfo = seriesInfo.ModelInfoList.ToList();
                    lstModelInfo = modelInfo;
                }

                return lstModelInfo;
            }

            return new List<ModelInfo>();
        }

        /// <summary>
        /// Groups every StringID attribute found anywhere under the model element by the local name
        /// of the element that owns it. Repeats are kept in document order, so two DisplayName
        /// elements give a two-item list under "DisplayName".
        /// </summary>
        private static IDictionary<string, List<string>> CacheModelPropertyLocalizationKeys(XElement modelElement)
        {
            var localizationKeysDictionary = new Dictionary<string, List<string>>();
            var elementCollection = modelElement?.Descendants().Attributes("StringID");

            if (elementCollection == null)
                return localizationKeysDictionary;

            foreach (var element in elementCollection)
            {
                var modelElementName = element.Parent?.Name.LocalName;
                var modelElementValue = element.Value;

                if (modelElementName == null)
                    continue;
                if (!localizationKeysDictionary.ContainsKey(modelElementName))
                {
                    localizationKeysDictionary.Add(modelElementName, new List<string>());
                }
                localizationKeysDictionary[modelElementName].Add(modelElementValue);
            }
            return localizationKeysDictionary;
        }

        /// <summary>
        /// Scans all subfolders of IOManager/Drivers for Driver.xml. A later file with the same
        /// internal name replaces an earlier one, and files without an internal name are skipped.
        /// </summary>
        private Dictionary<string, PlcSeriesPropertyObject> GetPlcVersionAndEquipment()
        {
            var plcSeriesPropertyObjectsDictionary = new Dictionary<string, PlcSeriesPropertyObject>();
            // EnumerateFiles throws if the Drivers folder does not exist, which fails the lazy
            // series load.
            Directory.EnumerateFiles(Path.Combine(_ioManagerFolder,"Drivers"), DriverFileName, SearchOption.AllDirectories)
                .ForEach(f =>
                {
                    var plcSeriesPropertyObject = GetVersionAndEquipmentCount(f);
                    if (plcSeriesPropertyObject == null)
                        return;
                    plcSeriesPropertyObjectsDictionary[plcSeriesPropertyObject.InternalName] = plcSeriesPropertyObject;
                });
            return plcSeriesPropertyObjectsDictionary;
        }

        /// <summary>
        /// Reads the internal name from PropertyInfo/Property[Name="InternalName"], and the version
        /// and maximum equipment from Information/Property entries by ID. Returns null when there
        /// is no internal name.
        /// </summary>
        private PlcSeriesPropertyObject GetVersionAndEquipmentCount(string fileName)
        {
            var doc = LoadFromFile(new FileInfo(fileName).FullName);

            var internalName = doc.Descendants("PropertyInfo")
                .Descendants("Property")
                .FirstOrDefault(x => (string)x.Attribute("Name") == "InternalName")?.Value;

            if (string.IsNullOrEmpty(internalName))
                return null;

            // Side effect: the Siemens TCP driver file also supplies the definition returned by
            // GetTcpConfigSeriesDefinition. If several such files exist, the last one read wins.
            if (internalName == "SiemensTCPDriver")
                LoadTcpConfigSeriesDefinition(doc);
            var driverInfo = doc.Descendants("Information").Descendants("Property").ToList();
            var version = driverInfo.FirstOrDefault(x => x.Attribute("ID")?.Value == "Version")?.Value;

            var maxAllowedEquipment = driverInfo.FirstOrDefault(x => x.Attribute("ID")?.Value == "MaxAllowedEquipment")?.Value;
            return new PlcSeriesPropertyObject(internalName, version, maxAllowedEquipment);
        }

        /// <summary>
        /// Follows Equipment/UILayout/Groups/Group[Name="TCPIPConfig"], then
        /// Fields/Field[Name="Type"], then Items/Item. If any step is missing, the stored
        /// collection is empty rather than null.
        /// </summary>
        private void LoadTcpConfigSeriesDefinition(XDocument doc)
        {
            var tcpConfigGroup = doc.Descendants("Equipment")
                .Descendants("UILayout")
                .Descendants("Groups")
                .Descendants("Group")
                .FirstOrDefault(x => x.Attribute("Name")?.Value == "TCPIPConfig");

            var typeField = tcpConfigGroup?.Descendants("Fields")
                .Descendants("Field")
                .FirstOrDefault(x => x.Attribute("Name")?.Value == "Type");

            var items = typeField?.Descendants("Items").Descendants("Item");

            var enumValueDefinitions = new List<EnumValueDefinition>();

            items?.ForEach(item =>
            {
                var identity = item.Descendants("Identity")
                    .Descendants("String").FirstOrDefault();

                // Items without an Identity/String element are left out.
                if (identity == null)
                    return;
                var enumValueDefinition = new EnumValueDefinition
                {
                    Value = PrimitiveValueConverter.TryConvertToNumber<int>(item.Attribute("Value")?.Value),
                    Name = identity.Value,
                    LocalizationKey = identity.Attribute("StringID")?.Value
                };
                enumValueDefinitions.Add(enumValueDefinition);
            });
            _siemensTcpConfigSeriesDefinition = new EnumValueDefinitionCollection(enumValueDefinitions);
        }

        /// <summary>
        /// Filled only in the constructor and read by GetPlcSeries.
        /// </summary>
        private readonly MultiValueDictionary<string, string> _targetAndHiddenDriversDictionary;
        private const string PlcSeries = "PLCSeries";
        private const string Series = "Series";
        private const string XmlFormat = ".xml";
        private EnumValueDefinitionCollection _siemensTcpConfigSeriesDefinition;
    }

    /// <summary>
    /// Holds the data read from one Driver.xml, keyed in the driver dictionary by InternalName.
    /// Version and MaxAllowedEquipment stay as raw strings, or null when absent, and are copied
    /// as-is onto matching models.
    /// </summary>
    internal class PlcSeriesPropertyObject
    {
        public string InternalName { get; }
        public string Version { get; }
        public string MaxAllowedEquipment { get; }

        public PlcSeriesPropertyObject(string internalName, string version, string maxAllowedEquipment)
        {
            InternalName = internalName;
            Version = version;
            MaxAllowedEquipment = maxAllowedEquipment;
        }
    }
}
