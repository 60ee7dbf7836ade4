namespace Bellero.Core.Controls
{
    /// <summary>
    /// Where the completion list of an <see cref="IntelliSenseTextBox"/> opens, per direction.
    /// </summary>
    public enum IntelliSensePositioning
    {
        /// <summary>
        /// Follows the text: at the token being completed horizontally, under the caret's line
        /// vertically.
        /// </summary>
        Auto,

        /// <summary>
        /// At the box itself: its left edge, under the box.
        /// </summary>
        Fixed
    }
}
