/*
 * Builds the payloads the text script editor asks for: limits and language from app settings,
 * supported script tokens, project brand and script settings, target capabilities, and the
 * serialized script of one screen with its current errors. Every method is static and keeps no
 * state. Each one reads from the services or configuration it is given and throws when a required
 * service or settings object is missing. The target payload combines device info with a
 * DataLocation check over alarms, the operation log and logging, and with a list of blocks the
 * target cannot run, drawn from the same script definition store.
 * GetDataLocationErrorsForExternalOperations runs that DataLocation check again but reports each
 * hit as an ErrorInfo instead of a single flag.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.Annotations;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Helpers;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.TextScripting;
using Domain.Core.ValidationSystem;

namespace Bellero.TextScriptAgent.Common
{
    public static class TextScriptEditorInitMessageHelper
    {
        /// <summary>
        /// Compared with Context.ScreenId to set IsGlobal in the configurations payload; a screen
        /// whose id equals this value is flagged as the global script.
        /// </summary>
        public static readonly Guid GlobalScriptId = Guid.Parse("{7D4FF423-B47E-4DDD-8090-556FB806999C}");

        /// <summary>
        /// The messages that go to every open editor at once.
        /// </summary>
        public const string LanguageChanged = TextScriptMessageType.LanguageChanged;

        public const string ApplicationGotFocusFromEditor = TextScriptMessageType.ApplicationGotFocusFromEditor;

        /// <summary>
        /// The three limits are read as strings from app settings and parsed with the invariant
        /// culture, so "10" gives 10 whatever the machine locale. Convert.ToInt32 turns a missing
        /// key (null) into 0 and throws FormatException on text that is not an integer.
        /// </summary>
        internal static TextScriptConfigurations GetConfigurationsDetailsMessage(
            [NotNull] Context context)
        {
            if (context == null)
            {
                throw Exceptions.ArgumentNull(nameof(context));
            }

            return new TextScriptConfigurations
            {
                IsGlobal = GlobalScriptId == context.ScreenId,
                ActionPerScreen = Convert.ToInt32(
                    ConfigurationManager.AppSettings["ActionPerScreen"],
                    CultureInfo.InvariantCulture),
                OperationPerSection = Convert.ToInt32(
                    ConfigurationManager.AppSettings["OperationPerSection"],
                    CultureInfo.InvariantCulture),
                ValuesPerOperation = Convert.ToInt32(
                    ConfigurationManager.AppSettings["ValuesPerOperation"],
                    CultureInfo.InvariantCulture),
                ApplicationLanguage = ResourceHelper.ApplicationLanguage
            };
        }

        /// <summary>
        /// Lists each Operation or Trigger definition open to the configured BrandName, in the
        /// order the store returns them. The second SupportedTokenDetails argument is true only
        /// when availability info exists and says Disable; with no availability info the lifted
        /// comparison is false, so the token is listed as enabled.
        /// </summary>
        internal static SupportedTokenDetails[] GetSupportedTokensMessage(
            [NotNull] IScriptDefinitionStore scriptDefinitionStore)
        {
            if (scriptDefinitionStore == null)
            {
                throw Exceptions.ArgumentNull(nameof(scriptDefinitionStore));
            }

            // Read once before the query so that every definition is compared against the same
            // brand.
            var brandName = ConfigurationManager.AppSettings["BrandName"];
            return scriptDefinitionStore.GetScriptDefinitions()
                .Where(
                    x => IsSupportedToken(x, brandName))
                .Select(
                    x => new SupportedTokenDetails(
                        x.Name,
                        x.AvailabilityInfo?.Availability == ScriptAvailability.Disable))
                .ToArray();
        }

        /// <summary>
        /// Only Operation and Trigger blocks (the script functions and events) count as tokens; a
        /// definition with no availability info, or with no brand restriction, is open to every brand.
        /// </summary>
        private static bool IsSupportedToken(
            [NotNull] ScriptBlockDefinition scriptBlockDefinition,
            string brandName)
        {
            if (scriptBlockDefinition == null)
            {
                throw Exceptions.ArgumentNull(nameof(scriptBlockDefinition));
            }

            if (scriptBlockDefinition.Type != ScriptBlockType.Operation
                && scriptBlockDefinition.Type != ScriptBlockType.Trigger)
            {
                return false;
            }

            if (scriptBlockDefinition.AvailabilityInfo == null)
            {
                return true;
            }

            // The ordinal comparison is case-sensitive, so a SupportedBrand of "Ab" does not match
            // a BrandName of "ab". When BrandName is missing from settings, brandName is null and
            // only definitions with an empty SupportedBrand pass.
            return string.IsNullOrEmpty(scriptBlockDefinition.AvailabilityInfo.SupportedBrand)
                   || string.Equals(
                       scriptBlockDefinition.AvailabilityInfo.SupportedBrand,
                       brandName,
                       StringComparison.Ordinal);
        }

        /// <summary>
        /// Each value prefers project settings and otherwise falls back: Brand to the BrandName
        /// setting, Version to BuildVersion when VersionModified is null, AutoFormat to true,
        /// FontSize to 0 and Theme to ColorTheme.Light.
        /// </summary>
        internal static TextScriptProjectDetails GetProjectDetailsMessage([NotNull] IProjectService projectServiceV2)
        {
            if (projectServiceV2 == null)
            {
                throw Exceptions.ArgumentNull(nameof(projectServiceV2));
            }

            var projectSettings = projectServiceV2.GetProjectSettings();
            if (projectSettings == null)
            {
                throw Exceptions.InvalidOperation(
                    "ProjectSettings is not initialized");
            }

            // Theme is sent as the ToString text of the stored ColorTheme value, not as the value
            // itself.
            return new TextScriptProjectDetails
            {
                Brand = projectSettings.Brand ?? ConfigurationManager.AppSettings["BrandName"],
                Version = projectSettings.VersionModified?.ToString() ??
                          ConfigurationManager.AppSettings["BuildVersion"],
                ProjectSettings = new TextScriptProjectSettings
                {
                    AutoFormat =
                        projectSettings.GetValueOrDefault(
                            TextScriptProjectSettings.ScriptsAutoFormat,
                            true),
                    FontSize =
                        projectSettings.GetValueOrDefault(TextScriptProjectSettings.ScriptsFontSize, 0),
                    Theme = projectSettings.GetValueOrDefault(
                        TextScriptProjectSettings.ScriptsColorTheme,
                        ColorTheme.Light).ToString()
                }
            };
        }

        /// <summary>
        /// Both services are resolved and checked before any await, so a missing service fails the
        /// call before the target is queried. The result pairs the target's OS, type and storage
        /// support with the eject check and the names of blocks this OS and type cannot run.
        /// </summary>
        internal static async Task<TextScriptTargetDetails>
            GetTargetDetailsMessageAsync([NotNull] IServiceClientFactory serviceClientFactory)
        {
            if (serviceClientFactory == null)
            {
                throw new ArgumentNullException(nameof(serviceClientFactory));
            }

            var scriptDefinitionStore = serviceClientFactory.GetInstance<IScriptDefinitionStore>();
            if (scriptDefinitionStore == null)
            {
                throw Exceptions.InvalidOperation(
                    "scriptDefinitionStore can not be null");
            }

            var targetService = serviceClientFactory.GetInstance<ITargetService>();
            if (targetService == null)
            {
                throw Exceptions.InvalidOperation(
                    "target service can not be null");
            }

            var target = await targetService.GetCurrentTargetAsync().ConfigureAwait(false);
            if (target == null)
            {
                throw Exceptions.InvalidOperation(
                    "Target is not initialized");
            }

            var targetDeviceInfo = target.TargetDeviceInfo;
            if (targetDeviceInfo == null)
            {
                throw Exceptions.InvalidOperation(
                    "TargetDeviceInfo is null");
            }

            // IsEjectOperationSupportedAsync is awaited inside the initializer, so its storage
            // queries finish before NonSupportedBlocks is computed and the object is returned.
            var blockInfoMessage = new TextScriptTargetDetails
            {
                TargetOs = targetDeviceInfo.TargetOS,
                TargetType = targetDeviceInfo.TargetType,
                IsSdCardSupported = targetDeviceInfo.IsSdCardSupported(),
                IsUsbSupported = targetDeviceInfo.IsUsbSupported(),
                IsLocalStorageSupported = targetDeviceInfo.IsLocalStorageSupported(),
                IsEjectOperationSupported =
                    await IsEjectOperationSupportedAsync(serviceClientFactory).ConfigureAwait(false),
                NonSupportedBlocks = GetNonTargetSupportedItems(
                    targetDeviceInfo.TargetOS,
                    targetDeviceInfo.TargetType,
                    scriptDefinitionStore)
            };

            return blockInfoMessage;
        }

        /// <summary>
        /// Eject counts as supported only when alarms, the operation log and logging all keep the
        /// default DataLocation. The sources are checked in that order, and the method returns
        /// false at the first one that uses external storage. For example, an external alarm
        /// location skips both the operation log and logging calls.
        /// </summary>
        private static async Task<bool> IsEjectOperationSupportedAsync(IServiceClientFactory serviceClientFactory)
        {
            var alarmService = serviceClientFactory.GetInstance<IAlarmService>();

            var allAlarmPropertyObject = await alarmService.GetAllAlarmAsync().ConfigureAwait(false);
            var isExternalStorageSelected = IsExternalStorageSelected(allAlarmPropertyObject);
            if (isExternalStorageSelected)
            {
                return false;
            }

            var operationLogPropertyObject = await alarmService.GetOperationLogAsync().ConfigureAwait(false);
            isExternalStorageSelected = IsExternalStorageSelected(operationLogPropertyObject);
            if (isExternalStorageSelected)
            {
                return false;
            }

            var loggingService = serviceClientFactory.GetInstance<ILoggingService>();
            var allLoggingPropertyObject = await loggingService.GetAllLoggingAsync().ConfigureAwait(false);

            isExternalStorageSelected = IsExternalStorageSelected(allLoggingPropertyObject);
            return !isExternalStorageSelected;
        }

        /// <summary>
        /// Runs the same three DataLocation checks as IsEjectOperationSupportedAsync but visits
        /// every source. It adds one ErrorInfo per source that uses external storage, so the list
        /// holds zero to three entries in the order alarms, operation log, logging, and a capacity
        /// of 3 covers that maximum.
        /// </summary>
        internal static async Task<IList<ErrorInfo>> GetDataLocationErrorsForExternalOperations(
           IServiceClientFactory serviceClientFactory)
        {
            var errorsInfo = new List<ErrorInfo>(3);
            var alarmService = serviceClientFactory.GetInstance<IAlarmService>();

            var allAlarmPropertyObject = await alarmService.GetAllAlarmAsync().ConfigureAwait(false);
            var alarmDependentDataErrorInfo = ValidateDataLocationPropertyForExternalOperation(allAlarmPropertyObject);

            if (alarmDependentDataErrorInfo != null)
            {
                errorsInfo.Add(alarmDependentDataErrorInfo);
            }

            var operationLogPropertyObject = await alarmService.GetOperationLogAsync().ConfigureAwait(false);
            var operationLogDependentDataErrorInfo =
                ValidateDataLocationPropertyForExternalOperation(operationLogPropertyObject);

            if (operationLogDependentDataErrorInfo != null)
            {
                errorsInfo.Add(operationLogDependentDataErrorInfo);
            }

            var loggingService = serviceClientFactory.GetInstance<ILoggingService>();
            var allLoggingPropertyObject = await loggingService.GetAllLoggingAsync().ConfigureAwait(false);
            var loggingDependentDataErrorInfo =
                ValidateDataLocationPropertyForExternalOperation(allLoggingPropertyObject);

            if (loggingDependentDataErrorInfo != null)
            {
                errorsInfo.Add(loggingDependentDataErrorInfo);
            }

            return errorsInfo;
        }

        /// <summary>
        /// Returns null for the default location so callers can skip it. Otherwise the error points
        /// at the object's DataLocation property through its unique id, full name and type, with
        /// DeleteBeforeAdd set.
        /// </summary>
        private static ErrorInfo ValidateDataLocationPropertyForExternalOperation(PropertyObject propertyObject)
        {
            if (IsExternalStorageSelected(propertyObject))
            {
                return new ErrorInfo
                {
                    PropertyFullName = "DataLocation",
                    ErrorMessageKey = "ERROR_EXTERNAL_STORAGE_EDITORS",
                    ObjectType = propertyObject.Type,
                    ErrorLevel = ErrorLevel.Error,
                    ParentIds = null,
                    Subtype = null,
                    ObjectUniqueId = propertyObject.UniqueId,
                    ObjectFullName = propertyObject.FullName,
                    DeleteBeforeAdd = true
                };
            }

            return null;
        }

        private static bool IsExternalStorageSelected(PropertyObject propertyObject)
        {
            // Any value other than DataLocation.Default, which is also the fallback given to
            // GetValueOrDefault, counts as external storage.
            var dataLocation = propertyObject.GetValueOrDefault<DataLocation>(
                "DataLocation",
                DataLocation.Default);
            return dataLocation != DataLocation.Default;
        }

        /// <summary>
        /// Definitions with no availability info or no SupportedTargets are never listed. For the
        /// rest, a non-empty TargetOs that differs ordinally from the effective OS lists the name;
        /// otherwise a non-empty TargetTypes that lacks targetType lists it. Because of the
        /// else-if, each definition adds its name at most once.
        /// </summary>
        public static IList<string> GetNonTargetSupportedItems(
            string targetOs,
            string targetType,
            IScriptDefinitionStore scriptDefinitionStore)
        {
            // Update target-OS for target-type IPC
            var edgeTargetOs = string.IsNullOrEmpty(targetOs) &&
                               string.Equals(targetType, "iPC", StringComparison.Ordinal)
                ? "Window"
                : targetOs;

            var nonTargetSupportedItems = new List<string>();
            var scriptsWithTargetInfo = scriptDefinitionStore.GetScriptDefinitions()
                .Where(x => x.AvailabilityInfo?.SupportedTargets != null);
            // Example: an empty targetOs with targetType "iPC" gives an effective OS of "Window".
            // A definition with TargetOs "Window" and TargetTypes ["A"] passes the OS test, then
            // is listed because "iPC" is not in ["A"]. One with an empty TargetOs and no
            // TargetTypes is never listed.
            foreach (var scriptDefinition in scriptsWithTargetInfo)
            {
                var tagetOs = scriptDefinition.AvailabilityInfo.SupportedTargets.TargetOs;
                if (!string.IsNullOrEmpty(tagetOs)
                    && !string.Equals(tagetOs, edgeTargetOs, StringComparison.Ordinal))
                {
                    nonTargetSupportedItems.Add(scriptDefinition.Name);
                }
                else if (scriptDefinition.AvailabilityInfo.SupportedTargets.TargetTypes.Any()
                         && !scriptDefinition.AvailabilityInfo.SupportedTargets.TargetTypes
                             .Contains(targetType))
                {
                    nonTargetSupportedItems.Add(scriptDefinition.Name);
                }
            }

            return nonTargetSupportedItems;
        }

        /// <summary>
        /// Errors are fetched first and handed to the serializer as FeedbackInfo, so the script
        /// text sent to the editor carries its current feedback. The script service is picked by
        /// the context's screen id and store info. Each reply gets a new Guid and the fixed type
        /// BlocklyDetails.
        /// </summary>
        internal static async Task<TextScriptMessage> GetScreenScriptDetailsMessageAsync(
            [NotNull] Context context,
            [NotNull] IScriptBlockServiceFactory scriptBlockServiceFactory,
            [NotNull] ITextScriptService textScriptService)
        {
            if (context == null)
            {
                throw Exceptions.ArgumentNull(nameof(context));
            }

            if (scriptBlockServiceFactory == null)
            {
                throw Exceptions.ArgumentNull(nameof(scriptBlockServiceFactory));
            }

            if (textScriptService == null)
            {
                throw Exceptions.ArgumentNull(nameof(textScriptService));
            }

            var scriptService = scriptBlockServiceFactory.GetService(context.ScreenId, context.StoreInfo);
            if (scriptService == null)
            {
                throw Exceptions.InvalidOperation("ScriptService is not initialized");
            }

            var errorsInfo = await textScriptService.GetErrorsInfoAsync(null, context).ConfigureAwait(false);
            var serializedData = await scriptService
                .GetSerializeAsStringAsync(new ScriptSectionAdditionalData { FeedbackInfo = errorsInfo }).ConfigureAwait(false);

            return new TextScriptMessage
            {
                MessageType = "BlocklyDetails",
                Id = Guid.NewGuid(),
                Context = context,
                Payload = serializedData
            };
        }
    }
}
