namespace BelleRo.ScreenDesigner.Core.Editor
{
    /// <summary>
    /// An action of the editor. The name of an action is the command name of its undo/redo
    /// entry, and <see cref="ScreenCanvas.CurrentAction"/> tells the elements which action is
    /// running.
    /// </summary>
    /// <remarks>
    /// BringToFront and SendToBack bound the z-order actions, which only reorder elements, so
    /// further z-order actions go between them.
    /// </remarks>
    public enum EditorAction
    {
        /// <summary>No action is running.</summary>
        None,

        MoveObjects,
        ResizeObjects,
        RotateObjects,

        /// <summary>An additional handle of an element is moved.</summary>
        MovePoint,

        Group,
        Ungroup,

        BringToFront,
        SendToBack,
    }
}
