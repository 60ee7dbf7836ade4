/*
 * Answers the editor's ObjectDetails and ObjectDetailsList requests. Each method reads the request
 * payload as text and deserializes it into one of the small request types at the end of the file.
 * It then resolves ITextScriptService from the factory and forwards the single string or the list
 * of strings together with the request's context. A payload that deserializes to null is rejected
 * with an invalid-argument error, and a missing service with an invalid-operation error.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.Annotations;
using Bellero.Shared;
using Bellero.Shared.Serialization;
using Domain.Core.Common;
using Domain.Core.TextScripting;

namespace Bellero.TextScriptAgent.Common
{
    internal static class TextScriptObjectDetailsProvider
    {
        internal static async Task<ICollection<TextScriptObjectDetails>> GetObjectDetailsAsync(
            [NotNull] TextScriptMessage request,
            IServiceClientFactory serviceClientFactory)
        {
            if (request == null)
            {
                throw Exceptions.ArgumentNull(nameof(request));
            }

            // Payload is read through ToString and deserialized with converters off. The ?? throw
            // makes a null result fail here rather than later at messagePayload.Object.
            var messagePayload = Serializer.Deserialize<TextScriptObjectDetailsRequest>(
                                     request.Payload.ToString(),
                                     applyConverter: false)
                                 ?? throw Exceptions.ArgumentInvalid(
                                     nameof(request),
                                     "payload is not correct for ObjectDetails request from editor");

            var textScriptService = serviceClientFactory.GetInstance<ITextScriptService>();
            if (textScriptService == null)
            {
                throw Exceptions.InvalidOperation("TextScriptService not initialized");
            }

            return await textScriptService
                .GetObjectDetailsAsync(
                    messagePayload.Object,
                    request.Context)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as GetObjectDetailsAsync, but the payload carries a list in Objects and the
        /// service returns a MultiValueDictionary keyed by string.
        /// </summary>
        internal static async Task<MultiValueDictionary<string, TextScriptObjectDetails>> GetObjectDetailsListAsync(
            [NotNull] TextScriptMessage request,
            IServiceClientFactory serviceClientFactory)
        {
            if (request == null)
            {
                throw Exceptions.ArgumentNull(nameof(request));
            }

            var messagePayload = Serializer.Deserialize<TextScriptObjectDetailsListRequest>(
                                     request.Payload.ToString(),
                                     applyConverter: false)
                                 ?? throw Exceptions.ArgumentInvalid(
                                     nameof(request),
                                     "payload is not correct for ObjectDetails request from editor");

            var textScriptService = serviceClientFactory.GetInstance<ITextScriptService>();
            if (textScriptService == null)
            {
                throw Exceptions.InvalidOperation("TextScriptService not initialized");
            }

            return await textScriptService
                .GetObjectDetailsAsync(
                    messagePayload.Objects,
                    request.Context)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Payload shape for ObjectDetails: one string, passed on as the service's first argument.
    /// </summary>
    internal class TextScriptObjectDetailsRequest
    {
        public string Object { get; set; }
    }

    /// <summary>
    /// Payload shape for ObjectDetailsList: the strings passed on together in one call.
    /// </summary>
    internal class TextScriptObjectDetailsListRequest
    {
        public List<string> Objects { get; set; }
    }
}
