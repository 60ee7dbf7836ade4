/*
 * Migrates the legacy "Target.dat" property tree through three steps. Each step reads the file
 * with LegacyFileMigrator and edits nested dictionaries in place; entries carry Name, Type and
 * Value, and Struct entries hold child lists. The first step replaces a series found in a fixed
 * list with a generic PC series and model. It maps the stored resolution against an XML resolution
 * list, adds an Orientation entry, drops window settings for Linux targets and publishes the
 * runtime series to the shared legacy context. The other steps fill in a missing EnableAutoLogout
 * value and add default transfer, auto-logout, OPC security-policy and download-preference
 * entries; every MigrateAsync runs synchronously and returns an already completed task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    /// <summary>
    /// Plain data holder: public auto-properties only, with no validation, defaults or behaviour of
    /// its own.
    /// </summary>
    internal class TokenInfo
    {
        public string BindingType { get; set; }
        public string Converter { get; set; }
        public string FallbackValue { get; set; }
        public string Mode { get; set; }
        public string Name { get; set; }
        public IDictionary<string, object> Property { get; set; }
        public bool PropertyScript { get; set; }
        public long PropertyTokenId { get; set; }
        public string ScreenObject { get; set; }
        public bool SourceIsExpression { get; set; }
        public string SourceName { get; set; }
        public int SourcePanelId { get; set; }
        public string SourcePanelName { get; set; }
        public string SourceType { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Rewrites targets whose series is in the listed set to the generic "IPC/PC/AT" series and
    /// adjusts the nested TargetInfo values to match; it also strips window settings on Linux
    /// targets and reports the runtime series to the legacy context.
    /// </summary>
    internal class TargetMigrator_To_3_1_100_27 : LegacyMigrationItemBase
    {
        private const string FileName = "Target.dat";
        private readonly IAppEnvService _applicationEnvService;
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_TARGET";

        /// <summary>
        /// Matched with Enumerable.Contains&lt;object&gt;, so the stored Series must be a string
        /// equal to one of these entries; a non-string value never matches.
        /// </summary>
        private readonly List<string> _listLitaNonSupported = new List<string>
        {
            "PS5000", "PS4000", "PE4000B", "PC/AT", "HMIBUxx", "HMIBPxx", "HMIPWx5xx", "HMIPWx7xx", "HMIPVx7xx", "HMIPUx7xx",
            "HMIPPx7xx", "HMIPTx7xx", "HMIPRx7xx", "HMIPUx9xx", "HMIPPx9xx", "HMIPPx10xx", "HMIPSPx7xx", "HMIPSPx9xx", "HMIBxx",
            "HMIDM", "HMIBM", "HMIPSOx7", "HMIPSOx5", "HMIPEPx9", "PC/AT"
        };

        private readonly LegacyMigrationContext _legacyMigrationContext;

        public TargetMigrator_To_3_1_100_27(IMigrationDependency migrationDependency, LegacyMigrationContext legacyMigrationContext)
            : base(migrationDependency)
        {
            // Resolved from the global provider and may be null; the model choice below checks for
            // that before reading IsPelteTro.
            _applicationEnvService = DomainServiceProvider.Instance.GetService<IAppEnvService>();
            _legacyMigrationContext = legacyMigrationContext;
        }

        protected override Task MigrateAsync()
        {
            MigrateTargetSeriesAndSettings();
            return Task.CompletedTask;
        }

        public override ObjectType ObjectType => ObjectType.Target;

        /// <summary>
        /// The file is written only when the series was rewritten or window settings were removed,
        /// but the runtime series is pushed to the legacy context in every case where the
        /// Properties list exists.
        /// </summary>
        private void MigrateTargetSeriesAndSettings()
        {
            var migrated = false;
            var dictonary = LegacyFileMigrator.Read(FileName);
            // Both a dictionary under "TargetId" and a list under "Properties" are needed before
            // anything is changed; a null read skips the whole step.
            if (dictonary?["TargetId"] is Dictionary<string, object> targetProperties)
            {
                if (dictonary["Properties"] is List<object> targetPropertyDictonary)
                {
                    if (targetProperties.ContainsKey("Series") && _listLitaNonSupported.Contains<object>(targetProperties["Series"]))
                    {
                        // The default model is replaced by the PelteTro variant only when the
                        // service exists and reports IsPelteTro.
                        var model = "GENERAL_PC_ZALLANEX";
                        if (_applicationEnvService != null && _applicationEnvService.IsPelteTro) {
                          model = "GENERAL_PC_PELTETRO";
                        }
                        targetProperties["Series"] = "IPC/PC/AT";
                        targetProperties["Model"] = model;
                        // Only the first property named "TargetInfo" is edited; the loop breaks
                        // after it whether or not it could be migrated.
                        foreach (var property in targetPropertyDictonary)
                        {
                            var targetProperty = property as IDictionary<string, object>;
                            if (targetProperty != null &&
                                targetProperty.TryGetValue(Constants.Name, out var name) &&
                                name.ToString() == "TargetInfo")
                            {
                                // Without a value list the loop stops and migrated stays false, so
                                // whether the file is written then depends only on the Linux check
                                // below.
                                if (!targetProperty.TryGetValue(Constants.Value, out var value))
                                {
                                    break;
                                }
                                var targetProperties1 = value as List<object>;
                                if (targetProperties1 == null)
                                {
                                    break;
                                }

                                // Receives the portrait flag from GetResolution (0 landscape, 1
                                // portrait); if several Resolution entries exist, the last one
                                // wins.
                                var resolution = 0;
                                foreach (var x in targetProperties1)
                                {
                                    var prop = x as IDictionary<string, object>;
                                    if (prop != null)
                                    {
                                        var curName = prop["Name"] as string;
                                        switch (curName)
                                        {
                                            case "RuntimeSeries":
                                                prop["Value"] = "IPC/PC/AT";
                                                break;

                                            case "RuntimeModel":
                                                prop["Value"] = model;
                                                break;

                                            case "Resolution":
                                                // The stored text is replaced by the display value
                                                // from the resolution list, by the original text
                                                // when nothing matches, or by an empty string when
                                                // it cannot be parsed.
                                                prop["Value"] = GetResolution(prop["Value"].ToString(), out resolution);
                                                break;
                                        }
                                    }
                                }
                                // Added even when TargetInfo has no Resolution entry, in which
                                // case Orientation is 0.
                                Dictionary<string, object> orientationProperty = new Dictionary<string, object>
                                {
                                    { "Name", "Orientation" },
                                    { "Type", "Int" },
                                    { "Value", resolution }
                                };
                                targetProperties1.Add(orientationProperty);
                                migrated = true;
                                break;
                            }
                        }
                    }
                    // For Linux target projects, the target device doesn't support to have window and page settings at target
                    if (RemoveWindowSettingsForLinuxTargets(targetPropertyDictonary) || migrated)
                    {
                        LegacyFileMigrator.Write(FileName, dictonary, IsLastStep);
                    }

                    // Runs whether or not a write happened, so the context sees the series as it
                    // is in memory, including a just-rewritten "IPC/PC/AT".
                    AddTargetPropertiesToLegacyContext(targetPropertyDictonary);
                }
            }
        }

        /// <summary>
        /// Walks the properties for a TargetInfo entry whose value is a list and publishes its
        /// RuntimeSeries value as the "TargetSeries" legacy item; nothing is added when no such
        /// entry exists.
        /// </summary>
        private void AddTargetPropertiesToLegacyContext(List<object> targetProperties)
        {
            foreach (var properties in targetProperties)
            {
                if (properties is IDictionary<string, object> targetProperty &&
                    targetProperty.TryGetValue(Constants.Name, out var name) &&
                    name?.ToString() == "TargetInfo" &&
                    targetProperty.TryGetValue(Constants.Value, out var value) &&
                    value is IList<object> class2DList)
                {
                    foreach (var prop in class2DList)
                    {
                        if (prop is IDictionary<string, object> targetPropInfo &&
                            targetPropInfo.TryGetValue(Constants.Name, out var infoName) &&
                            infoName?.ToString() == "RuntimeSeries" &&
                            targetPropInfo.TryGetValue(Constants.Value, out var targetRuntimeSeries))
                        {
                            _legacyMigrationContext.AddAfterLoadLegacyItem(ObjectType.Target, new LegacyItem("TargetSeries", targetRuntimeSeries?.ToString()));
                            // Returns after the first RuntimeSeries found, so at most one item is
                            // added per call.
                            return;
                        }
                    }
                }
            }

        }

        #region MigrateTargetSeriesAndSettings Helpers

        /// <summary>
        /// Rebuilt from the XML file on each GetResolution call; the list is empty when the file or
        /// its root element is absent.
        /// </summary>
        private IList<TargetResolution> Resolutions { get; set; }

        /// <summary>
        /// Returns true only when the first "TargetOSType" entry's value reads "Linux" and a
        /// "WindowSettings" entry exists. That first "WindowSettings" entry is then removed. A
        /// target with no "TargetOSType" entry compares null with "Linux" and returns false. Both
        /// scans index "Name" directly, so each dictionary checked before a match is expected to
        /// carry that key.
        /// </summary>
        private static bool RemoveWindowSettingsForLinuxTargets(ICollection<object> targetProperties)
        {
            if (targetProperties.OfType<IDictionary<string, object>>().FirstOrDefault(property => property["Name"].ToString() == "TargetOSType")?["Value"].ToString() != "Linux") return false;
            var windowSettings = targetProperties.OfType<IDictionary<string, object>>().FirstOrDefault(property => property["Name"].ToString() == "WindowSettings");
            if (windowSettings == null) return false;
            targetProperties.Remove(windowSettings);
            return true;
        }

        /// <summary>
        /// The non-short-circuit &amp; yields true only when parsing reports success and the parsed
        /// value is true; a missing attribute or unparsable text gives false.
        /// </summary>
        private static bool GetBoolValue(XElement element, string attribute)
        {
            var result = false;
            return StringExtensions.TryParseToBoolean(element.Attribute(attribute)?.Value, out result) & result;
        }

        /// <summary>
        /// Missing or unparsable attributes give 0, which ToResolution treats as invalid.
        /// </summary>
        private static int GetIntValue(XElement element, string attribute)
        {
            var result = 0;
            if (!StringExtensions.TryParseToInt32(element.Attribute(attribute)?.Value, out result)) return 0;
            return result;
        }

        /// <summary>
        /// Splits the stored text on lowercase 'x' into width and height and looks up a landscape
        /// entry first. For example, "1024x768" gives width 1024 and height 768, and the lookup is
        /// for ResolutionX 1024 and ResolutionY 768. The out portrait value starts at 0 and changes
        /// only in the swapped lookup.
        /// </summary>
        private string GetResolution(string resolutionValue, out int portrait)
        {
            LoadResolutionsFromXml();
            portrait = 0;
            // The text must contain an 'x'; without one there is no second part to read the height
            // from.
            var resolutions = resolutionValue.Split(new[] { 'x' });
            // Height is parsed from the whole second part first, then from the text before '(';
            // for example "800x600 (note)" yields 600 on the second attempt.
            if (!StringExtensions.TryParseToInt32(resolutions[1].Trim(), out var height) && !StringExtensions.TryParseToInt32(resolutions[1].Split(new[] { '(' })[0].Trim(), out height))
            {
                return string.Empty;
            }
            // An unparsable width also yields an empty string, which then replaces the stored
            // value.
            if (StringExtensions.TryParseToInt32(resolutions[0].Trim(), out var width))
            {
                
                var resolution = Resolutions.FirstOrDefault(x => x.ResolutionY == height && x.ResolutionX == width);
                if(resolution==null)
                {
                    // If no landscape match exists, width and height are swapped and retried, and
                    // portrait is set to 1 when the swapped lookup finds an entry. For example,
                    // "600x800" with only an 800x600 entry returns that entry's display value and
                    // portrait 1.
                    resolution = Resolutions.FirstOrDefault(x => x.ResolutionY == width && x.ResolutionX == height);
                    portrait = resolution == null ? 0 : 1;
                }        
                // When no entry matches in either orientation (or the list file is missing), the
                // stored value is kept, in landscape.
                return resolution?.DisplayValue ?? resolutionValue;
            }
            return string.Empty;
        }

        /// <summary>
        /// Resets Resolutions before loading, so repeated calls do not accumulate entries.
        /// </summary>
        private void LoadResolutionsFromXml()
        {
            Resolutions = new List<TargetResolution>();
            var rootPath = Path.Combine(_applicationEnvService.BelleRoDataPath, "DeviceInfo");
            // The file name is appended by string concatenation with a "//" separator rather than
            // through Path.Combine.
            rootPath += "//IPC-PCAT-Resolutions.xml";
            // A missing file or missing root element leaves Resolutions empty, and every lookup
            // then finds nothing.
            if (!File.Exists(rootPath)) return;
            var element = XDocument.Load(rootPath).Element("Resolutions");
            if (element == null) return;
            // Children that fail ToResolution, because width or height is zero or below, are
            // skipped rather than aborting the load.
            element.Elements().ForEach(x => {
                var item = ToResolution(x);
                if (item != null)
                {
                    Resolutions.Add(item);
                }
            });
        }

        /// <summary>
        /// Builds an entry only when both Width and Height parse to positive numbers; the Name
        /// attribute may be absent and is then passed as null.
        /// </summary>
        private static TargetResolution ToResolution(XElement element)
        {
            var width = GetIntValue(element, "Width");
            if (width <= 0) return null;
            var height = GetIntValue(element, "Height");
            if (height <= 0) return null;
            var name = element.Attribute("Name")?.Value;
            var isPortraitSupported = GetBoolValue(element, "IsPortraitSupported");
            //Target.Default cannot be forcefully assigned as we will have only one default value(that is also used in custom resolution), although different graphics output supports
            //assign the same default value to multiple target resolution.
            //Target specific availabe resolutions(particular graphics value) have their own default property, for example: PC.One 12
            //Hence there is no specific use of default in Target resolution.
            var isDefault = GetBoolValue(element, "IsDefault");
            
            return new TargetResolution(width, height, name, false) { IsPortraitSupported = isPortraitSupported};
        }

        #endregion
    }

    /// <summary>
    /// Ensures that the EnableAutoLogout entry inside SecuritySettings carries a value, setting it
    /// to false when the key is missing.
    /// </summary>
    internal class TargetMigrator_To_3_0_0_0 : LegacyMigrationItemBase
    {
        private const string FileName = "Target.dat";
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_TARGET";

        public TargetMigrator_To_3_0_0_0(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override Task MigrateAsync()
        {
            FillEnableAutoLogout();
            return Task.CompletedTask;
        }

        public override ObjectType ObjectType => ObjectType.Target;

        /// <summary>
        /// Only the first SecuritySettings entry is examined; an EnableAutoLogout entry that does
        /// not exist at all is not created by this step.
        /// </summary>
        private void FillEnableAutoLogout()
        {
            var migrated = false;
            var dictonary = LegacyFileMigrator.Read(FileName);
            if (dictonary != null && dictonary.ContainsKey("Properties"))
            {

                // The direct cast throws if "Properties" holds something other than List<object>.
                foreach (var propities in (List<object>)dictonary["Properties"])
                {
                    var targetPropertyDictonary = propities as IDictionary<string, object>;
                    if (targetPropertyDictonary != null && targetPropertyDictonary.TryGetValue("Name", out var name))
                    {
                        if (name?.ToString() == "SecuritySettings")
                        {
                            if (!targetPropertyDictonary.TryGetValue("Value", out var value))
                            {
                                break;
                            }
                            var targetProperties = value as List<object>;
                            if (targetProperties == null)
                            {
                                break;
                            }

                            foreach (var x in targetProperties)
                            {
                                var prop = x as IDictionary<string, object>;
                                if (prop == null)
                                {
                                    // Any non-dictionary item in the SecuritySettings list stops
                                    // the migration with an exception instead of being skipped.
                                    throw new InvalidOperationException("Security value cannot be null");
                                }
                                if (prop.TryGetValue("Name", out name))
                                {
                                    if (name?.ToString() == "EnableAutoLogout")
                                    {
                                        // An existing Value, even one set to null, is left
                                        // untouched and nothing is marked as migrated.
                                        if (prop.TryGetValue("Value", out var curValue))
                                        {
                                            break;
                                        }
                                        prop["Value"] = false;
                                        migrated = true;
                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
            }

            // Without a change the file is not rewritten.
            if (migrated)
            {
                LegacyFileMigrator.Write(FileName, dictonary, IsLastStep);
            }
        }
    }
    /// <summary>
    /// Adds default entries that are missing from the target properties: a transfer type, the
    /// auto-logout flag, six OPC security policies and two download preferences.
    /// </summary>
    internal class TargetMigrator_To_3_0_20_400 : LegacyMigrationItemBase
    {
        private const string SecurityPolicy = "SecurityPolicy";
        private const string OpcSettings = "OPCSettings";
        private const string Name = "Name";
        private const string Value = "Value";
        private const string SecuritySettings = "SecuritySettings";
        private const string Type = "Type";
        private const string Struct = "Struct";
        private const string EnableAutoLogout = "EnableAutoLogout";
        private const string Enum = "Enum";
        private const string Transfer = "Transfer";
        private const string Properties = "Properties";
        private const string Preferences = "Preferences";
        private const string EnableHardwareConfiguration = "EnableHardwareConfiguration";
        /// <summary>
        /// Internal rather than private, so the key can be referenced elsewhere in the assembly.
        /// </summary>
        internal const string EnableEthernetDownload = "EnableEthernetDownload";
        private readonly string FileName = "Target.dat";
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_TARGET";

        public TargetMigrator_To_3_0_20_400(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        public override ObjectType ObjectType => ObjectType.Target;

        /// <summary>
        /// The four helpers run in a fixed order, and each one edits the list obtained from Read in
        /// place.
        /// </summary>
        protected override Task MigrateAsync()
        {
            var dictonary = LegacyFileMigrator.Read(FileName);
            if (dictonary != null && dictonary.ContainsKey(Properties))
            {
                var targetProperties = TypeExtensions.Cast<List<object>>(dictonary[Properties]);
                AddEnableAutoLogout(targetProperties);
                AddOpcSecurityPolicies(targetProperties);
                AddTransferType(targetProperties);
                AddDownloadPreferences(targetProperties);
            }

            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Appends a Type entry of kind Enum with value 0 when no Transfer struct already has one.
        /// It goes into an existing Transfer list if one was read, otherwise into a new Transfer
        /// struct.
        /// </summary>
        private static void AddTransferType(List<object> targetProperties)
        {
            var isPresent = false;
            List<object> transferValues = null;
            foreach (var targetPropertyDictionary in targetProperties.OfType<Dictionary<string, object>>())
            {
                // Transfer entries are matched only as concrete Dictionary<string, object>
                // instances. transferValues is assigned only for entries named Transfer, so after
                // the loop it holds the list from the last such entry checked.
                if (targetPropertyDictionary.TryGetValue(Name, out var name) && name.ToString() == Transfer && targetPropertyDictionary.TryGetValue(Value, out transferValues) && transferValues.OfType<Dictionary<string, object>>()
                    .Any(transferValue => transferValue.TryGetValue(Name, out name) && Equals(name, Type)))
                {
                    isPresent = true;
                    break;
                }
            }

            if (!isPresent)
            {
                var transferProperty = new Dictionary<string, object>
                {
                    {Name, Type},
                    {Type, Enum},
                    {Value, 0}
                };
                if (transferValues != null)
                {
                    transferValues.Add(transferProperty);
                }
                else
                {
                    var securityProperty = new Dictionary<string, object>
                        {
                            { Name, Transfer },
                            { Type, Struct },
                            { Value, new List<object> { transferProperty } }
                        };
                    targetProperties.Add(securityProperty);
                }
            }
        }

        /// <summary>
        /// Same pattern as AddTransferType: a Bool EnableAutoLogout entry set to false goes into
        /// the last SecuritySettings list read, or into a new SecuritySettings struct when none was
        /// found.
        /// </summary>
        private static void AddEnableAutoLogout(List<object> targetProperties)
        {
            var isPresent = false;
            List<object> securityValues = null;
            foreach (var targetPropertyDictionary in targetProperties.OfType<Dictionary<string, object>>())
            {
                if (targetPropertyDictionary.TryGetValue(Name, out var name) && name.ToString() == SecuritySettings && targetPropertyDictionary.TryGetValue(Value, out securityValues) && securityValues.OfType<Dictionary<string, object>>()
                    .Any(transferValue => transferValue.TryGetValue(Name, out name) && Equals(name, EnableAutoLogout)))
                {
                    isPresent = true;
                    break;
                }
            }

            if (!isPresent)
            {
                var autoLogoutProperty = new Dictionary<string, object>
                {
                    {Name, EnableAutoLogout},
                    {Type, "Bool"},
                    {Value, false}
                };
                if (securityValues != null)
                {
                    securityValues.Add(autoLogoutProperty);
                }
                else
                {
                    var securityProperty = new Dictionary<string, object>
                    {
                        {Name, SecuritySettings},
                        {Type, Struct},
                        {Value, new List<object> { autoLogoutProperty }}
                    };
                    targetProperties.Add(securityProperty);
                }
            }
        }

        /// <summary>
        /// Starts with all six policies set to true and lets any existing SecurityPolicy values
        /// override them. It then appends one Bool entry per policy to the SecurityPolicy list.
        /// Targets without an OPCSettings entry are left unchanged, because securityValues stays
        /// null.
        /// </summary>
        private static void AddOpcSecurityPolicies(List<object> targetProperties)
        {
            var targetPropertyDictonary = new Dictionary<string, bool>()
            {
                {"Basic128Rsa15Sign", true},
                {"Basic128Rsa15SignAndEncrypt", true},
                {"Basic256Sign", true},
                {"Basic256SignAndEncrypt", true},
                {"Basic256Sha256Sign", true},
                {"Basic256Sha256SignAndEncrypt", true}
            };

            List<object> securityValues = null;
            List<object> lstOpcValues = null;
            foreach (var targetPropertyDictionary in targetProperties.OfType<Dictionary<string, object>>())
            {
                if (targetPropertyDictionary.TryGetValue(Name, out var name) && name.ToString() == OpcSettings &&
                    targetPropertyDictionary.TryGetValue(Value, out lstOpcValues))
                {
                    foreach (var items in lstOpcValues)
                    {
                        if (items is IDictionary<string, object> securityData && securityData.TryGetValue(Name, out name) && name.ToString() == SecurityPolicy)
                        {
                            if (!securityData.TryGetValue(Value, out securityValues))
                            {
                                break;
                            }

                            DeriveSecurityPolicy(ref targetPropertyDictonary, securityValues);
                            break;

                        }
                    }
                    // Only the first OPCSettings entry whose value list was read is considered.
                    break;
                }
            }

            // An OPCSettings struct that lacks SecurityPolicy gets a new empty SecurityPolicy
            // struct, which the AddRange below then fills.
            if (securityValues == null && lstOpcValues != null)
            {
                securityValues = new List<object>();
                var securityPolicyProperty = new Dictionary<string, object>
                {
                    {Name, SecurityPolicy},
                    {Type, Struct},
                    {Value, securityValues}
                };
                lstOpcValues.Add(securityPolicyProperty);
            }
            
            // For example, an existing Basic256Sign entry set to false results in a false
            // Basic256Sign entry and true for the other five policies.
            securityValues?.AddRange(targetPropertyDictonary.Select(item => new Dictionary<string, object>
            {
                {Name, item.Key},
                {Type, "Bool"},
                {Value, item.Value}
            }));
        }

        /// <summary>
        /// Copies values from the existing policy list into the defaults, but only for names
        /// already among the six keys; other names are ignored.
        /// </summary>
        private static void DeriveSecurityPolicy(ref Dictionary<string, bool> targetPropertyDictonary, List<object> lstValues)
        {
            foreach (var item in lstValues)
            {
                IDictionary<string, object> data = item as IDictionary<string, object>;
                if (data != null && data.TryGetValue(Name, out var nameKey) && targetPropertyDictonary.ContainsKey(nameKey.ToString()))
                {
                    data.TryGetValue(Value, out var dataValue);
                    if (dataValue != null)
                    {
                        // Null values keep the default; a non-null value that is not a boxed bool
                        // makes this cast throw.
                        targetPropertyDictonary[nameKey.ToString()] = (bool)dataValue;
                    }
                }
            }
        }

        /// <summary>
        /// Ensures a Preferences struct holds EnableHardwareConfiguration (default false) and
        /// EnableEthernetDownload (default true). The scan goes through every Preferences entry
        /// without stopping, and the flags record a key found in any of them.
        /// </summary>
        private static void AddDownloadPreferences(List<object> targetProperties)
        {
            var present = false;
            var ethernetDownloadPresent = false;
            List<object> preferencesValues = null;
            foreach (var targetPropertyDictionary in targetProperties.OfType<Dictionary<string, object>>())
            {
                if (targetPropertyDictionary.TryGetValue(Name, out var name) && name.ToString() == Preferences && targetPropertyDictionary.TryGetValue(Value, out preferencesValues))
                {
                    foreach (var preferencesData in preferencesValues.OfType<Dictionary<string, object>>())
                    {
                        if (preferencesData.TryGetValue(Name, out name) && Equals(name, EnableHardwareConfiguration))
                        {
                            present = true;
                        }
                        if (preferencesData.TryGetValue(Name, out name) && Equals(name, EnableEthernetDownload))
                        {
                            ethernetDownloadPresent = true;
                        }
                    }
                   
                }
            }

            // When either setting is missing and no Preferences list was read, an empty
            // Preferences struct is added first, so the additions below always have a list to go
            // into.
            if (preferencesValues == null && (!present || !ethernetDownloadPresent))
            {
                preferencesValues = new List<object>();
                targetProperties.Add(new Dictionary<string, object>
                {
                    {Name, Preferences},
                    {Type, Struct},
                    {Value, preferencesValues}
                });
            }

            if (!present)
            {
                var enableHardwareConfiguration = new Dictionary<string, object>
                {
                    {Name, EnableHardwareConfiguration},
                    {Type, "Bool"},
                    {Value, false}
                };
                AddProperty(targetProperties, preferencesValues, enableHardwareConfiguration);
            }

            if (!ethernetDownloadPresent)
            {
                var enableEthernetDownload = new Dictionary<string, object>
                {
                    {Name, EnableEthernetDownload},
                    {Type, "Bool"},
                    {Value, true}
                };
                // Both settings go into the same Preferences list, created above when none
                // existed.
                AddProperty(targetProperties, preferencesValues, enableEthernetDownload);
            }
        }

        /// <summary>
        /// Appends the given entry to the supplied Preferences list, or wraps it in a new
        /// Preferences struct added to the target properties when the list is null.
        /// </summary>
        private static void AddProperty(List<object> targetProperties, List<object> preferencesValues, Dictionary<string, object> enableHardwareConfiguration)
        {
            if (preferencesValues != null)
            {
                preferencesValues.Add(enableHardwareConfiguration);
            }
            else
            {
                var securityProperty = new Dictionary<string, object>
                {
                    {Name, Preferences},
                     {Type, Struct},
                    {Value, new List<object> { enableHardwareConfiguration }}
                };
                targetProperties.Add(securityProperty);
            }
        }
    }
}
