/*
 * Sends messages back to the editor through a script callback object instead of the web view. Each
 * message is serialized to JSON and passed as the single argument of a dispatch call on that
 * callback. CommunicationInterop creates one instance per editor call. Request and response
 * invocation is not available and throws NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.Annotations;
using Bellero.Shared;
using Bellero.Shared.Serialization;
using Domain.Core.TextScripting;
using InteropHelper;

namespace Bellero.TextScriptAgent.Internals
{
    public class InteropCommunicationManager : ICommunicationManager
    {
        private readonly object _callback;

        public InteropCommunicationManager(object callback)
        {
            _callback = callback;
        }

        public Task<bool> PostMessageAsync([NotNull] TextScriptMessage message)
        {
            if (message is null)
            {
                throw Exceptions.ArgumentNull(nameof(message));
            }

            var jsonMessage = Serializer.Serialize(message);

            InvokeMemberHelper.InvokeDispMethod(_callback, null, new object[] { jsonMessage });

            return Task.FromResult(true);
        }

        public Task<TextScriptMessage<T>> InvokeAsync<T>(TextScriptMessage message) where T : class
        {
            throw new NotSupportedException();
        }
    }
}
