using System;
using System.Windows;

namespace Bellero.Core
{
    /// <summary>
    /// This event will be raised by <see cref="DragDropManager"/>
    /// </summary>
    public class DragDropCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the result of the drag-and-drop operation
        /// </summary>
        public DragDropEffects Effects { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="DragDropCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="effects">The result of the drag-and-drop operation.</param>
        public DragDropCompletedEventArgs(DragDropEffects effects)
        {
            // None when the drag ended without a drop or the drag call threw.
            Effects = effects;
        }
    }
}
