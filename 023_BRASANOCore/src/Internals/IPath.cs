using System.Windows.Media;

namespace BRASANO.Core.Internals
{
    /// <summary>
    /// A path laid out in its own view box: built with move, line and arc steps, then sized to the area it is
    /// drawn in.
    /// </summary>
    public interface IPath
    {
        /// <summary>
        /// The geometry to draw, scaled by the last <see cref="AdjustSizeTo(int, int)"/>.
        /// </summary>
        PathGeometry Path { get; }

        /// <summary>
        /// Offset the path is drawn with, added to the drawing position.
        /// </summary>
        int MoveDx { get; }

        int MoveDy { get; }

        /// <summary>
        /// Draws the path at its view box size.
        /// </summary>
        void AdjustSizeTo();

        /// <summary>
        /// Scales the path from its view box to <paramref name="width"/> by <paramref name="height"/>.
        /// </summary>
        void AdjustSizeTo(int width, int height);

        int GetElementCount();

        System.Drawing.Point GetElementAt(int index);

        void MoveTo(int pointX, int pointY);

        void LineTo(int pointX, int pointY);

        void LineToD(double pointX, double pointY);

        void LineToD(double pointX, double pointY, double width, double height, double angle);

        void ArcMoveToD(double pointX, double pointY, double width, double height, double angle);

        void ArcToD(double pointX, double pointY, double width, double height, double startAngle, double sweepLength);
    }
}
