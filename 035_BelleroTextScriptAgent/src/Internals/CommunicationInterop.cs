using System;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core;
using Domain.Core.TextScripting;
using InteropHelper;

namespace Bellero.TextScriptAgent.Internals
{
    public class CommunicationInterop
    {
        private readonly IScriptMessageManager _scriptMessageManager;

        public CommunicationInterop(IScriptMessageManager scriptMessageManager)
        {
            _scriptMessageManager = scriptMessageManager;
        }

        // input and callback must be kept here - used by editor!
        public async Task BelleroResponseCallback(string input, object callback)
        {
            if (input is null)
            {
                throw Exceptions.ArgumentNull(nameof(input));
            }

            if (callback is null)
            {
                throw Exceptions.ArgumentNull(nameof(callback));
            }

            await GetInputFromEditorWithCallbackAsync(input, callback).ConfigureAwait(false);
        }

        private Task GetInputFromEditorWithCallbackAsync(string input, object callback)
        {
            return Task.Run(() =>
            {
                //An await is needed to avoid, a callback is made before the initial request is clearly made
                Task.Delay(0).Wait();

                // Each call gets its own communication manager, so replies go to this call's
                // callback instead of the WebView.
                _scriptMessageManager.ProcessMessageAsync(new InteropCommunicationManager(callback), input);

            });
        }
    }
}
