/*
 * Read-only view of a brush: its kind as an int code and as a BrushType, WPF fore and back brushes
 * with their dash patterns, and a source object.
 */
using System.Windows;
using System.Windows.Media;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Represents a brush object.
    /// </summary>
    public interface IBrush
    {
        int Type { get; }
        BrushType BrushType { get; }
        Brush ForeBrush { get; }
        Brush BackBrush { get; }
        DashStyle BackPattern { get; }
        DashStyle ForePattern { get; }
        object Source { get; }
    }
}
