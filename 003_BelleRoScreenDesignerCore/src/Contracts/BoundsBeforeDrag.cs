/*
 * Copies an element's position, actual size, angle and nullable integer Left, Top, Width and
 * Height once, at construction, into read-only properties, so later reads give the values as they
 * were then even after the element changes.
 */
namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class BoundsBeforeDrag
    {
        public double X { get; }
        public double Y { get; }
        public double ActualWidth { get; }
        public double ActualHeight { get; }
        public double Angle { get; }
        public int? Left { get; }
        public int? Top { get; }
        public int? Width { get; }
        public int? Height { get; }


        public BoundsBeforeDrag(IElement element)
        {
            X = element.X;
            Y = element.Y;
            ActualWidth = element.ActualWidth;
            ActualHeight = element.ActualHeight;
            Angle = element.Angle;
            Left = element.Left;
            Top = element.Top;
            Width = element.Width;
            Height = element.Height;
        }
    }
}
