/*
 * Draws the editor's background grid for the owning canvas. The renderer is chosen from the
 * canvas's GridMode and then cached until Invalidate(true) clears it. It ignores hit tests so
 * pointer input passes through to whatever lies below.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class GridLinesLayer : FrameworkElement
    {
        static GridLinesLayer()
        {
            // AllowDrop defaults to true for this layer, so drag-and-drop events are not blocked
            // here.
            AllowDropProperty.OverrideMetadata(typeof(GridLinesLayer), new FrameworkPropertyMetadata(true));
        }

        public GridLinesLayer(ScreenCanvas screenCanvas)
        {
            this.ScreenCanvas = screenCanvas ?? throw new ArgumentNullException(nameof(screenCanvas));
        }

        private IGridRenderer _renderer;

        /// <summary>
        /// Passing true makes the next render pick its renderer again from the current GridMode. A
        /// plain redraw keeps the cached one.
        /// </summary>
        public void Invalidate(bool resetRenderer)
        {
            if (resetRenderer)
            {
                _renderer = null;
            }

            InvalidateVisual();
        }

        public ScreenCanvas ScreenCanvas { get; }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // No hit-testing for this control.
            return null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var area = new Rect(new Point(), RenderSize);
            // Areas smaller than 2 pixels in either direction are skipped entirely.
            if (area.Width < 2.0 || area.Height < 2.0)
            {
                return;
            }

            // When GridMode has no matching renderer, GetRenderer returns null and no grid is
            // drawn.
            GetRenderer()?.DrawGrid(drawingContext, area, ScreenCanvas.GridSize, ScreenCanvas.GridBrush);
        }

        private IGridRenderer GetRenderer()
        {
            if (_renderer == null)
            {
                _renderer = GridRendererBase.GetRenderer(ScreenCanvas.GridMode);
            }
            return _renderer;
        }
    }
}
