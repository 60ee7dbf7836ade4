namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// When a grid moves its rows while the user scrolls.
    /// </summary>
    public enum ScrollingDeferMode
    {
        /// <summary>
        /// The rows follow the scroll bar thumb while it is dragged.
        /// </summary>
        None,

        /// <summary>
        /// Dragging the scroll bar thumb up or down only moves the thumb; the rows are brought into
        /// view once it is released, so a paged source loads one page instead of every page passed.
        /// </summary>
        ScrollBarUpDown
    }
}
