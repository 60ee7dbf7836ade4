/*
 * Base types for handlers of raw editor messages. The non-generic class takes the message as a
 * string. The generic subclass deserializes that string into a TextScriptMessage<T> and forwards
 * it to a typed overload, which each concrete handler implements.
 */
using System.Threading.Tasks;
using Domain.Core.TextScripting;
using Bellero.Shared.Serialization;

namespace Bellero.TextScriptAgent.MessageHandlers
{
    internal abstract class EditorToBelleRoMessageHandler
    {
        public abstract Task ProcessMessageAsync(ICommunicationManager communicationManager, string message);
    }

    internal abstract class EditorToBelleRoMessageHandler<T> : EditorToBelleRoMessageHandler where T : class
    {
        protected abstract Task ProcessMessageAsync(ICommunicationManager communicationManager, TextScriptMessage<T> message);

        public override Task ProcessMessageAsync(ICommunicationManager communicationManager, string message)
        {
            // Deserialization happens before any handler code runs, so subclasses only ever see a
            // typed message.
            var resultMessage = Serializer.Deserialize<TextScriptMessage<T>>(message, true);
            return ProcessMessageAsync(communicationManager, resultMessage);
        }
    }
}
