namespace MELSALIO.Swf
{
    /// <summary>
    /// The system-mode state that a tool is started with: whether it runs inside a system project, the
    /// participant project it works on, and the tool's id. Bellero's SystemModeProperties carries it.
    /// </summary>
    public interface ValreDexModeProperties
    {
        bool IsSystemMode { get; set; }

        IParticipantProjectReference ParticipantProjectReference { get; set; }

        string ToolId { get; set; }
    }
}
