using System;

namespace Bellero.Core.Controls
{
    /// <summary>
    /// One page of the color control (the color set by id, or RGB colors): it edits the selected
    /// color in its own way.
    /// </summary>
    public interface IColorControl
    {
        /// <summary>
        /// Raised when the user picked another color.
        /// </summary>
        event EventHandler SelectedColorChanged;

        /// <summary>
        /// The kind of color the page picks, a <see cref="ColorSelectorType"/> name.
        /// </summary>
        string ColorType { get; }

        ColorElement SelectedColor { get; set; }

        /// <summary>
        /// Called when the page is shown: it clears its choice when no color is selected.
        /// </summary>
        void ActivateControl();
    }
}
