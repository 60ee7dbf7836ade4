using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    /// <summary>
    /// Draws the grid of one <see cref="GridMode"/>.
    /// </summary>
    internal interface IGridRenderer
    {
        void DrawGrid(DrawingContext dc, Rect area, Size gridSize, Brush brush);
    }
}
