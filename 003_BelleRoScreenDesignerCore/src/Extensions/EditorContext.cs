using BelleRo.ScreenDesigner.Core.Editor;
using System;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    /// <summary>
    /// Provides a wrapper for a pair of <see cref="ScreenCanvas"/> and <see cref="SelectedElementsCollection"/>.
    /// </summary>
    public class EditorContext
    {
        /// <summary>
        /// The selection is taken from the canvas once, when the context is built.
        /// </summary>
        private EditorContext(ScreenCanvas screenCanvas)
        {
            ScreenCanvas = screenCanvas ?? throw new ArgumentNullException(nameof(screenCanvas));
            SelectedItems = screenCanvas.SelectedItems;
        }

        /// <summary>Gets the <see cref="ScreenCanvas"/> for this context.</summary>
        public ScreenCanvas ScreenCanvas { get; }

        /// <summary>Gets the <see cref="SelectedElementsCollection"/> for this context.</summary>
        public SelectedElementsCollection SelectedItems { get; }

        /// <summary>
        /// Creates an <see cref="EditorContext"/> for the given <see cref="ScreenCanvas"/> and its selected items.
        /// </summary>
        /// <param name="screenCanvas">
        /// The <see cref="ScreenCanvas"/> to get the <see cref="EditorContext"/> from.
        /// </param>
        /// <returns>A new <see cref="EditorContext"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="screenCanvas" /> is null.</exception>
        public static EditorContext FromScreen(ScreenCanvas screenCanvas) => new EditorContext(screenCanvas);
    }
}
