/*
 * Handles requests from the editor to create a variable. A non-local variable is added through an
 * IVariableAddAction resolved from the UI service provider, using the store, name and type from
 * the message. If no action is resolved, the request is dropped. A local variable request is
 * forwarded unchanged to the container view through the script view manager, over the same
 * communication manager that delivered it.
 */
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Domain.Core.TextScripting;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Interfaces;

namespace Bellero.TextScriptAgent.MessageHandlers
{
    internal class VariableCreationMessageHandler : EditorToBelleRoMessageHandler<VariableCreationInfo>
    {
        private readonly IUIServiceProvider _uiServiceProvider;
        private readonly IScriptViewManager _scriptViewManager;

        public VariableCreationMessageHandler([NotNull] IUIServiceProvider uiServiceProvider,
            [NotNull] IScriptViewManager scriptViewManager)
        {
            _uiServiceProvider = uiServiceProvider ?? throw new System.ArgumentNullException(nameof(uiServiceProvider));
            _scriptViewManager = scriptViewManager ?? throw new System.ArgumentNullException(nameof(scriptViewManager));
        }

        protected override async Task ProcessMessageAsync(ICommunicationManager communicationManager, TextScriptMessage<VariableCreationInfo> message)
        {
            // IsLocal decides the route. A false value means the variable is created through the
            // store, and a true value means the container view handles it.
            if (!message.Payload.IsLocal)
            {
                var action = _uiServiceProvider.Resolve<IVariableAddAction>();
                // If no IVariableAddAction is registered, the message is ignored and no error is
                // raised.
                if (action != null)
                {
                    await action.AddVariableAsync(message.Context.StoreInfo, message.Payload.VariableName,
                        message.Payload.VariableType).ConfigureAwait(true);
                }
            }
            else
            {
                // Forwards the already deserialized typed message, not the raw string.
                await _scriptViewManager.SendMessageToContainerViewAsync(communicationManager, message)
                    .ConfigureAwait(true);
            }
        }
    }
}
