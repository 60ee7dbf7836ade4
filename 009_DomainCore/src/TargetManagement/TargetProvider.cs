/*
 * Reads target device descriptions from XML files in the application's BelleroData/DeviceInfo
 * folder and answers lookups by series, by model or by baseboard id. The first use of TargetInfos
 * loads HMIDeviceInfo.xml and builds one TargetInfo per RuntimeSeries element. For each series it
 * then loads that series' model file and turns every Model element into a TargetDeviceInfo holding
 * limits, memory, ports, resolutions and project size. The series are kept in a Lazy dictionary
 * keyed by series name, so the structural XML is parsed at most once per provider. Display names
 * are not cached: each request reads a string file chosen by the resource manager's current
 * language.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Extensions = System.Xml.Linq.Extensions;

namespace Domain.Core.TargetManagement
{
    internal partial class TargetProvider : ITargetProvider
    {
        /// <summary>
        /// Serves as the base name of the series list file and of the string file that holds series
        /// display names.
        /// </summary>
        internal const string HmiDeviceInfo = "HMIDeviceInfo";
        /// <summary>
        /// Name of the attribute on a Feature element that carries its value, whether a number, a
        /// single option or a "|"-separated list.
        /// </summary>
        internal const string Limit = "Limit";
        private static readonly Dictionary<string, string> FlowPaths = new Dictionary<string, string>
        {
            { "Modules/Module[@Name='{0}']/Feature[@Name='Flow']", "RS232C" },
            { "Modules/Module[@Name='{0}']/Feature[@Name='Flow1']", "RS422-485-2" },
            { "Modules/Module[@Name='{0}']/Feature[@Name='Flow2']", "RS422-485-4" }
        };

        /// <summary>
        /// Each key becomes an entry in TargetDeviceInfo.Limits. The path is taken from the Model
        /// element and its Limit attribute is parsed as an int, so a missing feature gives 0. The
        /// ProjectFileSize entry keeps the raw number, while the ProjectFileSize property is scaled
        /// by SetProjectFileSize.
        /// </summary>
        private static readonly Dictionary<string, string> LimitXpathMap = new Dictionary<string, string>
        {
            { "NumberOfGroups", "Modules/Module[@Name='AlarmGroup']/Feature[@Name='NumberOfGroups']" },
            { "NumberOfAlarmsPerGroup", "Modules/Module[@Name='AlarmRecord']/Feature[@Name='NumberOfAlarmsPerGroup']" },
            { "NoOfVariables", "Modules/Module[@Name='Variables']/Feature[@Name='NoOfVariables']" },
            { "NoOfPages", "Modules/Module[@Name='GraphicalPanels']/Feature[@Name='NoOfPages']" },
            { "NoOfContents", "Modules/Module[@Name='GraphicalPanels']/Feature[@Name='NoOfContents']" },
            { "NumberOfObjectsPerPage", "Modules/Module[@Name='GraphicalPanels']/Feature[@Name='NumberOfObjectsPerPage']" },
            { "NumberOfPopups", "Modules/Module[@Name='GraphicalPanels']/Feature[@Name='NumberOfPopups']" },
            { "NoOfLanguages", "Modules/Module[@Name='LanguageService']/Feature[@Name='NoOfLanguages']" },
            { "NoOfLanguageIDS", "Modules/Module[@Name='LanguageService']/Feature[@Name='NoOfLanguageIDS']" },
            { "NoOfFamilies", "Modules/Module[@Name='RecipeService']/Feature[@Name='NoOfFamilies']" },
            { "NoOfRecipes", "Modules/Module[@Name='RecipeService']/Feature[@Name='NoOfRecipes']" },
            { "NoOfRecipeGroups", "Modules/Module[@Name='RecipeService']/Feature[@Name='NoOfRecipeGroups']" },
            { "NoOfRecipeIngredients", "Modules/Module[@Name='RecipeService']/Feature[@Name='NoOfRecipeIngredients']" },
            { "NoOfLoggingGroups", "Modules/Module[@Name='LoggingGroup']/Feature[@Name='NoOfLoggingGroups']" },
            { "NoOfLoggingRecords", "Modules/Module[@Name='LoggingRecord']/Feature[@Name='NoOfLoggingRecords']" },
            { "NoOfUserGroups", "Modules/Module[@Name='UserGroups']/Feature[@Name='NoOfUserGroups']" },
            { "NoOfUsers", "Modules/Module[@Name='Users']/Feature[@Name='NoOfUsers']" },
            { "NoOfTargetLoggingRecords", "Modules/Module[@Name='TargetLoggingRecord']/Feature[@Name='NoOfTargetLoggingRecords']" },
            { "NoOfConnections", "Modules/Module[@Name='Connections']/Feature[@Name='NoOfConnections']" },
            { "NoOfEquipments", "Modules/Module[@Name='IOManager']/Feature[@Name='NoOfEquipments']" },
            { "ProjectFileSize", "Modules/Module[@Name='Project']/Feature[@Name='FileSize']" },
        };

        /// <summary>
        /// Relative path used by GetLimitValue, so the element it is applied to must already be the
        /// module, not the model.
        /// </summary>
        internal const string XPathFormatFeature = "Feature[@Name='{0}']";
        internal const string SdCard = "SDCard";
        internal const string SRAM = "SRAM";
        internal const string UsbStorage = "USBStorage";
        internal const string Com1 = "COM1";
        internal const string Com2 = "COM2";
        internal const string AdditionalPort1 = "ADDITIONALPORT1";
        internal const string ProjectFileSize = "FileSize";

        internal const string PageSize = "PageSize";

        private const int Value = 1024;
        private readonly IResourceManager _resourceManager;
        /// <summary>
        /// Filled by the factory in the constructor on first access, and reused by every public
        /// lookup afterwards.
        /// </summary>
        private readonly Lazy<IDictionary<string, TargetInfo>> _targetInfos;

        public TargetProvider(IResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
            // ToDictionary throws on two series with the same Name, or on a series with no Name
            // attribute, because that gives a null key.
            _targetInfos = new Lazy<IDictionary<string, TargetInfo>>(() => GeTargetInfos().ToDictionary(x => x.SeriesName));
        }

        /// <summary>
        /// Built from the process base directory on every access, so all XML files are found
        /// relative to the executable, not the working directory.
        /// </summary>
        private static string InfoFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelleroData", "DeviceInfo");

        public TargetDeviceInfo GetTargetDeviceInfo(string id)
        {
            // Scans the models of every series and returns the first whose BaseboardId equals id,
            // or null when none does. A missing attribute is stored as an empty string, so an
            // empty id matches a model that has no BaseboardId.
            return TargetInfos
                .SelectMany(targetInfo => targetInfo.Value.Models, (targetInfo, modelValue) => new { targetInfo, modelValue })
                .Where(a => a.modelValue.Value.BaseboardId == id)
                .Select(a => a.modelValue.Value)
                .FirstOrDefault();
        }

        private IDictionary<string, TargetInfo> TargetInfos => _targetInfos.Value;

        public TargetDeviceInfo GetTargetDeviceInfo(string series, string modelName)
        {
            // Indexers throw KeyNotFoundException when the series or the model name is unknown.
            return TargetInfos[series].Models[modelName];
        }

        public IDisplayInfo GetSeriesDisplayInfo(string seriesName)
        {
            // The "IPC/PC/AT" series gets a fixed label. Every other series looks up its resource
            // key in the HMIDeviceInfo string file.
            return new DisplayInfo(seriesName,
                                   seriesName == "IPC/PC/AT"
                                       ? "IPC or PC/AT"
                                       : GetPlcModelDisplayName(HmiDeviceInfo, TargetInfos[seriesName].SeriesNameResourceKey));
        }

        public IDisplayInfo GetModelDisplayInfo(string seriesName, string modelName)
        {
            var targetInfo = TargetInfos[seriesName];
            var model = targetInfo.Models[modelName];
            // Model names come from the string file that shares the series' model file name, not
            // from HMIDeviceInfo.
            return new DisplayInfo(modelName, GetPlcModelDisplayName(targetInfo.ModelFileName, model.ModelNameResourceKey));
        }

        public IEnumerable<IDisplayInfo> GetSeries()
        {
            // Deferred query, so a string file is loaded for each series every time the result is
            // enumerated.
            return TargetInfos.Values.Select(x => new DisplayInfo(x.SeriesName,
                                                                  x.SeriesName == "IPC/PC/AT"
                                                                      ? "IPC or PC/AT"
                                                                      : GetPlcModelDisplayName(HmiDeviceInfo, x.SeriesNameResourceKey)));
        }

        public IEnumerable<IDisplayInfo> GetTargetModels(string seriesName)
        {
            var series = TargetInfos[seriesName];

            return series.Models.Values.Select(x => new DisplayInfo(x.Model, GetPlcModelDisplayName(series.ModelFileName, x.ModelNameResourceKey)));
        }

        private static IEnumerable<TargetInfo> GeTargetInfos()
        {
            // ToList forces every series, and with it every model file, to be read inside the Lazy
            // factory. A missing or malformed file surfaces on the first lookup.
            return XDocument.Load(Path.Combine(InfoFolder, $"{HmiDeviceInfo}.xml"))
                                .Descendants("RuntimeSeries")
                                .Select(CreateSeriesInfo)
                                .Select(x => x)
                                .ToList();
        }

        private static TargetInfo CreateSeriesInfo(XElement plcSeries)
        {
            // First throws if no DisplayName element with a StringID exists. The first Models
            // element's Name names the file that lists this series' models.
            var seriesDisplayId = plcSeries.Descendants("DisplayName").Attributes("StringID").First().Value;
            var seriesName = plcSeries.Attributes("Name").FirstOrDefault()?.Value;
            var modelName = plcSeries.Descendants("Models").Attributes("Name").First().Value;

            var targetInfo = new TargetInfo { SeriesName = seriesName, SeriesNameResourceKey = seriesDisplayId, ModelFileName = modelName };
            // Needs SeriesName set beforehand, because each model copies it.
            CreateModelInfoFromFile(targetInfo, modelName);

            return targetInfo;
        }

        private static void CreateModelInfoFromFile(TargetInfo targetInfo, string modelName)
        {
            var doc = XDocument.Load(Path.Combine(InfoFolder, $"{modelName}.xml"));

            // Keyed by model Name. A duplicate name, or a model without a Name, makes ToDictionary
            // throw.
            targetInfo.Models = doc
                   .Descendants("Model")
                   .Select(x => CreateModelInfo(x, targetInfo.SeriesName))
                   .Select(x => x)
                   .ToDictionary(x => x.Model);
        }

        private static TargetDeviceInfo CreateModelInfo(XElement modelElement, string seriesName)
        {
            // The Display module is required. It supplies the display-name key plus the Height and
            // Width used for the native resolution.
            var nameModule = modelElement.XPathSelectElement(@"Modules/Module[@Name='Display']");

            if (nameModule == null)
            {
                throw new InvalidOperationException(nameof(nameModule));
            }

            var deviceInfo = new TargetDeviceInfo
            {
                SeriesName = seriesName,
                SeriesCode = (string)modelElement.Attribute("SeriesCode") ?? string.Empty,
                BaseboardId = (string)modelElement.Attribute("BaseboardId") ?? string.Empty,
                TargetType = (string)modelElement.Attribute("TargetType") ?? string.Empty,
                OutputModelName = (string)modelElement.Attribute("OutputModelName") ?? string.Empty,
                LocalStorageSupported = (string)modelElement.Attribute("LocalStorageSupported") ?? string.Empty,
                TargetOS = GetTargetOS(modelElement),
                Model = (string)modelElement.Attribute("Name"),
                ModelNameResourceKey = (string)nameModule.XPathSelectElement(@"Feature[@Name='DisplayName']/Limit")?.Attribute("StringID"),
                Height = GetLimitValue<int>(nameModule, "Height"),
                Width = GetLimitValue<int>(nameModule, "Width")
            };

            // The native resolution goes in first so SetTargetSpecificResolutions can clear and
            // replace it for specific models.
            deviceInfo.Resolutions.Add(new TargetResolution(deviceInfo.Width, deviceInfo.Height));
            // Each Limit is parsed with the invariant culture. Non-numeric text throws
            // FormatException, and a missing feature gives 0.
            deviceInfo.Limits = LimitXpathMap.ToDictionary(x => x.Key, y => GetValue<int>(modelElement.XPathSelectElement(y.Value), Limit));
            // NoOfConverters is fixed at 1024 and not read from XML. Add would throw if
            // LimitXpathMap ever gained that key.
            deviceInfo.Limits.Add("NoOfConverters", 1024);
            SetTargetSpecificResolutions(deviceInfo);
            SetMemory(modelElement, deviceInfo);
            SetPort(modelElement, deviceInfo);
            SetProjectFileSize(modelElement, deviceInfo);

            return deviceInfo;
        }

        private static void SetMemory(XNode modelElement, TargetDeviceInfo targetInfo)
        {
            var memoryModule = modelElement.XPathSelectElement(@"Modules/Module[@Name='Memory']");
            // A missing SDCard or USBStorage feature gives 0. USBStorage's Limit is stored as the
            // USB port count.
            targetInfo.SDCard = GetLimitValue<int>(memoryModule, SdCard);
            targetInfo.UsbPortCount = GetLimitValue<int>(memoryModule, UsbStorage);
            // The SRAM feature must exist here, since GetSRAMValue does not handle a null value.
            targetInfo.SRAM = GetSRAMValue(memoryModule);
        }

        private static void SetProjectFileSize(XNode modelElement, TargetDeviceInfo targetInfo)
        {
            var memoryModule = modelElement.XPathSelectElement(@"Modules/Module[@Name='Project']");
            // Divides by 1048576 (1024 × 1024), so a Limit of 52428800 becomes 50.0. A missing
            // FileSize feature gives 0.
            targetInfo.ProjectFileSize = GetLimitValue<long>(memoryModule, ProjectFileSize) / 1048576d;
            // PageSize is read as a long and widened to double without scaling.
            targetInfo.PageSize = (double)GetLimitValue<long>(memoryModule, PageSize);
        }

        private static void SetPort(XElement modelElement, TargetDeviceInfo targetInfo)
        {
            // Only IO features whose Limit is exactly the text '1' count as supported. Their Name
            // attributes, e.g. "COM1", are the port identifiers.
            targetInfo.SupportedPorts = modelElement.XPathSelectElements(@"Modules/Module[@Name='IO']/Feature[@Limit='1']")
                                                              .Select(x => x.Attribute("Name")?.Value)
                                                              .Where(x => x != null)
                                                              .ToList();

            // COM1 and COM2 read from the modules COMPort1 and COMPort2. The additional port uses
            // its own identifier as the module name.
            if (targetInfo.SupportedPorts.Contains(Com1))
            {
                targetInfo.SioTypes[Com1] = GetSioType(modelElement, "COMPort1");
                targetInfo.FlowTypes[Com1] = GetFlowTypes(modelElement, "COMPort1");
                targetInfo.SpeedTypes[Com1] = GetSpeed(modelElement, "COMPort1");
            }

            if (targetInfo.SupportedPorts.Contains(Com2))
            {
                targetInfo.SioTypes[Com2] = GetSioType(modelElement, "COMPort2");
                targetInfo.FlowTypes[Com2] = GetFlowTypes(modelElement, "COMPort2");
                targetInfo.SpeedTypes[Com2] = GetSpeed(modelElement, "COMPort2");
            }

            if (targetInfo.SupportedPorts.Contains(AdditionalPort1))
            {
                targetInfo.SioTypes[AdditionalPort1] = GetSioType(modelElement, AdditionalPort1);
                targetInfo.FlowTypes[AdditionalPort1] = GetFlowTypes(modelElement, AdditionalPort1);
                targetInfo.SpeedTypes[AdditionalPort1] = GetSpeed(modelElement, AdditionalPort1);
            }
        }

        private static List<string> GetSioType(XNode modelElement, string portName)
        {
            // Each feature of the port's module that is marked available gives its serial type,
            // e.g. "RS232C"; features without IsAvailable, such as Flow and Speed, give none.
            return modelElement.XPathSelectElements(string.Format(CultureInfo.InvariantCulture, @"Modules/Module[@Name='{0}']/Feature", portName))
                               .Select(GetSioFeature)
                               .Where(x => !string.IsNullOrEmpty(x))
                               .ToList();
        }

        private static IList<string> GetSpeed(XNode modelElement, string portName)
        {
            // The Speed feature must exist for each supported port. A null element reaches
            // GetLimitValues and throws NullReferenceException.
            return GetLimitValues(modelElement.XPathSelectElement(string.Format(CultureInfo.CurrentCulture, @"Modules/Module[@Name='{0}']/Feature[@Name='Speed']", portName)));
        }

        private static IDictionary<string, IList<string>> GetFlowTypes(XNode modelElement, string portName)
        {
            // Always produces the three keys of FlowPaths. Each Flow, Flow1 and Flow2 feature must
            // exist, because a missing one passes null to GetLimitValues.
            return FlowPaths.Select(x => new { path = string.Format(CultureInfo.CurrentCulture, x.Key, portName), value = x.Value })
                            .Select(x => new { element = modelElement.XPathSelectElement(x.path), x.value })
                            .ToDictionary(x => x.value, y => GetLimitValues(y.element));
        }

        private static IList<string> GetLimitValues(XElement featureNode)
        {
            // "9600|19200" becomes ["9600", "19200"] and "9600" becomes ["9600"]. Without a Limit
            // attribute the result is a one-item list holding null. The split result is an array,
            // so adding to it throws NotSupportedException.
            var limitValue = featureNode.Attribute(Limit)?.Value;
            return limitValue != null && limitValue.Contains("|")
                       ? (IList<string>)limitValue.Split('|')
                       : new List<string> { limitValue };
        }

        private static string GetSioFeature(XElement featureNode)
        {
            var isAvailable = featureNode?.Attribute("IsAvailable");
            // Returns the Type only when IsAvailable parses as true. Any other case returns an
            // empty string, which GetSioType filters out.
            return isAvailable != null && isAvailable.Value.TryParseToBoolean(out var isSupported) && isSupported ? featureNode.Attribute("Type")?.Value : string.Empty;
        }

        private static void SetTargetSpecificResolutions(TargetDeviceInfo targetDeviceInfo)
        {
            // These two PC models replace the native resolution with the list in
            // IPC-PCAT-Resolutions.xml. They then fall through to the next check and return there.
            if (targetDeviceInfo.Model.Equals("GENERAL_PC_ZALLANEX", StringComparison.Ordinal)
                || targetDeviceInfo.Model.Equals("GENERAL_PC_PELTETRO", StringComparison.Ordinal))
            {
                LoadResolutionsFromXml(targetDeviceInfo);
            }

            if (!targetDeviceInfo.Model.Equals("HMISTM6BOX", StringComparison.Ordinal)
                && !targetDeviceInfo.Model.Equals("STM-6B00D", StringComparison.Ordinal))
            {
                return;
            }

            // The two STM models always get exactly 480×272 and 800×480, dropping the native
            // resolution from the Display module.
            targetDeviceInfo.Resolutions.Clear();
            targetDeviceInfo.Resolutions.Add(new TargetResolution(480, 272));
            targetDeviceInfo.Resolutions.Add(new TargetResolution(800, 480));
        }

        private static void LoadResolutionsFromXml(TargetDeviceInfo targetDeviceInfo)
        {
            // If the root element is not named Resolutions, the method returns and the native
            // resolution is kept.
            var resolutionsElement = XDocument.Load(InfoFolder + "//IPC-PCAT-Resolutions.xml").Element("Resolutions");
            if (resolutionsElement == null)
            {
                return;
            }

            // Cleared only after the root is found, so a well-formed file with no child elements
            // leaves the list empty.
            targetDeviceInfo.Resolutions.Clear();

            // Every child element becomes a resolution. When several are marked IsDefault, the
            // last one wins as the selected Resolution.
            resolutionsElement.Elements().ForEach(r =>
            {
                var resolution = ToResolution(r, out var isDefault);
                if (resolution == null)
                {
                    return;
                }

                targetDeviceInfo.Resolutions.Add(resolution);
                if (isDefault)
                {
                    targetDeviceInfo.Resolution = resolution;
                }
            });
        }

        private static TargetResolution ToResolution(XElement element, out bool isDefault)
        {
            // Missing attributes default to false or 0. Any IsDefault text other than a boolean
            // string throws FormatException.
            isDefault = GetValue<bool>(element, "IsDefault");
            return new TargetResolution(GetValue<int>(element, "Width"), GetValue<int>(element, "Height"), (string)element.Attribute("Name")) { IsPortraitSupported = GetValue<bool>(element, "IsPortraitSupported") };
        }

        private static T GetValue<T>(XElement element, string attribute)
        {
            // Unwrapping Nullable lets T be, for example, int? and still convert.
            // Convert.ChangeType uses the invariant culture, and text that does not fit the type
            // throws FormatException.
            var underlyingType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            var valueElement = element?.Attribute(attribute);
            return valueElement != null
                       ? (T)Convert.ChangeType(valueElement.Value, underlyingType, CultureInfo.InvariantCulture)
                       : default;
        }

        // Remove KB appended at end of the value.
        private static int GetSRAMValue(XNode modelElement)
        {
            // "512KB" becomes 512. Any other suffix remains in the text and makes int.Parse throw.
            // A missing SRAM feature yields null, so Replace throws NullReferenceException.
            return int.Parse(GetLimitValue<string>(modelElement, SRAM).Replace("KB", string.Empty), CultureInfo.InvariantCulture);
        }

        private static T GetLimitValue<T>(XNode modelElement, string name)
        {
            // Returns default(T) when the feature is absent, so a missing value reads as 0, false
            // or null.
            var memoryModule = modelElement.XPathSelectElement(string.Format(CultureInfo.InvariantCulture, XPathFormatFeature, name));
            return memoryModule == null ? default : GetValue<T>(memoryModule, Limit);
        }

        private static string GetTargetOS(XElement modelElement)
        {
            // Only the exact, case-sensitive values "Advance" and "Open" map to an OS. Any other
            // value, or no Category, gives an empty string.
            var categoryAttribute = modelElement.Attribute("Category");
            if (categoryAttribute != null)
            {
                if (categoryAttribute.Value.Equals("Advance", StringComparison.Ordinal))
                {
                    return "Linux";
                }

                if (categoryAttribute.Value.Equals("Open", StringComparison.Ordinal))
                {
                    return "Window";
                }
            }

            return string.Empty;
        }

        private static string GetLocalizedModelName(string modelDisplayId, string lang, string fileName)
        {
            // The file name is the base name plus the language as an extension, e.g.
            // "HMIDeviceInfo" and "en" give "HMIDeviceInfo.en". The result is null when no String
            // has the ID, and the file is reloaded on every call.
            return XDocument.Load(Path.Combine(InfoFolder, $"{fileName}.{lang}"))
                            .Descendants("String")
                            .FirstOrDefault(x => (string)x.Attribute("ID") == modelDisplayId)?.Value;
        }

        public string GetPlcModelDisplayName(string fileName, string modelDisplayId)
        {
            // The language is read on every call, so a language change takes effect on the next
            // lookup without rebuilding the cached target data.
            var currentCulture = _resourceManager.GetCurrentLanguage();
            return GetLocalizedModelName(modelDisplayId, currentCulture, fileName);
        }
    }
}
