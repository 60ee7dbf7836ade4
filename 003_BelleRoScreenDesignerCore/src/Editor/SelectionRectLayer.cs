/*
 * Draws the rubber-band selection rectangle on the owner canvas while Enable is true. Its own hit
 * testing always returns null, so it never captures input meant for the canvas. Its pen is cached,
 * and the cache is dropped when Enable or Stroke changes. Each render resets the pen's thickness
 * from the current zoom and snaps the rectangle's edges with guidelines.
 */
using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    class SelectionRectLayer : FrameworkElement
    {
        private readonly ScreenCanvas _owner;
        private bool _enable;
        private Rect _selectionRect;
        private Brush _stroke;
        private Brush _fill;
        /// <summary>
        /// Cached pen built from Stroke, or null when it must be rebuilt on the next draw.
        /// </summary>
        private Pen _pen;
        private GuidelinesCache _guidelinesCache;

        public SelectionRectLayer(ScreenCanvas owner)
        {
            _owner = owner;
        }

        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    _pen = null;
                    InvalidateVisual();
                }
            }
        }

        public Rect SelectionRect
        {
            get
            {
                return _selectionRect;
            }
            set
            {
                if (_selectionRect != value)
                {
                    _selectionRect = value;
                    if (_enable)
                    {
                        InvalidateVisual();
                    }
                }
            }
        }

        public Brush Stroke
        {
            get
            {
                return _stroke;
            }
            set
            {
                if (_stroke != value)
                {
                    _stroke = value;
                    _pen = null;
                    if (_enable)
                    {
                        InvalidateVisual();
                    }
                }
            }
        }

        public Brush Fill
        {
            get
            {
                return _fill;
            }
            set
            {
                if (_fill != value)
                {
                    _fill = value;
                    // Fill is passed straight to DrawRectangle, so unlike Stroke it does not reset
                    // the cached pen.
                    if (_enable)
                    {
                        InvalidateVisual();
                    }
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Enable)
            {
                DrawCursor(drawingContext);
            }
            base.OnRender(drawingContext);
        }

        private void DrawCursor(DrawingContext dc)
        {
            // With a null Stroke and a non-null fill, drawing goes on using a pen with no brush.
            if (Stroke is null && _fill is null)
            {
                return;
            }

            // A zero-width or zero-height rectangle, such as a click with no drag, draws nothing.
            if (_selectionRect.Width == 0 || _selectionRect.Height == 0)
            {
                return;
            }

            const double thickness = 1d;

            var zoom = _owner.ZoomPanController.Zoom;
            // Thickness grows with zoom: zoom 2 gives a 2-unit stroke and a guideline offset of 1.
            var strokeWidth = zoom * thickness;

            if (_pen is null)
            {
                _pen = new Pen(Stroke, strokeWidth);
            }
            else
            {
                _pen.Thickness = strokeWidth;
            }

            var rect = SelectionRect;

            if (_guidelinesCache is null)
            {
                _guidelinesCache = new GuidelinesCache();
            }

            var offset = strokeWidth / 2;
            // Slots 0 and 1 on each axis hold the left/right and top/bottom edges, each shifted by
            // half the stroke width, so the rectangle's edges are snapped when drawn.
            _guidelinesCache.SetOrAddX(0, rect.Left, offset);
            _guidelinesCache.SetOrAddX(1, rect.Right, offset);
            _guidelinesCache.SetOrAddY(0, rect.Top, offset);
            _guidelinesCache.SetOrAddY(1, rect.Bottom, offset);
            var guidelines = _guidelinesCache.GetGuidelineSet();

            dc.PushGuidelineSet(guidelines);
            dc.DrawRectangle(_fill, _pen, rect);
            dc.Pop();
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return null;
        }
    }
}
