using System;
using System.Windows;

namespace Bellero.Core
{
    public static class DragDropManager
    {
        /// <summary>
        /// Raised after every DoDragDrop call, including when the drag throws; the result is then
        /// None.
        /// </summary>
        public static event EventHandler<DragDropCompletedEventArgs> DragDropCompleted;

        /// <summary>
        /// Begins a drag-and-drop operation. The object that is the source of the drag-and-drop operation, the data to drag, and the allowed drag-and-drop effects are specified.
        /// This method will raise <see cref="DragDropCompleted"/> after user complete DnD operation.
        /// </summary>
        /// <param name="source">The object that is the source of the drag-and-drop operation.</param>
        /// <param name="data">The data to drag. This data is provided to any potential drop target.</param>
        /// <param name="effects">The allowed drag-and-drop effects of the drag operation.</param>
        public static void DoDragDrop(DependencyObject source, object data, DragDropEffects effects)
        {
            var result = DragDropEffects.None;
            try
            {
                result = DragDrop.DoDragDrop(source, data, effects);
            }
            finally
            {
                // Runs in finally, so listeners are notified even if DragDrop.DoDragDrop throws.
                DragDropCompleted?.Invoke(source, new DragDropCompletedEventArgs(result));
            }
        }
    }
}
