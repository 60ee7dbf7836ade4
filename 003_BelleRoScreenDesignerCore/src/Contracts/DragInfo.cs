using System.Collections.Generic;
using System.Windows;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class DragInfo
    {
        /// <summary>
        ///     The mouse position in parent container before dragging has started
        /// </summary>
        public Point PreviousDragScreenPosition { get; internal set; }

        /// <summary>
        ///     The mouse position when dragging has started.
        /// </summary>
        public Point OriginDragPoint { get; internal set; }

        /// <summary>
        ///     The mouse position on the screen when dragging has started.
        /// </summary>
        public Point OriginDragScreenPosition { get; internal set; }

        /// <summary>
        ///     The actual mouse position in parent container.
        /// </summary>
        public Point CurrentDragPoint { get; internal set; }

        public HitTestInfo HitTestInfo { get; internal set; }

        internal IElement PendingSelection { get; set; }

        public IPathHandler PathHandler { get; set; }

        private bool? _isAbsolutionPositioningSupported;

        public bool IsAbsolutionPositioningSupported
        {
            get
            {
                // The answer is cached only once a parent container is known. Until then the
                // getter returns true without caching, so a HitTestInfo set later is still picked
                // up. After caching, replacing HitTestInfo does not change the result.
                if (!_isAbsolutionPositioningSupported.HasValue)
                    if (HitTestInfo?.ParentContainer != null)
                        _isAbsolutionPositioningSupported = HitTestInfo.ParentContainer.IsElementPositioningAbsolute;

                return _isAbsolutionPositioningSupported ?? true;
            }
        }

        public IList<BoundsBeforeDrag> BoundsBeforeDrag { get; internal set; }

        public bool IsReallyDragged { get; internal set; }

        public IList<(Point DragPoint, int Angle)> Angles { get; internal set; }

        public UndoRedoDataSet UndoRedoDataSet { get; internal set; }

        public bool IsCloning { get; internal set; }

        /// <summary>
        /// Only the path handler is cleaned up, and nothing happens when none is set.
        /// </summary>
        public void Cleanup()
        {
            PathHandler?.Cleanup();
        }
    }
}
