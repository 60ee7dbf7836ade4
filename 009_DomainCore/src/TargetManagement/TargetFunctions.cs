/*
 * Implements the named functions that the property system calls through the Function attribute to
 * validate target settings and to list allowed enum options. Each function takes a
 * FunctionParameter carrying the property values, the property being validated, extra arguments
 * and a validation context. Validators return an ErrorInfo with a message key and level, or null
 * when the value passes. Option getters return enum value names, filtered by what the current
 * target device reports for SD card, USB and local storage. Most methods get their services from
 * the context's service factory, and the class keeps no state between calls beyond constants and a
 * read-only list.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.UserManagement;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Bellero.Shared.Helpers;

namespace Domain.Core.TargetManagement
{
    [CustomFunctionProvider(false)]
    public class TargetFunctions
    {
        /// <summary>
        /// Keys into PropertyValues for the runtime model and series; ValidateRuntimeSeries and the
        /// transfer type filter read the series through the RuntimeSeries key.
        /// </summary>
        private const string RuntimeModel = "TargetInfo.RuntimeModel";

        private const string RuntimeSeries = "TargetInfo.RuntimeSeries";

        /// <summary>
        /// Enum value names the storage filters and validators match by exact string against
        /// EnumValueDefinition.Name, so they must agree with the enum definitions.
        /// </summary>
        private const string UsbStorage = "USBStorage";

        private const string SdCard = "SDCard";

        private const string LocalStorage = "LocalStorage";

        /// <summary>
        /// Default limit for ValidateStringSize, counted in UTF-8 bytes rather than characters,
        /// used for every property except the slogan.
        /// </summary>
        private const int NodeNameMaxLength = 32;

        private const int SloganMaxLength = 512;

        /// <summary>
        /// Upper bound checked separately against each of the two numbers GetImageResolution
        /// returns; a value equal to the limit still passes.
        /// </summary>
        private const int MaxImageResolutionLimit = 3000;

        private const string SecurityLevelForBrowsePropertyName = "SecurityLevelForBrowse";

        private const string SecurityLevelForReadPropertyName = "SecurityLevelForRead";

        private const string SecurityLevelForReadWritePropertyName = "SecurityLevelForReadWrite";

        private const string ErrorMessageGreaterThan = "ERROR_MESSAGE_GREATERTHAN";

        private const string TargetInfo = "TargetInfo";
        /// <summary>
        /// Security policy names compared against the third dot-separated segment of a validated
        /// property name; enabling any of these produces a warning, not an error.
        /// </summary>
        private static readonly IReadOnlyList<string> OldSecurityPolicies = new List<string>
        {
            "NoSecurity",
            "Basic128Rsa15Sign",
            "Basic128Rsa15SignAndEncrypt",
            "Basic256Sign",
            "Basic256SignAndEncrypt",
            "Basic256Sha256Sign",
            "Basic256Sha256SignAndEncrypt"
        };

        /// <summary>
        /// Gets the data drives that are supported at runtime.
        /// </summary>
        /// <param name="props">The object properties, contains all the information related to runtime memory.</param>
        /// <returns>The configured data drives.</returns>
        [Function("TargetFunctions", "GetAllowedDataDriveInRuntime")]
        public static async Task<object> GetAllowedDataDriveInRuntimeAsync(FunctionParameter props)
        {
            // Unlike the data location getters, this one needs no enum definition; it builds the
            // list by hand.
            Check.Argument.IsNotNull(props, nameof(props));
            var target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);
            // "Internal" is always offered, and the external drives are appended in a fixed order:
            // SD card first, then USB.
            var enumValue = new List<string>
            {
                "Internal"
            };

            if (target.TargetDeviceInfo.IsSdCardSupported())
            {
                enumValue.Add(SdCard);
            }

            if (target.TargetDeviceInfo.IsUsbSupported())
            {
                enumValue.Add(UsbStorage);
            }

            return enumValue;
        }

        /// <summary>
        /// Gets allowed data location implementation.
        /// </summary>
        /// <param name="props">The object properties.</param>
        /// <returns>Configured data location for project.</returns>
        [Function("TargetFunctions", "GetAllowedTargetDataLocation")]
        public static async Task<object> GetAllowedTargetDataLocationAsync(FunctionParameter props)
        {
            // Reads the enum type of the fixed data location property and filters its values by
            // device support.
            return await GetAllowedDataEnumAsync(props, "IMEUsedProject.DataLocation").ConfigureAwait(false);
        }

        /// <summary>
        /// Throws when the named property is absent from PropertyValues, so callers must only pass
        /// property names that are present there.
        /// </summary>
        private static async Task<object> GetAllowedDataEnumAsync(FunctionParameter props, string propertyName)
        {
            if (!props.PropertyValues.TryGetValue(propertyName, out PropertyInfo dataLocationPropertyInfo))
            {
                throw new InvalidOperationException("DataLocation cannot be found");
            }

            var target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);

            // Support flags are evaluated once here and captured by the lambdas, so the deferred
            // query below does not query the device again when it is enumerated.
            var isSdCardSupported = target.TargetDeviceInfo.IsSdCardSupported();
            var isUsbSupported = target.TargetDeviceInfo.IsUsbSupported();
            var enumDefinition = PropertyHelper.EnumDefinitionStore.GetEnumDefinition(dataLocationPropertyInfo.Type);
            // The query is lazy; it runs when the caller enumerates the result. An option passes
            // only if neither IsSupported call rejects it. For example, "USBStorage" on a device
            // without USB fails the first test, while "Internal" passes both tests.
            var enumValues = enumDefinition.ValueDefinitions
                .Where(option => IsSupported(option, UsbStorage, () => isUsbSupported) && IsSupported(option, SdCard, () => isSdCardSupported))
                .Select(o =>
                {
                    return o.Name;
                });

            return enumValues;
        }

        /// <summary>
        /// Validates that all RuntimeSeries and RuntimeModel are valid.
        /// </summary>
        /// <param name="props">The object properties.</param>
        /// <returns>Error if RuntimeSeries or RuntimeModel combination is wrong.</returns>
        [Function("TargetFunctions", "ValidateRuntimeSeries")]
        public static object ValidateRuntimeSeries(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));

            // The indexer throws when one of these three keys is missing, so all three must be
            // present in PropertyValues.
            var runtimeModel = props.PropertyValues[RuntimeModel];
            var runtimeSeries = props.PropertyValues[RuntimeSeries];
            var targetType = props.PropertyValues["TargetInfo.TargetType"];
            var targetLicenseValidator = props.ValidationContext.ServiceFactory.GetService<ITargetLicenseValidator>();

            // Checks run in a fixed order and the first failure is returned. Series and model
            // support comes first, then the license, then the informational series notice. A
            // service that is not registered skips its check.
            var supportedTargetProvider = props.ValidationContext.ServiceFactory.GetService<ISupportedTargetProvider>();
            if (supportedTargetProvider != null)
            {
                var isValid = supportedTargetProvider.CanSupportModel(Convert.ToString(runtimeSeries.Value, CultureInfo.InvariantCulture), Convert.ToString(runtimeModel.Value, CultureInfo.InvariantCulture));
                if (!isValid)
                {
                    return
                        new ErrorInfo
                        {
                            PropertyFullName = TargetInfo,
                            ErrorMessageKey = "BUILD_ERROR_MESSAGE_TARGET_NOT_SUPPORTED",
                            ErrorLevel = ErrorLevel.Error,
                        };
                }
            }

            if (targetLicenseValidator != null)
            {
                // The license check looks at the target type, but the error message parameter is
                // the runtime model value.
                var isValid = targetLicenseValidator.IsValid(Convert.ToString(targetType.Value, CultureInfo.InvariantCulture));
                if (!isValid)
                {
                    return
                        new ErrorInfo
                        {
                            PropertyFullName = TargetInfo,
                            ErrorMessageKey = "ERROR_PROPERTY_NOTAVALIABLE",
                            ErrorLevel = ErrorLevel.Error,
                            Metadata = new Dictionary<string, object>
                            {
                                { "Parameters", Convert.ToString(runtimeModel.Value, CultureInfo.InvariantCulture) }
                            }
                        };
                }
            }

            // An exact, case-sensitive match on the series gives an Information-level result
            // rather than an error, so the value is still accepted.
            var targetSeries = Convert.ToString(runtimeSeries.Value, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(targetSeries) && targetSeries.Equals("IPC/PC/AT", StringComparison.Ordinal))
            {
                return new ErrorInfo
                {
                    PropertyFullName = TargetInfo,
                    ErrorMessageKey = "WARNING_MESSAGE_IPC_NOT_SUPPORTED",
                    ErrorLevel = ErrorLevel.Information
                };
            }

            return null;
        }

        /// <summary>
        /// Validates the string size.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the string size is wrong.</returns>
        [Function("TargetFunctions", "ValidateStringSize")]
        public static object ValidateStringSize(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            var nodeNameInfo = props.PropertyValues[propertyFullName];

            // Bytes are counted because a name with multibyte characters can exceed the limit
            // while having fewer characters. For example, 12 two-byte characters plus 9 ASCII
            // characters is 33 bytes and fails the 32 limit, even though it is only 21 characters.
            // A null value counts as zero bytes.
            int byteCount = Encoding.UTF8.GetByteCount(Convert.ToString(nodeNameInfo.Value, CultureInfo.InvariantCulture) ?? string.Empty);

            if (byteCount > GetMaxLengthValueForName(propertyFullName))
            {
                // The Parameters entry is a two-element array: a lower bound of 0 and the byte
                // limit for this property.
                return
                    new ErrorInfo()
                    {
                        PropertyFullName = propertyFullName,
                        ErrorMessageKey = "ERROR_INVALID_STRING_LENGTH",
                        ErrorLevel = ErrorLevel.Error,
                        Metadata = new Dictionary<string, object>
                        {
                            {"Parameters", new[] { 0, GetMaxLengthValueForName(propertyFullName) } },
                        }
                    };
            }

            return null;
        }

        /// <summary>
        /// Only the exact slogan property path gets the 512 limit; any other name falls back to 32.
        /// </summary>
        private static int GetMaxLengthValueForName(string propertyFullName) => propertyFullName switch
        {
            "WebFunction.WebViewer.PageSettings.Slogan" => SloganMaxLength,
            _ => NodeNameMaxLength
        };

        /// <summary>
        /// Validates Ethernet download select.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Information message if Ethernet download is enabled.</returns>
        [Function("TargetFunctions", "ValidateEnableEthernetDownload")]
        public static object ValidateEnableEthernetDownload(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            var selectedValue = props.PropertyValues[propertyFullName];
            var appEnv = props.ValidationContext.ServiceFactory.GetService<IAppEnvService>();
            // The value must convert to a boolean. Only an enabled setting produces a message, and
            // it is Information-level; the IsPelteTro flag of the app environment picks between
            // the two message keys.
            if (Convert.ToBoolean(selectedValue.Value, CultureInfo.InvariantCulture))
            {
                return
                    new ErrorInfo()
                    {
                        PropertyFullName = propertyFullName,
                        ErrorMessageKey = appEnv.IsPelteTro ? "MSG_ENABLE_ETHERNET" : "MSG_ENABLE_ETHERNET_BRAND",
                        ErrorLevel = ErrorLevel.Information,
                    };
            }

            return null;
        }

        /// <summary>
        /// Checks whether the license is not an express license.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>False if the license is express; otherwise true.</returns>
        [Function("TargetFunctions", "IsProfessionalLicense")]
        public static object IsProfessionalLicense(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));
            var targetLicenseValidator = props.ValidationContext.ServiceFactory.GetService<ITargetLicenseValidator>();
            // With no license validator registered, the license counts as professional and true is
            // returned; it is false only when a validator exists and reports express.
            return !(targetLicenseValidator?.IsExpress() ?? false);
        }

        [Function("TargetFunctions", "GetResolutionX")]
        public static object GetResolutionX(FunctionParameter props)
        {
            // A missing resolution property gives null instead of throwing, so callers must handle
            // a null result.
            if (!props.PropertyValues.TryGetValue("TargetInfo.ResolutionX", out PropertyInfo resolutionXProperty))
            {
                return null;
            }

            return resolutionXProperty.Value;
        }

        [Function("TargetFunctions", "GetResolutionY")]
        public static object GetResolutionY(FunctionParameter props)
        {
            if (!props.PropertyValues.TryGetValue("TargetInfo.ResolutionY", out PropertyInfo resolutionYProperty))
            {
                return null;
            }

            return resolutionYProperty.Value;
        }

        /// <summary>
        /// Validates if Subnetmask is valid or not.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the Subnetmask is invalid.</returns>
        [Function("GeneralFunctions", "IsSubnetMaskContiguous")]
        public static object IsSubnetMaskContiguous(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            var ipAddressInfo = props.PropertyValues[propertyFullName];

            string subnetMask = Convert.ToString(ipAddressInfo.Value, CultureInfo.InvariantCulture)?.Replace(" ", string.Empty);
            var (isContiguous, isInvalidFormat) = SubnetMaskValidator.IsSubnetMaskContiguous(subnetMask);

            // A null mask never produces an error even if the validator reports it non-contiguous.
            // When the validator flags a format problem, the Contiguous message key is chosen;
            // otherwise the plain subnet mask key is used.
            if (subnetMask is not null && !isContiguous)
            {
                return
                    new ErrorInfo
                    {
                        PropertyFullName = propertyFullName,
                        ErrorMessageKey = isInvalidFormat ? "ERROR_INVALID_SubnetMask_Contiguous_IPADDRESS" : "ERROR_INVALID_SubnetMask_IPADDRESS",
                        ErrorLevel = ErrorLevel.Error,
                    };
            }

            return null;
        }

        /// <summary>
        /// Validates if uses IP address already exist.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the IP address is already used by a device.</returns>
        [Function("DriverFunctions", "IPAddressDoesNotExist")]
        public static async Task<object> IpAddressDoesNotExist(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            var ipAddressProperty = props.PropertyValues[propertyFullName];

            // The current value is looked up in the set of addresses that the driver service
            // reports for this store. A match means another device already uses the address, which
            // is reported as an error.
            if ((await GetDeviceIpAddress(props).ConfigureAwait(false)).Contains(ipAddressProperty.Value))
            {
                return new ErrorInfo { PropertyFullName = propertyFullName, ErrorMessageKey = "ERROR_INVALID_IPADDRESS", ErrorLevel = ErrorLevel.Error };
            }

            return null;
        }

        /// <summary>
        /// Validates if target IP address is valid.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the uses IP is invalid.</returns>
        [Function("TargetFunctions", "IsTargetIpAddressValid")]
        public static object IsTargetIpAddressValid(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            var ipAddressProperty = props.PropertyValues[propertyFullName];

            // The raw property value goes straight to IpAddressHelper; any value it rejects gives
            // the same ERROR_INVALID_IPADDRESS key that the duplicate check uses.
            if (!IpAddressHelper.IsAddressValid(ipAddressProperty.Value))
            {
                return new ErrorInfo { PropertyFullName = propertyFullName, ErrorMessageKey = "ERROR_INVALID_IPADDRESS", ErrorLevel = ErrorLevel.Error };
            }

            return null;
        }

        private static Task<ISet<string>> GetDeviceIpAddress(FunctionParameter props)
        {
            // The driver service is resolved for the context's StoreInfo, so only addresses from
            // that store are compared.
            var driverService = props.ValidationContext.ServiceFactory.GetService<IDriverService>(props.ValidationContext.StoreInfo);
            return driverService.GetAllIpAddressAsync();
        }

        /// <summary>
        /// Validates Image resolution.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if resolution is incorrect.</returns>
        [Function("TargetFunctions", "ValidateImageResolution")]
        public static object ValidateImageResolution(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            // A value that is not a ResourceValue, including null, means no image is assigned, and
            // validation passes.
            var resourceValue = props.PropertyValues[propertyFullName].Value as ResourceValue;
            if (resourceValue == null)
            {
                return null;
            }

            var imageValidator = props.ValidationContext.ServiceFactory.GetService<IImageValidator>();
            var resourceProvider = props.ValidationContext.ServiceFactory.GetService<IResourceProviderFactory>().GetProvider(props.ValidationContext.StoreInfo);
            string fileName = resourceProvider.GetResourcePath(resourceValue);
            // The resource is resolved to a file path before its size is read. A null resolution
            // result skips the limit check; otherwise index 0 and index 1 are compared with the
            // limit independently. For example, 3200 by 1000 fails, while 3000 by 3000 passes.
            int[] resolution = imageValidator.GetImageResolution(fileName);
            if (resolution != null)
            {
                int vh = resolution[0];
                int vv = resolution[1];

                if (vh > MaxImageResolutionLimit || vv > MaxImageResolutionLimit)
                {
                    return new ErrorInfo
                    {
                        PropertyFullName = propertyFullName,
                        ErrorMessageKey = "ERROR_OBJECT_IMAGERESOLUTION",
                        ErrorLevel = ErrorLevel.Error,
                        Metadata = new Dictionary<string, object> { { "Parameters", MaxImageResolutionLimit } }
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Validate the OpcSecurityLevel based on SecurityLevel user group and name of the user group.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the security level is more than the specified level.</returns>
        [Function("SecurityFunctions", "ValidateOpcSecurityLevel")]
        public static Task<object> ValidateOpcSecurityLevel(FunctionParameter props)
        {
            // Arguments are checked synchronously before the async core runs, so a null props
            // throws at the call rather than inside the returned task.
            Check.Argument.IsNotNull(props, nameof(props));
            return ValidateOpcSecurityLevelCore(props);
        }

        /// <summary>
        /// Two checks run in order: the three OPC levels must keep the ordering Browse ≤ Read ≤
        /// ReadWrite, and then the validated value must be a security level the user management
        /// service accepts.
        /// </summary>
        private static async Task<object> ValidateOpcSecurityLevelCore(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            PropertyInfo securityLevel = props.PropertyValues[propertyFullName];
            var userManagementService = props.ValidationContext.ServiceFactory.GetService<IUserManagementService>();
            var target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);

            // The three levels come from the current target's stored values, not from
            // PropertyValues. Only the value used in the final user group check comes from the
            // property being validated.
            var securityForRead = Convert.ToInt32(target.GetValue("OPCSettings.SecurityLevelForRead"), CultureInfo.InvariantCulture);
            var securityForReadWrite = Convert.ToInt32(target.GetValue("OPCSettings.SecurityLevelForReadWrite"), CultureInfo.InvariantCulture);
            var securityForBrowse = Convert.ToInt32(target.GetValue("OPCSettings.SecurityLevelForBrowse"), CultureInfo.InvariantCulture);

            // Each case checks the validated level against both of the other levels. For example,
            // with Browse 5, Read 3 and ReadWrite 8, validating Browse fails because 5 > 3, and
            // validating Read also fails because 3 < 5. Any other property name skips the ordering
            // check.
            switch (propertyFullName)
            {
                case "OPCSettings.SecurityLevelForBrowse":
                    if (securityForBrowse > securityForRead
                        || securityForBrowse > securityForReadWrite)
                    {
                        return GeValidateOpcSecurityLevelError(propertyFullName);
                    }
                    break;
                case "OPCSettings.SecurityLevelForRead":
                    if (securityForRead > securityForReadWrite
                         || securityForRead < securityForBrowse)
                    {
                        return GeValidateOpcSecurityLevelError(propertyFullName);
                    }
                    break;
                case "OPCSettings.SecurityLevelForReadWrite":
                    if (securityForReadWrite < securityForBrowse
                        || securityForReadWrite < securityForRead)
                    {
                        return GeValidateOpcSecurityLevelError(propertyFullName);
                    }
                    break;
                default:
                    break;
            }

            // The user group check is reached only when the ordering holds, so one call returns at
            // most one error.
            var securityValue = Convert.ToInt32(securityLevel.Value, CultureInfo.InvariantCulture);
            return !await userManagementService.IsValidSecurityLevelAsync(securityValue).ConfigureAwait(false)
                        ? new ErrorInfo
                        {
                            PropertyFullName = propertyFullName,
                            ErrorMessageKey = "ERROR_SECURITYLEVEL_USERGROUP",
                            ErrorLevel = ErrorLevel.Error,
                            Metadata = new Dictionary<string, object>
                            {
                                {
                                    "Parameters", securityValue
                                }
                            }
                        }
                        : null;
        }

        /// <summary>
        /// The same ordering error is returned whichever of the three levels breaks the order. Its
        /// parameters always list all three property names, ReadWrite first.
        /// </summary>
        private static ErrorInfo GeValidateOpcSecurityLevelError(string propertyFullName)
        {
            return
                                new ErrorInfo
                                {
                                    PropertyFullName = propertyFullName,
                                    ErrorMessageKey = ErrorMessageGreaterThan,
                                    ErrorLevel = ErrorLevel.Error,
                                    Metadata = new Dictionary<string, object>
                                    {
                                        {
                                            "Parameters", new List<string>() { SecurityLevelForReadWritePropertyName, SecurityLevelForReadPropertyName, SecurityLevelForBrowsePropertyName }
                                        }
                                    }
                                };
        }

        /// <summary>
        /// Validates the security level against existing SecurityLevels in DB.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the security level does not exist in DB.</returns>
        [Function("SecurityFunctions", "DoesSecurityLevelExist")]
        public static async Task<object> DoesSecurityLevelExist(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            PropertyInfo securityLevel = props.PropertyValues[propertyFullName];
            var userManagementService = props.ValidationContext.ServiceFactory.GetService<IUserManagementService>();
            // A value that does not convert to an int is skipped with no error, rather than
            // reported.
            var securityValue = PrimitiveValueConverter.TryConvertToNumber<int>(securityLevel.Value);
            if (securityValue == null)
            {
                return null;
            }

            // Level 0 on the hardware configuration property returns only an Information message
            // and never reaches the database check.
            if (propertyFullName == "Preferences.HardwareConfigurationSecurityLevel" && securityValue == 0)
            {
                return new ErrorInfo
                {
                    PropertyFullName = propertyFullName,
                    ErrorMessageKey = "SECURITY_MESSAGE_SECURITYLEVEL",
                    ErrorLevel = ErrorLevel.Information
                };
            }

            // A level the user management service accepts ends validation with no result.
            if (await userManagementService
                    .IsValidSecurityLevelAsync(securityValue.Value)
                    .ConfigureAwait(false))
                return null;

            // The two results differ only in level: the web server read level gets a Warning, and
            // every other property gets an Error with the same key and the level as parameter.
            return (propertyFullName == "WebFunction.WebServer.SecurityLevelForRead")
                ? (object)new ErrorInfo
                {
                    PropertyFullName = propertyFullName,
                    ErrorMessageKey = "ERROR_SECURITYLEVEL_USERGROUP",
                    ErrorLevel = ErrorLevel.Warning,
                    Metadata = new Dictionary<string, object>
                    {
                        { "Parameters", securityValue }
                    }
                }
                : new ErrorInfo
                {
                    PropertyFullName = propertyFullName,
                    ErrorMessageKey = "ERROR_SECURITYLEVEL_USERGROUP",
                    ErrorLevel = ErrorLevel.Error,
                    Metadata = new Dictionary<string, object>
                    {
                        { "Parameters", securityValue }
                    }
                };
        }

        /// <summary>
        /// Validates if selected screen exists.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the screen does not exist.</returns>
        [Function("ScreenFunctions", "DoesScreenExist")]
        public static object DoesScreenExist(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            var screen = props.PropertyValues[propertyFullName];
            // The list of existing screen ids comes from the screen design service for this store,
            // limited to the Screen root folder type.
            var existingScreenEntries = props.ValidationContext.ServiceFactory
                                                          .GetService<IScreenDesignService>(props.ValidationContext.StoreInfo)
                                                          .GetExistingNavigationObjectIds(NavigationRootFolderType.Screen);
            // The value must convert to an int. An id that is not among the existing navigation
            // object ids gives an error whose parameter is that id.
            int screenId = Convert.ToInt32(screen.Value, CultureInfo.InvariantCulture);
            return existingScreenEntries.Contains(screenId)
                ? null
                : new ErrorInfo
                {
                    PropertyFullName = propertyFullName,
                    ErrorMessageKey = "ERROR_MESSAGE_INITIALID_SCREENID",
                    ErrorLevel = ErrorLevel.Error,
                    Metadata = new Dictionary<string, object> { { "Parameters", screenId } }
                };
        }

        /// <summary>
        /// Gets allowed data location implementation.
        /// </summary>
        /// <param name="props">The object properties.</param>
        /// <returns>Configured data location for project.</returns>
        [Function("TargetFunctions", "GetAllowedDataLocation")]
        public static async Task<object> GetAllowedDataLocationAsync(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));
            // Args[1] names the property whose enum type lists the choices, so at least two
            // arguments are required; a missing property throws instead of returning an empty
            // list.
            Check.Argument.IsNotBelow(props.Args.Length, 2);
            if (!props.PropertyValues.TryGetValue(props.Args[1].ToString(), out PropertyInfo dataLocationPropertyInfo))
            {
                throw new InvalidOperationException($"Property {props.Args[1]} cannot be found");
            }

            var target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);

            var enumDefinition = PropertyHelper.EnumDefinitionStore.GetEnumDefinition(dataLocationPropertyInfo.Type);
            // The support checks are passed as method groups, so they are called lazily while the
            // result is enumerated. They run only for options named USB or SD card, once per
            // matching option.
            var enumValues = enumDefinition.ValueDefinitions
            .Where(option => IsSupported(option, UsbStorage, target.TargetDeviceInfo.IsUsbSupported)
                             && IsSupported(option, SdCard, target.TargetDeviceInfo.IsSdCardSupported))
                .Select(o =>
                {
                    return o.Name;
                });

            return enumValues;
        }

        /// <summary>
        /// Validates if data location is valid according to supported features of device.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the data location is invalid.</returns>
        [Function("TargetFunctions", "ValidateDataLocation")]
        public static async Task<object> ValidateDataLocationAsync(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            PropertyInfo dataLocationPropertyInfo = props.PropertyValues[propertyFullName];
            var target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);

            var sdCard = target.TargetDeviceInfo.IsSdCardSupported();
            var usb = target.TargetDeviceInfo.IsUsbSupported();
            // This validator reads the enum definition from the IEnumDefinitionStore service,
            // whereas the option getters use PropertyHelper.EnumDefinitionStore.
            EnumDefinition enumDefinition = props.ValidationContext.ServiceFactory.GetService<IEnumDefinitionStore>().GetEnumDefinition(dataLocationPropertyInfo.Type);
            var selectedDataValue = Convert.ToInt32(dataLocationPropertyInfo.Value, CultureInfo.InvariantCulture);
            // First throws if the enum defines no USBStorage or no SDCard value, so both names
            // must exist in any enum type validated here.
            var usbDataValue = Convert.ToInt32(enumDefinition.ValueDefinitions.First(x => x.Name == UsbStorage).Value, CultureInfo.InvariantCulture);
            var sdCardDataValue = Convert.ToInt32(enumDefinition.ValueDefinitions.First(x => x.Name == SdCard).Value, CultureInfo.InvariantCulture);

            // A selected external drive the device lacks is an error. A supported external drive
            // still produces a warning, and any other selection passes.
            if ((selectedDataValue == usbDataValue && !usb) || (sdCardDataValue == selectedDataValue && !sdCard))
            {
                return new ErrorInfo { PropertyFullName = propertyFullName, ErrorMessageKey = "ERROR_INVALID_STORAGE", ErrorLevel = ErrorLevel.Error };
            }
            else
            {
                if (selectedDataValue == usbDataValue
                    || sdCardDataValue == selectedDataValue)
                {
                    return new ErrorInfo { PropertyFullName = propertyFullName, ErrorMessageKey = "WARNING_EXTERNAL_STORAGE", ErrorLevel = ErrorLevel.Warning };
                }
            }

            return null;
        }

        /// <summary>
        /// Validates if storage location is valid according to supported features of device.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Error if the storage location is invalid.</returns>
        [Function("TargetFunctions", "ValidateStorageLocation")]
        public static async Task<ErrorInfo> ValidateStorageLocation(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));

            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            // The selected value defaults to 0 when it cannot be read.
            var selectedStorageValue = props.GetValueOrDefault(propertyFullName, 0);

            EnumDefinition enumDefinition = props.ValidationContext.ServiceFactory.GetService<IEnumDefinitionStore>().GetEnumDefinition(props.PropertyValues[propertyFullName].Type);
            (string Key, int Index) usbStorage = (UsbStorage, EnumValue(enumDefinition, UsbStorage));
            (string Key, int Index) sdCardStorage = (SdCard, EnumValue(enumDefinition, SdCard));
            (string Key, int Index) localStorage = (LocalStorage, EnumValue(enumDefinition, LocalStorage));

            var target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);

            var isSdCardSupported = target.TargetDeviceInfo.IsSdCardSupported();
            var isUsbSupported = target.TargetDeviceInfo.IsUsbSupported();
            var isLocalStorageSupported = target.TargetDeviceInfo.IsLocalStorageSupported();

            // Storage checks run in order: SD card, USB, local. All three report the same error,
            // so the order only matters when two enum names share a value.
            if (Is(sdCardStorage.Index) && !isSdCardSupported)
            {
                return ShowStorageError();
            }

            if (Is(usbStorage.Index) && !isUsbSupported)
            {
                return ShowStorageError();
            }

            if (Is(localStorage.Index) && !isLocalStorageSupported)
            {
                return ShowStorageError();
            }

            return null;

            bool Is(int storageValue) => selectedStorageValue == storageValue;

            ErrorInfo ShowStorageError() => new() { PropertyFullName = propertyFullName, ErrorMessageKey = "ERROR_INVALID_STORAGE", ErrorLevel = ErrorLevel.Error };
        }

        /// <summary>
        /// Looks up an enum value by name and converts it to int. Both a missing name and a value
        /// that will not convert give -1.
        /// </summary>
        private static int EnumValue(EnumDefinition enumList, string enumName)
        {
            var usb = enumList.ValueDefinitions.FirstOrDefault(e => e.Name == enumName)?.Value;

            if (usb == null)
            {
                return -1;
            }

            if (PrimitiveValueConverter.TryConvert<int>(usb, out int usbValue))
            {
                return usbValue;
            }

            return -1;
        }

        /// <summary>
        /// Gets the storage locations supported by the device.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Returns allowed storage locations.</returns>
        [Function("TargetFunctions", "GetAllowedStorageLocation")]
        public static async Task<object> GetAllowedStorageLocationAsync(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));
            Check.Argument.IsNotBelow(props.Args.Length, 2);
            // Same pattern as GetAllowedDataLocationAsync, with local storage added as a third
            // device-dependent option; other enum values always remain.
            if (!props.PropertyValues.TryGetValue(props.Args[1].ToString(), out PropertyInfo dataLocationPropertyInfo))
            {
                throw new InvalidOperationException($"Property {props.Args[1]} cannot be found");
            }

            var target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);

            var enumDefinition = PropertyHelper.EnumDefinitionStore.GetEnumDefinition(dataLocationPropertyInfo.Type);
            var enumValues = enumDefinition.ValueDefinitions
            .Where(option => IsSupported(option, UsbStorage, target.TargetDeviceInfo.IsUsbSupported)
                             && IsSupported(option, SdCard, target.TargetDeviceInfo.IsSdCardSupported)
                             && IsSupported(option, LocalStorage, target.TargetDeviceInfo.IsLocalStorageSupported))
                .Select(o =>
                {
                    return o.Name;
                });

            return enumValues;
        }

        /// <summary>
        /// Returns true for any option not named name, so each call filters only its own option.
        /// For example, IsSupported("SDCard" option, UsbStorage, ...) is true without calling the
        /// delegate, while IsSupported("USBStorage" option, UsbStorage, f) returns f().
        /// </summary>
        private static bool IsSupported(EnumValueDefinition option, string name, Func<bool> isSupported)
        {
            return option.Name != name || isSupported.Invoke();
        }

        /// <summary>
        /// Validates Security Policy values.
        /// </summary>
        /// <param name="props">Function properties.</param>
        /// <returns>Error if secutiy policy values are incorrect.</returns>
        [Function("TargetFunctions", "ValidateSecurityPolicy")]
        public static object ValidateSecurityPolicy(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));

            // The property full name must have at least three dot-separated segments, and the
            // third segment is taken as the policy name. For example, "A.B.Basic256Sign" gives
            // "Basic256Sign".
            var securityPolicyName = props.PropertyToBeValidated.PropertyFullName.Split('.')[2];
            // The value must be a boxed bool. A warning is raised only when an old policy is
            // switched on; turning it off passes.
            if ((bool)props.PropertyToBeValidated.Value && OldSecurityPolicies.Contains(securityPolicyName))
            {
                return new ErrorInfo()
                {
                    PropertyFullName = props.PropertyToBeValidated.PropertyFullName,
                    ErrorMessageKey = "WARNING_OLD_SECURITY_POLICY",
                    ErrorLevel = ErrorLevel.Warning
                };
            }

            return null;
        }

        /// <summary>
        /// Gets allowed transfer types for the target.
        /// </summary>
        /// <param name="props">The object properties.</param>
        /// <returns>Allowed transfer types.</returns>
        [Function("TargetFunctions", "GetAllowedTargetTransferType")]
        public static Task<object> GetAllowedTargetTransferTypeAsync(FunctionParameter props)
        {
            // The filtering runs synchronously and its materialized list is wrapped in a completed
            // task.
            return Task.FromResult<object>(GetAllowedDataEnumForTransferTypeAsync(props));
        }

        private static IEnumerable<string> GetAllowedDataEnumForTransferTypeAsync(FunctionParameter props)
        {
            // Starts from every name in the TransferType enum and narrows the sequence with
            // chained filters.
            EnumDefinition enumDefinition = PropertyHelper.EnumDefinitionStore.GetEnumDefinition("TransferType");
            var enumValues = enumDefinition.ValueDefinitions.Select(o =>
            {
                return o.Name;
            });
            // Ethernet is removed both when the flag is missing and when it is false, so it stays
            // only when the flag is present and true.
            if (!props.PropertyValues.TryGetPropertyValue("IsEthernetSupport", out bool isEthernet) || !isEthernet)
            {
                enumValues = enumValues.Where(option => option != TransferType.Ethernet.ToString());
            }

            // The series comparison here ignores case, unlike the ordinal check in
            // ValidateRuntimeSeries; on that series the USB cable transfer type is removed.
            if (props.PropertyValues.TryGetPropertyValue(RuntimeSeries, out string targetSeries) && targetSeries.Equals("IPC/PC/AT", StringComparison.OrdinalIgnoreCase))
            {
                enumValues = enumValues.Where(option => option != TransferType.UsbCable.ToString());
            }

            // ToList evaluates the deferred filters now, so the caller receives a fixed list.
            return enumValues.ToList();
        }

        /// <summary>
        /// Shows External Variable Behavior Property based on license.
        /// </summary>
        /// <param name="props">The properties.</param>
        /// <returns>Whether the external variable behavior property is shown.</returns>
        [Function("TargetFunctions", "ShowExternalVariableBehavior")]
        public static object ShowExternalVariableBehavior(FunctionParameter props)
        {
            Check.Argument.IsNotNull(props, nameof(props));
            var applicationLimits = props.ValidationContext.ServiceFactory.GetService<IApplicationLimits>();
            var userDefinedLimits = applicationLimits?.UserDefinedLimits;
            // False when the limits service or its user-defined limits are absent; otherwise the
            // ExternalVariableBehavior flag decides.
            return userDefinedLimits != null && userDefinedLimits.ExternalVariableBehavior;
        }
    }
}
