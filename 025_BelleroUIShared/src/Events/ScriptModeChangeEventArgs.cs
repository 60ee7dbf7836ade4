/*
 * Event payload with no data, so raising it is the whole signal.
 */
namespace Bellero.UI.Shared.Events
{
    using Domain.Core.Common;

    public class ScriptModeChangeEventArgs : IEventPayload
    {
    }
}
