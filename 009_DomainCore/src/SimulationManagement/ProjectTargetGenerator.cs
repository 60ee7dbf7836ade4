/*
 * Builds the runtime configuration files for the project's current target inside an "application"
 * folder under the code generation output path. PrepareProjectTargetDataAsync runs the generators
 * in a fixed order. GenerateConf runs first because it loads the current target into TargetInfo,
 * which every later step and every MainScreen helper reads. The security level file, the data
 * locations XML, the web viewer header and footer images and a user.css of theme variables follow,
 * built with XmlDocument, format templates or StringBuilder. The image step also sets the resource
 * provider that CopyImageToTempLocation uses, and the CSS points at the image file names that step
 * writes.
 */
using System;
using System.Text;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.DataLoggingManagement;
using Domain.Core.AlarmManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.RecipeManagement;
using Domain.Core.CodeGeneration;
using Domain.Core.PropertySystem;
using Domain.Core.WindowsManagement.MainScreen;
using Bellero.Shared.Extensions;
using Bellero.Shared.Interfaces;

namespace Domain.Core.SimulationManagement
{
    internal partial class ProjectTargetGenerator : IProjectTargetGenerator
    {
        private readonly ITargetService _targetService;
        private readonly IProjectService _projectService;
        private readonly IResourceProviderFactory _resourceProviderFactory;
        /// <summary>
        /// Not readonly and not set by the constructor: CopyHeaderAndFooterFilesToTempLocation
        /// assigns it from the store info of the current context just before
        /// CopyImageToTempLocation uses it, so it is only valid after that call.
        /// </summary>
        private IResourceProviderService _resourceProviderService;
        private readonly IApplicationLanguageState _languageState;
        private readonly IAppEnvService _appEnvService;
        private readonly IAlarmService _alarmService;
        private readonly ILoggingService _loggingService;
        private readonly IRecipeService _recipeService;

        /// <summary>
        /// Rotation values written to the MainScreen Rotation attribute, as degree strings;
        /// Rotation chooses among these three.
        /// </summary>
        private const string SplashDirectionHorizontal = "0";
        private const string SplashDirectionVerticalCounterclockwise = "270";
        private const string SplashDirectionVerticalClockwise = "90";
        /// <summary>
        /// Compared with the target type (ignoring case) and the target OS when Rotation decides
        /// whether a portrait screen is rotated.
        /// </summary>
        private const string Ipc = "IPC";
        private const string TargetOsWindows = "Windows";
        private const string Puppy = "PUPPY";
        /// <summary>
        /// Integer codes of the WindowSettings.DisplayPosition property that DisplayPosition maps
        /// to position names; any other code falls back to "Center".
        /// </summary>
        private const int CenterPosition = 0;
        private const int LeftTopPosition = 1;
        private const int PreviousPosition = 2;
        private const int CustomPosition = 3;

        /// <summary>
        /// Initializes a new instance of the ProjectTargetGenerator class
        /// </summary>
        /// <param name="serviceFactory">service factory instance</param>
        public ProjectTargetGenerator(IServiceFactory serviceFactory)
        {
            // Every service is resolved once here, so a null factory must fail before any lookup
            // is attempted.
            if (serviceFactory is null)
            {
                throw new ArgumentNullException(nameof(serviceFactory));
            }

            // The resource provider service is not resolved here because it depends on the store
            // info of each CodeGenerationContext.
            _targetService = serviceFactory.GetService<ITargetService>();
            _projectService = serviceFactory.GetService<IProjectService>();
            _alarmService = serviceFactory.GetService<IAlarmService>();
            _loggingService = serviceFactory.GetService<ILoggingService>();
            _recipeService = serviceFactory.GetService<IRecipeService>();
            _resourceProviderFactory = serviceFactory.GetService<IResourceProviderFactory>();
            _languageState = serviceFactory.GetService<IApplicationLanguageState>();
            _appEnvService = serviceFactory.GetService<IAppEnvService>();
        }

        /// <summary>
        /// Set each time GenerateConf runs; every later generator and every MainScreen helper
        /// dereferences it, so none of them may run before GenerateProjectTargetInfo has completed.
        /// </summary>
        private Target TargetInfo { get; set; }

        private static string BelleRoVersion()
        {
            // ConfigurationManager.AppSettings returns null for a missing key, so callers must
            // handle null as well as empty.
            return GetConfigValue("BuildVersion");
        }

        private static string ProductVersion()
        {
            string configVersion = BelleRoVersion();
            if (string.IsNullOrEmpty(configVersion))
            {
                return string.Empty;
            }

            return string.Join(".", configVersion.Split('.').Take(3));
        }

        /// <summary>
        /// Read from the project service on each access, so project.xml always gets the settings
        /// current at generation time.
        /// </summary>
        private ProjectSettings ProjectSettings => _projectService.GetProjectSettings();

        private static string GetConfigValue(string key)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }

        /// <inheritdoc />
        public async Task PrepareProjectTargetDataAsync(CodeGenerationContext codeGenerationContext, System.Threading.CancellationToken cancellation = default)
        {
            // Reports one progress message for the whole step; the individual files are not
            // reported separately.
            codeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_PROJECTINFO"));

            // The "application" subfolder is created if missing but not cleared, so files from
            // earlier runs that are not regenerated here stay in place.
            var outputDir = GetAppGenerationFolderPath(codeGenerationContext.OutputPath);

            // Must come first: it fills TargetInfo, which the security level, data location, image
            // and CSS steps read.
            await GenerateProjectTargetInfo(outputDir).ConfigureAwait(false);
            GenerateSecurityLevelConfig(outputDir);
            // Only this step receives the cancellation token; the other steps run to completion
            // once started.
            await GenerateDataLocations(outputDir, cancellation).ConfigureAwait(false);
            CopyHeaderAndFooterFilesToTempLocation(codeGenerationContext, outputDir);
            GenerateUserCssFile(outputDir);
        }

        private async Task GenerateProjectTargetInfo(string outputDir)
        {
            // The first pass (true) writes the simulation file plus project.xml, the second
            // (false) writes the platform file; both reload the current target.
            await GenerateConf(outputDir, true).ConfigureAwait(false);
            await GenerateConf(outputDir, false).ConfigureAwait(false);
        }

        /// <summary>
        /// The flag selects the variant: true gives a SimulationConf root saved as .simxml with a
        /// Language_Name attribute and also writes project.xml, false gives a PlatformConf root
        /// saved as .dat without them. Every other element is built identically.
        /// </summary>
        private async Task GenerateConf(string outputDir, bool isSkipEnabled)
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement(isSkipEnabled ? "SimulationConf" : "PlatformConf");

            var brandName = GetConfigValue("VendorName");
            var brand = doc.CreateElement("Brand");
            brand.SetAttribute("Name", brandName);
            root.AppendChild(brand);
            var app = doc.CreateElement("Application");
            app.SetAttribute("Name", GetConfigValue("AppName"));
            // The short name depends only on whether the vendor name starts with "Zallanex",
            // ignoring case.
            app.SetAttribute("ShortName", brandName.StartsWith("Zallanex", StringComparison.OrdinalIgnoreCase) ? "Operator Terminal Expert" : "BLUE");
            root.AppendChild(app);
            // The project name is the current project file name without its extension, so a path
            // ending in "Line1.proj" gives "Line1".
            var projectName = Path.GetFileNameWithoutExtension(_appEnvService.CurrentProjectPath);
            var project = doc.CreateElement("Project");
            project.SetAttribute("Name", projectName);
            if (isSkipEnabled)
            {
                project.SetAttribute("Language_Name", _languageState.GetApplicationLanguage());
            }

            root.AppendChild(project);

            // Overwrites TargetInfo on each pass, so it always holds the target fetched by the
            // most recent GenerateConf call.
            TargetInfo = await _targetService.GetCurrentTargetAsync().ConfigureAwait(false);
            var target = doc.CreateElement("Target");
            target.SetAttribute("Name", TargetInfo.Name);
            target.SetAttribute("Product_Name", TargetInfo.TargetDeviceInfo.SeriesName);
            // For that one target type every "**" is removed from the model name, so "AB**12"
            // becomes "AB12"; other types keep the model name unchanged.
            var targetModelName = TargetInfo.TargetDeviceInfo.TargetType == "Kabuto" ? TargetInfo.TargetDeviceInfo.Model.Replace("**", string.Empty) : TargetInfo.TargetDeviceInfo.Model;
            target.SetAttribute("Model_Name", targetModelName);
            target.SetAttribute("Type", "PC");
            target.SetAttribute("Entry_Point", "entrypoint.lua");
            target.SetAttribute("Vendor_Name", brandName);
            target.SetAttribute("Vendor_Url", GetConfigValue("VendorURL"));
            root.AppendChild(target);
            var device = doc.CreateElement("RAOI");
            // "True" only when the target holds a boolean SecureConnect.Enable set to true; see
            // GetConnectEnable.
            device.SetAttribute("Enabled", GetConnectEnable());
            root.AppendChild(device);
            var cdSRT = doc.CreateElement("CDSRT");
            cdSRT.SetAttribute("Enabled", "False");
            root.AppendChild(cdSRT);
            var splashScreen = doc.CreateElement("SplashScreen");
            splashScreen.SetAttribute("Image", "SplashScreen.png");
            splashScreen.SetAttribute("BgColor", "ffffffff");
            root.AppendChild(splashScreen);

            var mainScreen = doc.CreateElement("MainScreen");
            // BootMode is evaluated again inside Width, Height, DisplayPosition, PosX and PosY, so
            // all of these attributes agree on full screen versus window mode.
            mainScreen.SetAttribute("SelectedBootingMode", BootMode());
            mainScreen.SetAttribute("Width", Width());
            mainScreen.SetAttribute("Height", Height());
            mainScreen.SetAttribute("Rotation", Rotation());
            mainScreen.SetAttribute("XPos", PosX());
            mainScreen.SetAttribute("YPos", PosY());
            mainScreen.SetAttribute("SelectedPosition", DisplayPosition());
            // Resolution is always written empty; Width and Height carry the actual size.
            mainScreen.SetAttribute("Resolution", string.Empty);
            var screens = doc.CreateElement("Screens");
            screens.AppendChild(mainScreen);
            root.AppendChild(screens);

            doc.AppendChild(root);
            var filePath = Path.Combine(outputDir, isSkipEnabled ? "Project1.Target1.simxml" : "Project1.Target1.dat");
            // XmlDocument.Save overwrites any existing file of the same name.
            doc.Save(filePath);
            if (isSkipEnabled)
            {
                // The template fills {0} with the runtime project id and {1} with the current
                // local time; with InvariantCulture the date is written as month/day/year followed
                // by a 24-hour time.
                File.WriteAllText(Path.Combine(outputDir, "project.xml"), string.Format(CultureInfo.InvariantCulture, ProjectInformationTemplate.ToString(), ProjectSettings.RuntimeProjectId.ToString(), DateTime.UtcNow.ToLocalTime()));
            }
        }

        private void GenerateSecurityLevelConfig(string outputPath)
        {
            // This initial value is written only when either flag check fails. When both flags are
            // true, TryGetValue must assign its out parameter, so the value it yields replaces
            // this one even if the lookup fails.
            int securityLevel = -69;
            // Both Transfer.SecuritySetting and SecuritySettings.Enable must exist as booleans and
            // be true; the && chain stops at the first failed lookup or false value.
            if (TargetInfo.TryGetValue<bool>("Transfer.SecuritySetting", out var transferSecuritySetting) && transferSecuritySetting &&
                TargetInfo.TryGetValue<bool>("SecuritySettings.Enable", out var securityEnabled) && securityEnabled)
            {
                TargetInfo.TryGetValue<int>("Transfer.SecurityLevel", out securityLevel);
            }

            // With a level of 3 the file reads "[General]" followed by "level=3", each line ending
            // in Environment.NewLine.
            File.WriteAllText(Path.Combine(outputPath, "level.conf"), string.Format(CultureInfo.InvariantCulture, SecurityLevelConfigTemplate.ToString(), securityLevel));
        }

        private async Task GenerateDataLocations(string outputPath, System.Threading.CancellationToken cancellation = default)
        {
            // Checked once up front; the token is also passed to each of the four service queries
            // below, which may stop the generation partway through.
            cancellation.ThrowIfCancellationRequested();

            XmlDocument doc = new XmlDocument();
            var target = doc.CreateElement("Target");

            var tagProperty = doc.CreateElement("Property");
            var typeAttribute = doc.CreateAttribute("ID");
            typeAttribute.Value = "DataLocations";
            tagProperty.Attributes.Append(typeAttribute);

            var allAlarm = await _alarmService.GetAllAlarmAsync(cancellation).ConfigureAwait(false);

            var operationLog = await _alarmService.GetOperationLogAsync(cancellation).ConfigureAwait(false);

            var allDataLogging = await _loggingService.GetAllLoggingAsync(cancellation).ConfigureAwait(false);

            // Only the first RecipeControl is used, and First throws if the filter returns none,
            // so a project must hold at least one recipe control.
            var recipe = (await _recipeService.GetByFilterAsync<RecipeControl>(cancellationToken: cancellation).ToListAsync(cancellation).ConfigureAwait(false)).First();

            var dataLocationsParent = doc.CreateElement("DataLocations");
            allAlarm.TryGetValue<DataLocation>("DataLocation", out var alarmDataLocation);
            // Computed from the location before the encryption flag is adjusted; only SDCard and
            // USBStorage give a folder, see GetDataLocation.
            var objAlarm = GetDataLocation(alarmDataLocation);
            allAlarm.TryGetValue<bool>("EncryptDatabase", out var isAlarmEncrypted);
            // Encryption is only reported for locations other than Internal; an Internal database is
            // always written with Encryption False, even if the setting is on.
            isAlarmEncrypted = isAlarmEncrypted && alarmDataLocation != DataLocation.Internal;
            operationLog.TryGetValue<DataLocation>("DataLocation", out var operationLogDataLocation);
            var objOperationLog = GetDataLocation(operationLogDataLocation);
            operationLog.TryGetValue<bool>("EncryptDatabase", out var isOperationLogEncrypted);
            isOperationLogEncrypted = isOperationLogEncrypted && operationLogDataLocation != DataLocation.Internal;
            allDataLogging.TryGetValue<DataLocation>("DataLocation", out var dataLoggingDataLocation);
            var objDataLogging = GetDataLocation(dataLoggingDataLocation);
            allDataLogging.TryGetValue<bool>("EncryptDatabase", out var isDataLoggingEncrypted);
            isDataLoggingEncrypted = isDataLoggingEncrypted && dataLoggingDataLocation != DataLocation.Internal;
            recipe.TryGetValue<DataLocation>("DataLocation", out var recipeControlDataLocation);
            var objRecipe = GetDataLocation(recipeControlDataLocation);
            recipe.TryGetValue<bool>("EncryptDatabase", out var isRecipeEncrypted);
            isRecipeEncrypted = isRecipeEncrypted && recipeControlDataLocation != DataLocation.Internal;
            // AlarmDB and AlarmDefinitionDB get the same alarm location, folder and encryption
            // flag, because both come from the single alarm settings object.
            dataLocationsParent.AppendChild(CreateDataLocationValue(doc, "AlarmDB", alarmDataLocation, objAlarm, isAlarmEncrypted));
            dataLocationsParent.AppendChild(CreateDataLocationValue(doc, "AlarmDefinitionDB", alarmDataLocation, objAlarm, isAlarmEncrypted));
            dataLocationsParent.AppendChild(CreateDataLocationValue(doc, "DataLoggingDB", dataLoggingDataLocation, objDataLogging, isDataLoggingEncrypted));
            dataLocationsParent.AppendChild(CreateDataLocationValue(doc, "OperationLogDB", operationLogDataLocation, objOperationLog, isOperationLogEncrypted));
            dataLocationsParent.AppendChild(CreateDataLocationValue(doc, "RecipeDB", recipeControlDataLocation, objRecipe, isRecipeEncrypted));

            DataLocation dataLocation = DataLocation.Internal;
            // When the target has no IME location property, the IME entry falls back to Internal,
            // which gives an empty folder.
            if (TargetInfo.GetProperty("IMEUsedProject.DataLocation") != null)
            {
                // The stored value is cast straight to DataLocation, so the property must hold a
                // value that unboxes to that enum.
                dataLocation = (DataLocation)TargetInfo.GetValue("IMEUsedProject.DataLocation");
            }

            var objImeLocation = GetDataLocation(dataLocation);
            // The IME entry always reports Encryption False, whatever its location.
            dataLocationsParent.AppendChild(CreateDataLocationValue(doc, "IME", dataLocation, objImeLocation, false));

            tagProperty.AppendChild(dataLocationsParent);

            target.AppendChild(tagProperty);
            doc.AppendChild(target);
            // The result has a Target root holding one Property with ID "DataLocations", which
            // contains six DataLocation entries in the order AlarmDB, AlarmDefinitionDB,
            // DataLoggingDB, OperationLogDB, RecipeDB, IME.
            doc.Save(Path.Combine(outputPath, "Project1.DataLocation.dat"));
        }

        /// <summary>
        /// Each entry holds four Property elements in a fixed order, Name, Device, Location and
        /// Encryption, each identified by its ID attribute with the value as text content.
        /// </summary>
        private static XmlElement CreateDataLocationValue(XmlDocument doc, string name, DataLocation dataLocation, object path, bool encryption)
        {
            XmlElement dataLocationType = doc.CreateElement("DataLocation");

            XmlElement propertyName = doc.CreateElement("Property");
            XmlAttribute nameAttribute = doc.CreateAttribute("ID");
            nameAttribute.Value = "Name";
            propertyName.Attributes.Append(nameAttribute);
            XmlText valueName = doc.CreateTextNode(name);
            propertyName.AppendChild(valueName);
            dataLocationType.AppendChild(propertyName);

            XmlElement propertyDevice = doc.CreateElement("Property");
            XmlAttribute deviceAttribute = doc.CreateAttribute("ID");
            deviceAttribute.Value = "Device";
            propertyDevice.Attributes.Append(deviceAttribute);
            // Convert.ToString on an enum gives its member name, so the text reads for example
            // "SDCard" or "Internal".
            XmlText valueDevice = doc.CreateTextNode(Convert.ToString(dataLocation, CultureInfo.InvariantCulture));
            propertyDevice.AppendChild(valueDevice);
            dataLocationType.AppendChild(propertyDevice);

            XmlElement propertyLocation = doc.CreateElement("Property");
            XmlAttribute locationAttribute = doc.CreateAttribute("ID");
            locationAttribute.Value = "Location";
            propertyLocation.Attributes.Append(locationAttribute);
            // Convert.ToString turns null into an empty string, so a null folder and an empty
            // folder both take the else branch.
            if (!string.IsNullOrEmpty(Convert.ToString(path, CultureInfo.InvariantCulture)))
            {
                XmlText valueLocationValue = doc.CreateTextNode(Convert.ToString(path, CultureInfo.InvariantCulture));
                propertyLocation.AppendChild(valueLocationValue);
            }
            else
            {
                // An empty location is written as a single space, so the Location element always
                // has text content.
                XmlText valueLocationValue = doc.CreateTextNode(" ");
                propertyLocation.AppendChild(valueLocationValue);
            }

            dataLocationType.AppendChild(propertyLocation);

            XmlElement propertyEncryption = doc.CreateElement("Property");
            XmlAttribute encryptionAttribute = doc.CreateAttribute("ID");
            encryptionAttribute.Value = "Encryption";
            propertyEncryption.Attributes.Append(encryptionAttribute);
            // Booleans become "True" or "False" under the invariant culture.
            XmlText valueEncryption = doc.CreateTextNode(Convert.ToString(encryption, CultureInfo.InvariantCulture));
            propertyEncryption.AppendChild(valueEncryption);
            dataLocationType.AppendChild(propertyEncryption);

            return dataLocationType;
        }

        /// <summary>
        /// Only SDCard and USBStorage map to a configured destination folder; every other
        /// location yields an empty string.
        /// </summary>
        private object GetDataLocation(DataLocation dataLocation)
        {
            // The returned object is whatever the target holds for the destination folder
            // property; CreateDataLocationValue converts it to text.
            switch (dataLocation)
            {
                case DataLocation.SDCard:
                    return TargetInfo.GetValue("Preferences.DestinationFolderSDCard");
                case DataLocation.USBStorage:
                    return TargetInfo.GetValue("Preferences.DestinationFolderUSBStorage");
                default:
                    return string.Empty;
            }
        }

        private void CopyHeaderAndFooterFilesToTempLocation(CodeGenerationContext context, string outputPath)
        {
            // The folder is deleted and recreated so that an image from an earlier run does not
            // remain when its property is no longer a packaged resource.
            string defaultFolderPath = Path.Combine(outputPath, "webviewer/imgs");
            PathUtils.DeleteDirectoryIfExists(defaultFolderPath);
            Directory.CreateDirectory(defaultFolderPath);

            // Must be set before the two copies below, which use this provider.
            _resourceProviderService = _resourceProviderFactory.GetProvider(context.StoreInfo);

            // The destination names header01.png and footer01.png must match the paths
            // AppendWebGuiData writes into user.css.
            CopyImageToTempLocation(defaultFolderPath, "WebFunction.WebViewer.PageSettings.HeaderPicture", "header01.png");
            CopyImageToTempLocation(defaultFolderPath, "WebFunction.WebViewer.PageSettings.FooterPicture", "footer01.png");
        }

        private void CopyImageToTempLocation(string imageFolderPath, string propertyName, string imageFileName)
        {
            // Only packaged resources are copied; any other value, including null, leaves no image
            // file in the folder.
            if (TargetInfo.GetValue(propertyName) is ResourceValue resourceValue)
            {
                if (resourceValue.Type == ResourceType.Packaged)
                {
                    _resourceProviderService.CopyFile(resourceValue, Path.Combine(imageFolderPath, imageFileName));
                }
            }
        }

        private void GenerateUserCssFile(string outputPath)
        {
            // Recreated on each run like the image folder, so user.css is always freshly written.
            var cssFolder = Path.Combine(outputPath, "webviewer/css");
            PathUtils.DeleteDirectoryIfExists(cssFolder);
            Directory.CreateDirectory(cssFolder);

            var style = new StringBuilder();
            // All variables are declared inside one :root block; a property that AppendWebGuiData
            // cannot map adds no line, so the block may hold fewer than ten variables.
            style.Append(":root {\n");
            AppendWebGuiData(style, "WebFunction.WebViewer.Theme.MainColors.Primary", "primary");
            AppendWebGuiData(style, "WebFunction.WebViewer.Theme.MainColors.PrimaryVariant", "primaryVariant");
            AppendWebGuiData(style, "WebFunction.WebViewer.Theme.MainColors.Secondary", "secondary");
            AppendWebGuiData(style, "WebFunction.WebViewer.Theme.MainColors.SecondaryVariant", "secondaryVariant");
            AppendWebGuiData(style, "WebFunction.WebViewer.Theme.FunctionalColors.Error", "error");
            AppendWebGuiData(style, "WebFunction.WebViewer.Theme.FunctionalColors.Text", "text");
            AppendWebGuiData(style, "WebFunction.WebViewer.PageSettings.HeaderPicture", "headerImageUrl");
            AppendWebGuiData(style, "WebFunction.WebViewer.PageSettings.HeaderPictureVisibility", "headerImageVisibility");
            AppendWebGuiData(style, "WebFunction.WebViewer.PageSettings.FooterPicture", "footerImageUrl");
            AppendWebGuiData(style, "WebFunction.WebViewer.PageSettings.FooterPictureVisibility", "footerImageVisibility");
            style.Append("}");

            File.WriteAllText(Path.Combine(cssFolder, "user.css"), style.ToString());
        }

        private void AppendWebGuiData(StringBuilder str, string propertyName, string keyValue)
        {
            // The runtime type of the value decides the CSS line; the cases are checked top to
            // bottom and the first match wins.
            var value = TargetInfo.GetValue(propertyName);

            switch (value)
            {
                case IStructProperty propertyCollection:
                    var defaultColor = propertyCollection.GetValueOrDefault<int>("Value");
                    // The integer colour is written as at least six upper-case hex digits:
                    // 0x1E90FF gives "--primary: #1E90FF;" and 255 gives "#0000FF"; values above
                    // 0xFFFFFF produce more digits.
                    str.Append($"--{keyValue}: #{defaultColor.ToString("X6", CultureInfo.InvariantCulture)};\n");
                    break;
                // Any string value or packaged resource for a picture maps to the fixed file names
                // used by CopyHeaderAndFooterFilesToTempLocation; the value itself is not written.
                case ResourceValue resourceValue when resourceValue.Type == ResourceType.Packaged:
                case string _:
                    if (propertyName.Contains("HeaderPicture"))
                    {
                        str.Append($"--{keyValue}: \"/imgs/header01.png\";\n");
                    }
                    else
                    {
                        str.Append($"--{keyValue}: \"/imgs/footer01.png\";\n");
                    }

                    break;
                // Visibility flags become the CSS keywords, so true gives
                // "--headerImageVisibility: visible;".
                case bool visibility:
                    string visibilityState = visibility ? "visible" : "hidden";
                    str.Append($"--{keyValue}: {visibilityState};\n");
                    break;
                // Null, non-packaged resources and any other type add nothing to the CSS.
                default:
                    return;
            }
        }

        private static string GetAppGenerationFolderPath(string applicationTempPath)
        {
            // For an output path "C:\out" the folder is "C:\out\application"; it is created when
            // missing and returned either way.
            var path = Path.Combine(applicationTempPath, "application");
            PathUtils.CreateDirectoryIfNotExists(path);

            return path;
        }

        private string GetConnectEnable()
        {
            // Any non-boolean result, including null when the property is absent, counts as
            // disabled.
            var value = TargetInfo.GetValue("SecureConnect.Enable");
            bool isEnable;
            if (value is bool)
            {
                isEnable = (bool)value;
            }
            else
            {
                return "False";
            }

            if (isEnable == false)
            {
                return "False";
            }

            return "True";
        }

        private string BootMode()
        {
            // A target without a WindowSettings collection always boots full screen.
            if (!(TargetInfo.GetValue("WindowSettings") is IPropertyCollection))
            {
                return "FullScreen";
            }

            // Window mode is considered only for the two general PC models listed here; every
            // other model is full screen.
            bool isSupportWindowMode = TargetInfo.Model is "GENERAL_PC_PELTETRO" or "GENERAL_PC_ZALLANEX";
            if (!isSupportWindowMode)
            {
                return "FullScreen";
            }

            var value = TargetInfo.GetValue("WindowSettings.BootingMode");
            // A missing booting mode or any value other than WindowMode gives full screen; a
            // non-null value must unbox to int.
            if (value == null || (int)value != (int)EnumConversion.EnumViewBootingMode.WindowMode)
            {
                return "FullScreen";
            }

            return "WindowMode";
        }

        private string DisplayPosition()
        {
            // In full screen the position is always "Center", whatever
            // WindowSettings.DisplayPosition holds.
            if (!(TargetInfo.GetValue("WindowSettings") is IPropertyCollection) || BootMode() == "FullScreen")
            {
                return "Center";
            }

            // The stored position must unbox to int: 0 gives "Center", 1 "LeftTop", 2
            // "PreviousPosition", 3 "Custom", and any other code "Center".
            var value = (int)TargetInfo.GetValue("WindowSettings.DisplayPosition");
            var position = value switch
            {
                CenterPosition => "Center",
                LeftTopPosition => "LeftTop",
                PreviousPosition => "PreviousPosition",
                CustomPosition => "Custom",
                _ => "Center",
            };

            return position;
        }

        private string Height()
        {
            // In full screen the height is the device's vertical resolution, so a 1280x800 device
            // gives "800"; window mode uses the configured window height instead.
            if (!(TargetInfo.GetValue("WindowSettings") is IPropertyCollection) || BootMode() == "FullScreen")
            {
                return TargetInfo.TargetDeviceInfo.Resolution.ResolutionY.ToString(CultureInfo.InvariantCulture);
            }

            return PrimitiveValueConverter.ConvertToString(TargetInfo.GetValue("WindowSettings.WindowHeight"));
        }

        private string Width()
        {
            // In full screen the width is the device's horizontal resolution, so a 1280x800 device
            // gives "1280"; window mode uses the configured window width instead.
            if (!(TargetInfo.GetValue("WindowSettings") is IPropertyCollection) || BootMode() == "FullScreen")
            {
                return TargetInfo.TargetDeviceInfo.Resolution.ResolutionX.ToString(CultureInfo.InvariantCulture);
            }

            return PrimitiveValueConverter.ConvertToString(TargetInfo.GetValue("WindowSettings.WindowWidth"));
        }

        private string PosX()
        {
            // Coordinates are written only for the Custom position, which itself requires window
            // mode; otherwise XPos stays an empty attribute.
            if (!(TargetInfo.GetValue("WindowSettings") is IPropertyCollection) || DisplayPosition() != "Custom")
            {
                return string.Empty;
            }

            return PrimitiveValueConverter.ConvertToString(TargetInfo.GetValue("WindowSettings.Xposition"));
        }

        private string PosY()
        {
            // As with PosX, YPos is filled only for the Custom position and is empty otherwise.
            if (!(TargetInfo.GetValue("WindowSettings") is IPropertyCollection) || DisplayPosition() != "Custom")
            {
                return string.Empty;
            }

            return PrimitiveValueConverter.ConvertToString(TargetInfo.GetValue("WindowSettings.Yposition"));
        }

        private string Rotation()
        {
            // Landscape screens are never rotated.
            if (!TargetInfo.TargetDeviceInfo.Resolution.IsPortrait)
            {
                return SplashDirectionHorizontal;
            }

            // A portrait screen on an Ipc type (ignoring case) or a Windows OS is still written as
            // horizontal.
            if (string.Equals(TargetInfo.TargetDeviceInfo.TargetType, Ipc, StringComparison.OrdinalIgnoreCase) ||
                TargetInfo.TargetDeviceInfo.TargetOS == TargetOsWindows)
            {
                return SplashDirectionHorizontal;
            }

            // Other portrait targets rotate clockwise to "90", and only the Puppy type (ignoring
            // case) rotates counterclockwise to "270".
            if (!string.Equals(TargetInfo.TargetDeviceInfo.TargetType, Puppy, StringComparison.OrdinalIgnoreCase))
            {
                return SplashDirectionVerticalClockwise;
            }

            return SplashDirectionVerticalCounterclockwise;
        }

        /// <summary>
        /// Both templates are built once at type initialisation, so the bellero and product
        /// versions are read from app settings only then. Only {0} (runtime project id) and {1}
        /// (build date) are filled per call.
        /// </summary>
        private static readonly StringBuilder ProjectInformationTemplate = new StringBuilder()
            .AppendLine("<Project>")
            .AppendLine("\t<Identification>{0}</Identification>")
            .AppendLine("\t<BuildDate>{1}</BuildDate>")
            .AppendLine("\t<Version>0</Version>")
            .AppendLine($"\t<BTVersion>{BelleRoVersion()}</BTVersion>")
            .AppendLine($"\t<ProductVersion>{ProductVersion()}</ProductVersion>")
            .AppendLine("</Project>");

        /// <summary>
        /// Built once at type initialisation; GenerateSecurityLevelConfig fills {0} with the level
        /// on each call.
        /// </summary>
        private static readonly StringBuilder SecurityLevelConfigTemplate = new StringBuilder()
            .AppendLine("[General]")
            .AppendLine("level={0}");
    }
}
