/*
 * Event payload carrying the new system-mode state, which is fixed at construction.
 */
namespace Bellero.UI.Shared.Events
{
    using Domain.Core.Common;

    public class SystemModeChangedEventArgs : IEventPayload
    {
        public bool IsSystemMode { get; }

        public SystemModeChangedEventArgs(bool isSystemMode)
        {
            IsSystemMode = isSystemMode;
        }
    }
}
