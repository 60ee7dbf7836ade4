/*
 * Supplies the grid renderer's tile drawing for dot mode: a 1×1 filled square at each cell's
 * origin. The base class repeats that tile once per grid cell.
 */
using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    internal class DottedGridRenderer : GridRendererBase
    {
        protected override Drawing CreateDrawing(Rect area, Size gridSize, Brush brush)
        {
            // The square sits at the tile origin, so after tiling each dot lands on a grid
            // intersection.
            var geometry = new RectangleGeometry(new Rect(0, 0, 1, 1));
            return new GeometryDrawing(brush, null, geometry);
        }
    }
}
