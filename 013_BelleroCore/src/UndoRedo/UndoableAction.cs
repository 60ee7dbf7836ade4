namespace Bellero.Core.UndoRedo
{
    /// <summary>
    /// The kind of user action an undo command records.
    /// </summary>
    public enum UndoableAction
    {
        Add,
        Remove,
        Update,
        Cut,
        Paste
    }
}
