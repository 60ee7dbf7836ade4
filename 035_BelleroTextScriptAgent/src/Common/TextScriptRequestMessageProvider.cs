/*
 * Answers request messages from the text script editor. GetRequestResultAsync checks its
 * arguments, GetResultAsync picks a handler by the exact MessageType string, and the result
 * becomes the Payload of a reply that keeps the request's Id, MessageType and Context. Several
 * handlers deserialize the string form of the request Payload into one of the request types
 * declared below, resolve a service from the factory and forward the fields. The four editor-start
 * types go to TextScriptEditorInitMessageHelper and the two object-detail types to
 * TextScriptObjectDetailsProvider. An unknown MessageType throws an invalid-operation error.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.Annotations;
using Bellero.Core.Localization;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.SystemArchitecture;
using Domain.Core.TextScripting;
using Domain.Core.VariableManagement;

namespace Bellero.TextScriptAgent.Common
{
    internal static class TextScriptRequestMessageProvider
    {
        // The names of the network and system variable types in the VariableTypes enum definition (Domain.Core's
        // VariableTypes enum has no members of these names).
        private const string NetWorkVariableType = "NetWork";
        private const string SystemVariableType = "System";

        internal static async Task<TextScriptMessage> GetRequestResultAsync(
            [NotNull] TextScriptMessage request,
            [NotNull] IServiceClientFactory serviceClientFactory)
        {
            if (serviceClientFactory == null)
            {
                throw Exceptions.ArgumentNull(nameof(serviceClientFactory));
            }

            if (request == null)
            {
                throw Exceptions.ArgumentNull(nameof(request));
            }

            // A handler exception propagates from here, so no reply message is built for a failed
            // request.
            var result = await GetResultAsync(request, serviceClientFactory).ConfigureAwait(false);
            return new TextScriptMessage
            {
                Id = request.Id,
                MessageType = request.MessageType,
                Context = request.Context,
                Payload = result
            };
        }

        private static async Task<object> GetResultAsync(
            TextScriptMessage request,
            IServiceClientFactory serviceClientFactory)
        {
            // String switch matching is exact and case-sensitive, so "intellisense" falls to the
            // default case and throws.
            switch (request.MessageType)
            {
                case "Intellisense":
                    return await GetIntellisenseInfoAsync(request, serviceClientFactory).ConfigureAwait(false);
                case "ObjectDetails":
                    return await TextScriptObjectDetailsProvider.GetObjectDetailsAsync(request, serviceClientFactory)
                        .ConfigureAwait(false);
                case "ObjectDetailsList":
                    return await TextScriptObjectDetailsProvider.GetObjectDetailsListAsync(
                        request,
                        serviceClientFactory).ConfigureAwait(false);
                case "VariableType":
                    return await GetVariableTypesAsync(
                        request,
                        serviceClientFactory).ConfigureAwait(false);
                case "GetLocalizedString":
                    return GetLocalizedInfo(request);
                case "PreVariableCreationInfo":
                    return await GetPreVariableCreationInfoAsync(request, serviceClientFactory).ConfigureAwait(false);
                // The last four cases reuse TextScriptEditorInitMessageHelper. SupportedTokens and
                // ProjectDetails pass the factory lookup straight in, so a missing service
                // surfaces as the helper's argument-null error rather than an invalid-operation
                // one.
                case "Configurations":
                    return TextScriptEditorInitMessageHelper.GetConfigurationsDetailsMessage(request.Context);
                case "SupportedTokens":
                    return TextScriptEditorInitMessageHelper.GetSupportedTokensMessage(
                        serviceClientFactory.GetInstance<IScriptDefinitionStore>());
                case "ProjectDetails":
                    return TextScriptEditorInitMessageHelper.GetProjectDetailsMessage(
                        serviceClientFactory.GetInstance<IProjectService>());
                case "TargetDetails":
                    return await TextScriptEditorInitMessageHelper
                        .GetTargetDetailsMessageAsync(serviceClientFactory).ConfigureAwait(false);
                default:
                    throw Exceptions.InvalidOperation(
                        "GetResult=> The message type is not supported");
            }
        }

        /// <summary>
        /// Not async: it returns the service's task directly. Its checks still throw synchronously,
        /// and because the caller awaits it inside an async method, those errors reach
        /// GetRequestResultAsync's caller as a faulted task. A null payload here raises an
        /// invalid-operation error, unlike the Intellisense and VariableType handlers.
        /// </summary>
        private static Task<TextScriptPreVariableCreationInfo> GetPreVariableCreationInfoAsync(
            TextScriptMessage request,
            IServiceClientFactory serviceClientFactory)
        {
            if (request == null)
            {
                throw Exceptions.ArgumentNull(nameof(request));
            }

            var requestPayload = Serializer.Deserialize<TextScriptPreVariableCreationRequest>(
                                     request.Payload.ToString(),
                                     applyConverter: false)
                                       ?? throw Exceptions.InvalidOperation(
                                           "payload info is not in correct format for preVariableCreationInfo request from editor");

            var textScriptService = serviceClientFactory.GetInstance<ITextScriptService>();
            if (textScriptService == null)
            {
                throw Exceptions.InvalidOperation("TextScriptService not initialized");
            }

            return textScriptService.GetPreVariableCreationInfoAsync(
                requestPayload.Text,
                requestPayload.IsLocal,
                request.Context);
        }

        /// <summary>
        /// Builds the list in steps. It starts with the VariableTypes enum names minus NetWork and
        /// System, and for a local request that is the whole reply. Otherwise NetWork is put back
        /// just before TIME when at least one Equipment exists. Then the UDT types from
        /// VariableTypeHelper are added, with the same driver flag passed to it.
        /// </summary>
        private static async Task<TextScriptVariableTypes> GetVariableTypesAsync(
            TextScriptMessage request,
            IServiceClientFactory serviceClientFactory)
        {
            var requestPayload = Serializer.Deserialize<TextScriptVariableTypeRequest>(
                request.Payload.ToString(),
                applyConverter: false);

            if (requestPayload == null)
            {
                throw Exceptions.ArgumentInvalid(
                    nameof(request),
                    "Variable Type message payload is not correct");
            }

            var variableTypes = new TextScriptVariableTypes();

            // The store must return a definition for VariableTypes; its value names form the base
            // list.
            var enumDefinition = serviceClientFactory.GetInstance<IEnumDefinitionStore>()
                .GetEnumDefinition("VariableTypes");
            var valueDefinitions = enumDefinition.ValueDefinitions;
            variableTypes.VariableTypes.AddRange(valueDefinitions
                .Where(v => v.Name != NetWorkVariableType && v.Name != SystemVariableType)
                .Select(x => x.Name), position: 0);

            if (requestPayload.IsLocal)
            {
                return variableTypes;
            }

            var driverService = serviceClientFactory.GetInstance<IDriverService>(request.Context.StoreInfo);
            // Only UniqueId is projected and the call asks only whether any result exists, so a
            // single Equipment is enough to set isDriverAdded.
            var isDriverAdded = await driverService.GetByFilterAsync<Equipment, Guid>(
                null,
                x => x.UniqueId)
                .AnyAsync().ConfigureAwait(false);

            if (isDriverAdded)
            {
                // NetWork is inserted at TIME's current index, which moves TIME one place later;
                // for example [A, TIME] becomes [A, NetWork, TIME]. TIME must be in the list for
                // that index to be valid.
                variableTypes.VariableTypes.Insert(
                    variableTypes.VariableTypes.IndexOf("TIME"),
                    NetWorkVariableType);
            }

            var varService = serviceClientFactory.GetInstance<IVariableService>(request.Context.StoreInfo);
            var udtTypes = await VariableTypeHelper.GetSupportedUdtTypesAsync(varService, isDriverAdded)
                .ConfigureAwait(false);
            variableTypes.VariableTypes.AddRange(udtTypes, position: 0);

            return variableTypes;
        }

        /// <summary>
        /// Forwards the editor text and caret position with the context and returns the service's
        /// task without awaiting it here.
        /// </summary>
        private static Task<System.Collections.Generic.ICollection<TextScriptIntellisenseItem>>
            GetIntellisenseInfoAsync(
            TextScriptMessage request,
            IServiceClientFactory serviceClientFactory)
        {
            var requestPayload = Serializer.Deserialize<TextScriptIntellisenseRequest>(
                                                 request.Payload.ToString(),
                                                 applyConverter: false)
                                  ?? throw Exceptions.ArgumentInvalid(
                                      nameof(request),
                                      "Intellisense message payload is not correct");

            var textScriptService = serviceClientFactory.GetInstance<ITextScriptService>();
            if (textScriptService == null)
            {
                throw Exceptions.InvalidOperation("TextScriptService not initialized");
            }

            return textScriptService.GetIntellisenseInfoAsync(
                requestPayload.Text,
                requestPayload.CaretPosition,
                request.Context);
        }

        /// <summary>
        /// The three EDITOR_MAX keys fill their localized template with the same app setting that
        /// GetConfigurationsDetailsMessage sends as the matching limit, so an OperationPerSection
        /// of "5" would fill {0} with 5. Any other key uses ExtraInfo as the format arguments when
        /// it has at least one element, so ["x", 2] fills {0} and {1}. A null or empty ExtraInfo
        /// returns the template text unformatted.
        /// </summary>
        private static TextScriptLocalizedText GetLocalizedInfo(
            [NotNull] TextScriptMessage textScriptRequestMessage)
        {
            if (textScriptRequestMessage == null)
            {
                throw Exceptions.ArgumentNull(nameof(textScriptRequestMessage));
            }

            var requestPayload = Serializer.Deserialize<TextScriptLocalizedRequest>(
                                     textScriptRequestMessage.Payload.ToString(),
                                     applyConverter: false)
                                 ?? throw Exceptions.InvalidOperation(
                                     "payload info is not in correct format for localization request from editor");

            switch (requestPayload.Key)
            {
                case "EDITOR_MAX_SECTION":
                    return new TextScriptLocalizedText(string.Format(
                        CultureInfo.InvariantCulture,
                        LocalizationTextProvider.Default.GetLocalizedText(
                            "Bellero.FeedbackZone.Localization",
                            requestPayload.Key),
                        ConfigurationManager.AppSettings["ActionPerScreen"]));
                case "EDITOR_MAX_OPERATION":
                    return new TextScriptLocalizedText(string.Format(
                        CultureInfo.InvariantCulture,
                        LocalizationTextProvider.Default.GetLocalizedText(
                            "Bellero.FeedbackZone.Localization",
                            requestPayload.Key),
                        ConfigurationManager.AppSettings["OperationPerSection"]));
                case "EDITOR_MAX_VALUES":
                    return new TextScriptLocalizedText(string.Format(
                        CultureInfo.InvariantCulture,
                        LocalizationTextProvider.Default.GetLocalizedText(
                            "Bellero.FeedbackZone.Localization",
                            requestPayload.Key),
                        ConfigurationManager.AppSettings["ValuesPerOperation"]));
                default:
                    // ExtraInfo is an object array, so string.Format takes it as the whole
                    // argument list rather than as one argument. Skipping Format when it is empty
                    // returns a template containing braces as written instead of parsing it.
                    if (requestPayload.ExtraInfo != null && requestPayload.ExtraInfo.Length != 0)
                    {
                        return new TextScriptLocalizedText(string.Format(
                            CultureInfo.InvariantCulture,
                            LocalizationTextProvider.Default.GetLocalizedText(
                                "Bellero.FeedbackZone.Localization",
                                requestPayload.Key),
                            requestPayload.ExtraInfo));
                    }

                    break;
            }

            return new TextScriptLocalizedText(
                LocalizationTextProvider.Default.GetLocalizedText(
                    "Bellero.FeedbackZone.Localization",
                    requestPayload.Key));
        }
    }

    /// <summary>
    /// Payload for GetLocalizedString: Key selects text from Bellero.FeedbackZone.Localization, and
    /// ExtraInfo supplies format arguments when it is non-empty.
    /// </summary>
    public class TextScriptLocalizedRequest
    {
        public string Key { get; set; }

        public object[] ExtraInfo { get; set; }
    }

    /// <summary>
    /// Reply wrapper for the finished text; Value is set once, in the constructor.
    /// </summary>
    internal class TextScriptLocalizedText
    {
        public TextScriptLocalizedText(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>
    /// Intellisense payload; both fields go to ITextScriptService unchanged.
    /// </summary>
    internal class TextScriptIntellisenseRequest
    {
        public string Text { get; set; }

        public int CaretPosition { get; set; }
    }

    /// <summary>
    /// VariableType payload; true returns only the enum-based names, skipping the driver and UDT
    /// steps.
    /// </summary>
    internal class TextScriptVariableTypeRequest
    {
        public bool IsLocal { get; set; }
    }

    /// <summary>
    /// PreVariableCreationInfo payload, forwarded field by field with the request context.
    /// </summary>
    internal class TextScriptPreVariableCreationRequest
    {
        public string Text { get; set; }

        public bool IsLocal { get; set; }
    }

    internal class TextScriptErrorsRequest
    {
        public System.Collections.Generic.ICollection<int> ScriptIndices { get; set; }
    }

    /// <summary>
    /// TargetDetails reply, filled by
    /// TextScriptEditorInitMessageHelper.GetTargetDetailsMessageAsync.
    /// </summary>
    internal class TextScriptTargetDetails
    {
        public string TargetOs { get; set; }

        public string TargetType { get; set; }

        public bool IsSdCardSupported { get; set; }

        public bool IsUsbSupported { get; set; }

        public bool IsLocalStorageSupported { get; set; }

        public bool IsEjectOperationSupported { get; set; }

        /// <summary>
        /// Starts as an empty list, so reading it on an instance where it was never set gives no
        /// entries rather than null.
        /// </summary>
        public System.Collections.Generic.IList<string> NonSupportedBlocks { get; set; } =
            new System.Collections.Generic.List<string>();
    }
}
