/*
 * Supplies the grid renderer's tile drawing for line mode. Each cell draws only its top and left
 * edges, so tiling forms the complete grid.
 */
using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    internal class LineGridRenderer : GridRendererBase
    {
        protected override Drawing CreateDrawing(Rect area, Size gridSize, Brush brush)
        {
            // The DashStyle property is virtual, so derived classes can change the line pattern.
            var pen = new Pen(brush, 1.0) { DashStyle = DashStyle };

            var geometry1 = new LineGeometry(new Point(0, 0), new Point(gridSize.Width, 0));
            var drawing1 = new GeometryDrawing(null, pen, geometry1);

            var geometry2 = new LineGeometry(new Point(0, 0), new Point(0, gridSize.Height));
            var drawing2 = new GeometryDrawing(null, pen, geometry2);

            return new DrawingGroup
            {
                Children =
                {
                    drawing1,
                    drawing2
                }
            };
        }

        /// <summary>
        /// Lines are dotted by default.
        /// </summary>
        public virtual DashStyle DashStyle => DashStyles.Dot;
    }
}
