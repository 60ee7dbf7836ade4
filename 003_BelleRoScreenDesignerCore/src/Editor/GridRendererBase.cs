/*
 * Draws a grid by filling the area with a tiled DrawingBrush and then adding a small centre cross.
 * Subclasses provide only the single-cell Drawing through CreateDrawing. The tiling, pen and cross
 * are shared here. GetRenderer maps a GridMode to a concrete renderer.
 */
using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    internal abstract class GridRendererBase : IGridRenderer
    {
        /// <summary>
        /// This is the arm length in pixels of the centre cross.
        /// </summary>
        private const int CenterLineSize = 7;

        public void DrawGrid(DrawingContext dc, Rect area, Size gridSize, Brush brush)
        {
            DrawGridCore(dc, area, gridSize, brush);
            DrawGridCenterCross(dc, area, brush);
        }

        protected virtual void DrawGridCore(DrawingContext dc, Rect area, Size gridSize, Brush brush)
        {
            var borderBrush = CreateGridRendererBrush(area, gridSize, brush);
            dc.DrawRectangle(borderBrush, null, area);
        }

        protected Brush CreateGridRendererBrush(Rect area, Size gridSize, Brush brush)
        {
            var drawing = CreateDrawing(area, gridSize, brush);
            return CreateGridLineBrushFromGeometry(area, gridSize, drawing);
        }

        protected abstract Drawing CreateDrawing(Rect area, Size gridSize, Brush brush);

        /// <summary>
        /// The viewport is anchored at the area's top-left and is one grid cell in size, in
        /// absolute units. With 10×10 cells the tiles therefore start at the area origin and repeat
        /// every 10 pixels. Aliased edges keep the thin lines crisp.
        /// </summary>
        protected virtual Brush CreateGridLineBrushFromGeometry(Rect area, Size gridSize, Drawing drawing)
        {
            var brush = new DrawingBrush();
            brush.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            brush.AlignmentX = AlignmentX.Left;
            brush.AlignmentY = AlignmentY.Top;
            brush.Viewport = new Rect(area.Left, area.Top, gridSize.Width, gridSize.Height);
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.TileMode = TileMode.Tile;
            brush.Stretch = Stretch.None;
            brush.Drawing = drawing;
            return brush;
        }

        /// <summary>
        /// Both ends are moved by half a pixel so a 1-pixel pen falls on a single pixel row or
        /// column rather than being spread across two.
        /// </summary>
        protected void DrawLine(DrawingContext dc, Point pt1, Point pt2, Brush brush, DashStyle dashStyle)
        {
            pt1.Offset(0.5, 0.5);
            pt2.Offset(0.5, 0.5);

            var pen = new Pen(brush, 1.0);
            if (dashStyle != null)
            {
                pen.DashStyle = dashStyle;
            }
            dc.DrawLine(pen, pt1, pt2);
        }

        /// <summary>
        /// Example: for an area of (0,0,200,100) the centre is (100,50). The horizontal arm runs
        /// from x=93 to x=108, one pixel longer on the far side, before the half-pixel shift.
        /// </summary>
        private void DrawGridCenterCross(DrawingContext dc, Rect area, Brush brush)
        {
            var center = new Point(area.Width / 2, area.Height / 2);
            center.Offset(area.X, area.Y);

            DrawLine(dc, new Point(center.X - CenterLineSize, center.Y), new Point(center.X + (CenterLineSize + 1), center.Y), brush, null);
            DrawLine(dc, new Point(center.X, center.Y - CenterLineSize), new Point(center.X, center.Y + (CenterLineSize + 1)), brush, null);
        }

        /// <summary>
        /// Any mode other than Line or Dot yields null, and callers must allow for that.
        /// </summary>
        internal static IGridRenderer GetRenderer(GridMode mode)
        {
            return mode switch
            {
                GridMode.Line => new LineGridRenderer(),
                GridMode.Dot => new DottedGridRenderer(),
                _ => null
            };
        }
    }
}
