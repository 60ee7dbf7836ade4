/*
 * Draws a full-width, full-height crosshair through Position while Enable is set and a CursorBrush
 * exists. The pen is created lazily, its thickness follows the owner's zoom, and guidelines snap
 * the lines to pixels. Setters redraw only when a change is visible, and the layer ignores hit
 * tests so pointer input passes through it.
 */
using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class HairlineCursorLayer : FrameworkElement
    {
        private bool _enable;
        private Point _position;
        private Brush _cursorBrush;
        private Pen _pen;
        private GuidelinesCache _guidelinesCache;
        private readonly ScreenCanvas _owner;

        static HairlineCursorLayer()
        {
            AllowDropProperty.OverrideMetadata(typeof(HairlineCursorLayer), new FrameworkPropertyMetadata(true));
        }

        public HairlineCursorLayer(ScreenCanvas owner)
        {
            _owner = owner;
        }

        public bool Enable
        {
            get { return _enable; }
            set
            {
                if (_enable == value)
                {
                    return;
                }

                _enable = value;
                // The pen is dropped so that the next draw rebuilds it.
                _pen = null;
                InvalidateVisual();
            }
        }

        public Point Position
        {
            get { return _position; }
            set
            {
                // Moves while the layer is disabled only store the point without triggering a
                // redraw.
                if (_position == value)
                {
                    return;
                }

                _position = value;
                if (_enable)
                {
                    InvalidateVisual();
                }
            }
        }

        public Brush CursorBrush
        {
            get { return _cursorBrush; }
            set
            {
                if (_cursorBrush == value)
                {
                    return;
                }

                _cursorBrush = value;
                // A Pen keeps the brush it was built with, so it is cleared to pick up the new
                // brush on the next draw.
                _pen = null;
                if (_enable)
                {
                    InvalidateVisual();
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
            if (CursorBrush == null)
            {
                return;
            }

            // The line thickness scales with the zoom. For example, at zoom 2 the pen is 2 units
            // wide and the guideline offset below is 1.
            var thickness = _owner.ZoomPanController.Zoom * 1;
            var bounds = new Rect(0, 0, ActualWidth, ActualHeight);

            if (_pen == null)
            {
                _pen = new Pen(CursorBrush, thickness);
            }
            else
            {
                _pen.Thickness = thickness;
            }

            if (_guidelinesCache == null)
            {
                _guidelinesCache = new GuidelinesCache();
            }

            var offset = thickness / 2;
            // The indices 0, 1, 2 are written in order on every draw, as GuidelinesCache needs.
            // Each guideline is shifted by half the pen width so that the line's edges land on
            // pixel boundaries.
            _guidelinesCache.SetOrAddX(0, bounds.Left, offset);
            _guidelinesCache.SetOrAddX(1, bounds.Right, offset);
            _guidelinesCache.SetOrAddX(2, Position.X, offset);
            _guidelinesCache.SetOrAddY(0, bounds.Top, offset);
            _guidelinesCache.SetOrAddY(1, bounds.Bottom, offset);
            _guidelinesCache.SetOrAddY(2, Position.Y, offset);

            var guidelineSet = _guidelinesCache.GetGuidelineSet();
            // The guideline set stays pushed only for the two lines, and the Pop below must
            // balance it.
            dc.PushGuidelineSet(guidelineSet);

            dc.DrawLine(_pen, new Point(bounds.Left, Position.Y), new Point(bounds.Right, Position.Y));
            dc.DrawLine(_pen, new Point(Position.X, bounds.Top), new Point(Position.X, bounds.Bottom));

            dc.Pop();
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // No hit-testing for this control.
            return null;
        }
    }
}
