/*
 * Checks a target's property values against storage size, license level and runtime model, and
 * produces one ErrorInfo per check. ValidateAsync awaits the SRAM check, which queries the target
 * service for storage info, then runs six synchronous checks over the same PropertyInfoCollection.
 * The synchronous checks read the "WebFunction.*" and "OPCSettings.*" flags, and missing flags
 * default to false. Every check returns a result, with ErrorLevel.None when it passes. The caller
 * therefore gets all seven results and must filter them by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.TargetManagement
{
    /// <summary>
    /// Represents validator for target.
    /// </summary>
    internal class TargetValidator : IValidator
    {
        /// <summary>
        /// Runtime models for which enabling both web server and web viewer is an error.
        /// HashSet.Contains uses the default comparer, so a model must match an entry exactly,
        /// including case.
        /// </summary>
        private static readonly ICollection<string> ZenzaiAndKabutoAdvancedModels = new HashSet<string>
        {
            // Zenzai Model
            "HMIDT351+HMIG3U",
            "HMIDT542+HMIG3U",
            "HMIDT551+HMIG3U",
            "HMIDT642+HMIG3U",
            "HMIDT643+HMIG3U",
            "HMIDT651+HMIG3U",
            "HMIDT732+HMIG3U",
            "HMIDT752+HMIG3U",
            "HMIDT952+HMIG3U",
            "UKNWDISP+HMIG3U",

            // Kabuto Model
            "SP5400WAD+SP5B10",
            "SP5500WAD+SP5B10",
            "SP5600WAD+SP5B10",
            "SP5500TPD+SP5B10",
            "SP5600TPD+SP5B10",
            "SP5660TPD+SP5B10",
            "SP5700TPD+SP5B10",
            "SP5600TPDRTY1+SP5B10",
            "SP5400WPDTY1+SP5B10",
            "SP5700WCD+SP5B10",
            "SP5800WCD+SP5B10",
            "UKNWDISP+SP5B10",

            // Kabuto Model wide
            "SP5490WAD**+SP5B90**",
            "SP5690WAD**+SP5B90**",
            "SP5790WAD**+SP5B90**",

            // Zenzai Tx35,Tx65,Tx75 Model
            "HMIDT35X**+HMIG3X**",
            "HMIDT65X**+HMIG3X**",
            "HMIDT75X**+HMIG3X**"
        };

        /// <summary>
        /// Runtime models on which enabling the web viewer alone is an error; these are matched
        /// exactly by LINQ Contains.
        /// </summary>
        private static readonly string[] WebViewerNotSupportedModels = new []
        {
            "HMISTO735",
            "GP-4114T"
        };

        private readonly IValidationContext _validationContext;
        /// <summary>
        /// Resolved once in the constructor and shared by both license checks, which call IsExpress
        /// on every validation.
        /// </summary>
        private readonly ITargetLicenseValidator _targetLicenseValidator;

        /// <inheritdoc />
        public TargetValidator(IValidationContext validationContext)
        {
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            _targetLicenseValidator = _validationContext.ServiceFactory.GetService<ITargetLicenseValidator>();
        }

        /// <inheritdoc />
        public async Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues)
        {
            // A missing runtime model becomes an empty string, which matches no entry in either
            // list, so the model-based checks then pass.
            var model = allPropertyValues.GetPropertyValueOrDefault("TargetInfo.RuntimeModel", string.Empty);
            var errorInfoList1 = await ValidateSRamSizeAsync().ConfigureAwait(false);
            var errorInfoList2 = ValidateLicenseForOpc(allPropertyValues);
            var errorInfoList3 = ValidateLicenseForWebServer(allPropertyValues);
            var errorInfoList4 = ValidateWebServerForSpecificModels(allPropertyValues, model);
            var errorInfoList5 = ValidateWebViewerServerForSpecificModels(allPropertyValues, model);
            var errorInfoList6 = ValidateWebViewerAgainstWebServer(allPropertyValues, model);
            var errorInfoList7 = ValidateWebViewerSecuritySetting(allPropertyValues);

            // The list always holds exactly seven entries in the order above, whatever their
            // levels.
            return new List<ErrorInfo>(7)
            {
                errorInfoList1,
                errorInfoList2,
                errorInfoList3,
                errorInfoList4,
                errorInfoList5,
                errorInfoList6,
                errorInfoList7
            };
        }

        /// <summary>
        /// Fetches storage info from the target service for the current store and picks the SRAM
        /// entry. It reports an error when SRAM is smaller than the total memory size; for example,
        /// SRAM 512 with total 1024 gives Error, and 1024 with 1024 gives None. The SRAM value is
        /// passed as the message parameter.
        /// </summary>
        private async Task<ErrorInfo> ValidateSRamSizeAsync()
        {
            var targetService = _validationContext.ServiceFactory.GetService<ITargetService>(_validationContext.StoreInfo);
            var targetStorageSizes = await targetService.GetTargetStorageInfoAsync().ConfigureAwait(true);
            // First throws InvalidOperationException when no entry has this key, which faults the
            // whole ValidateAsync task.
            var storageSize = targetStorageSizes.First(s => s.StorageKey == "DATABASE_STORAGE_SRAM");
            return new ErrorInfo
            {
                PropertyFullName = "SRAMSize",
                ErrorLevel = storageSize.SRAM < storageSize.TotalMemorySize ? ErrorLevel.Error : ErrorLevel.None,
                ErrorMessageKey = "ERROR_SRAMSIZE",
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        new List<object>
                        {
                            storageSize.SRAM
                        }
                    }
                }
            };
        }

        private ErrorInfo ValidateLicenseForOpc(PropertyInfoCollection targetProperties)
        {
            // An error only when OPC is enabled and the license is Express; a missing flag counts
            // as false, and in that case IsExpress is never called.
            var error = targetProperties.GetPropertyValueOrDefault<bool>("OPCSettings.EnableOPCSetting", false) && _targetLicenseValidator.IsExpress() ? ErrorLevel.Error : ErrorLevel.None;
            return new ErrorInfo
            {
                PropertyFullName = "OPCSettings.EnableOPCSetting",
                ErrorMessageKey = "ERROR_PROPERTY_NOTAVALIABLE",
                ErrorLevel = error,
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        "OPCSettings.EnableOPCSetting"
                    }
                }
            };
        }

        private ErrorInfo ValidateLicenseForWebServer(PropertyInfoCollection targetProperties)
        {
            // Same rule as the OPC check, applied to the web server flag.
            var error = targetProperties.GetPropertyValueOrDefault<bool>("WebFunction.WebServerEnable", false) && _targetLicenseValidator.IsExpress() ? ErrorLevel.Error : ErrorLevel.None;
            return new ErrorInfo
            {
                PropertyFullName = "WebFunction.WebServerEnable",
                ErrorMessageKey = "ERROR_PROPERTY_NOTAVALIABLE",
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        "WebFunction.WebServerEnable"
                    }
                },
                ErrorLevel = error
            };
        }

        /// <summary>
        /// Returns an error only when the web server and the web viewer are both enabled on a model
        /// in ZenzaiAndKabutoAdvancedModels; for example, both true on "SP5500WAD+SP5B10" gives
        /// Error, and either flag false gives None.
        /// </summary>
        private static ErrorInfo ValidateWebServerForSpecificModels(PropertyInfoCollection targetProperties, string model)
        {
            var isWebViewerEnabled = targetProperties.GetPropertyValueOrDefault("WebFunction.WebViewerEnable", false);
            
            var errorLevel = targetProperties.GetPropertyValueOrDefault("WebFunction.WebServerEnable", false) &&
                             isWebViewerEnabled &&
                             ZenzaiAndKabutoAdvancedModels.Contains(model)
                ? ErrorLevel.Error
                : ErrorLevel.None;

            return new ErrorInfo
            {
                PropertyFullName = "WebFunction.WebServerEnable",
                ErrorMessageKey = "ERROR_WEBSERVER_ENABLE",
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        "WebFunction.WebServerEnable"
                    }
                },
                ErrorLevel = errorLevel
            };
        }

        private static ErrorInfo ValidateWebViewerServerForSpecificModels(PropertyInfoCollection targetProperties, string model)
        {
            // Returns an error only when the viewer flag is true and the model is exactly one of
            // the WebViewerNotSupportedModels entries.
            var errorLevel = targetProperties.GetPropertyValueOrDefault<bool>("WebFunction.WebViewerEnable", false) &&
                             WebViewerNotSupportedModels.Contains(model)
                ? ErrorLevel.Error
                : ErrorLevel.None;

            return new ErrorInfo
            {
                PropertyFullName = "WebFunction.WebViewerEnable",
                ErrorMessageKey = "WEBGUI_ERROR_CANNOT_SUPPORT",
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        "WebFunction.WebViewerEnable"
                    }
                },
                ErrorLevel = errorLevel
            };
        }

        /// <summary>
        /// Uses the same condition as ValidateWebServerForSpecificModels but reports it against the
        /// viewer property with its own message key, so each of the two settings carries an error.
        /// </summary>
        private static ErrorInfo ValidateWebViewerAgainstWebServer(PropertyInfoCollection targetProperties, string model)
        {
            var isWebViewerEnabled = targetProperties.GetPropertyValueOrDefault("WebFunction.WebViewerEnable", false);
            
            var errorLevel = targetProperties.GetPropertyValueOrDefault("WebFunction.WebServerEnable", false) &&
                             isWebViewerEnabled &&
                             ZenzaiAndKabutoAdvancedModels.Contains(model)
                ? ErrorLevel.Error
                : ErrorLevel.None;

            return new ErrorInfo
            {
                PropertyFullName = "WebFunction.WebViewerEnable",
                ErrorMessageKey = "ERROR_WEBVIEWER_ENABLE",
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        "WebFunction.WebViewerEnable"
                    }
                },
                ErrorLevel = errorLevel
            };
        }

        private static ErrorInfo ValidateWebViewerSecuritySetting(PropertyInfoCollection targetProperties)
        {
            var isWebViewerEnabled = targetProperties.GetPropertyValueOrDefault("WebFunction.WebViewerEnable", false);
            
            var securitySetting =
                targetProperties.GetPropertyValueOrDefault("WebFunction.WebViewer.SecuritySetting", false);
            
            // Returns only a warning, never an error: the viewer is enabled while the security
            // setting is false or absent, and, for example, viewer true with no security value
            // gives Warning.
            var error = isWebViewerEnabled && !securitySetting ? ErrorLevel.Warning : ErrorLevel.None;
            return new ErrorInfo
            {
                PropertyFullName = "WebFunction.WebViewerEnable",
                ErrorMessageKey = "WEBGUI_WARNING_SECURITY_SETTINGS",
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        "WebFunction.WebViewerEnable"
                    }
                },
                ErrorLevel = error
            };
        }
    }
}
