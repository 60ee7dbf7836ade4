/*
 * Extends ValreDexModeProperties with the system-mode flag, a participant project reference, the
 * invoke context and a tool id, all of them freely settable.
 */
namespace Bellero.UI.Shared.Interfaces
{
    using MELSALIO.Swf;

    public class SystemModeProperties : ValreDexModeProperties
    {
        public bool IsSystemMode { get; set; }

        public IParticipantProjectReference ParticipantProjectReference { get; set; }

        public SystemProjectExplorerInvokeContext SystemProjectExplorerInvokeContext { get; set; }

        public string ToolId { get; set; }
    }
}
