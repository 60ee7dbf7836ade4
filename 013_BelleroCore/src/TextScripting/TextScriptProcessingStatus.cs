namespace Bellero.Core.TextScripting
{
    /// <summary>
    /// Whether a text script is being processed now; the script views set it, and the shell keeps
    /// undo, redo and other global commands off while it is set.
    /// </summary>
    public static class TextScriptProcessingStatus
    {
        public static bool IsProcessingScript { get; set; }
    }
}
