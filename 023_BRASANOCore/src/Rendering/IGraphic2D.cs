using BRASANO.Core.Contracts;
using BRASANO.Core.Internals;

namespace BRASANO.Core.Rendering
{
    /// <summary>
    /// Drawing surface that <see cref="GraphicRenderer"/> and the marker helpers draw on. The pen, brush, font and
    /// fill level set here stay in force for the draw calls that follow, until set again.
    /// </summary>
    public interface IGraphic2D
    {
        void ClearFillLevel();

        void DrawArc(int pointX, int pointY, int width, int height, int startAngle, int endAngle);

        void DrawArch(int pointX, int pointY, int width, int height, int insideRadius, int startAngle, int endAngle);

        void DrawConvexPolygon(int pointX, int pointY, int width, int height, object points, int count, bool zeroRadius = false);

        void DrawCosmeticPath(object path, int pointX, int pointY);

        void DrawDoughnut(int pointX, int pointY, int width, int height, int insideRadius);

        void DrawEllipse(int pointX, int pointY, int width, int height);

        void DrawImage(object image, int pointX, int pointY, int width, int height, bool disableTransform, bool smooth = true);

        void DrawImageShared(BRASANOImage data, int pointX, int pointY, int width, int height, bool disableTransform, bool smooth, int proportionalMode = 1);

        void DrawLine(int pointX1, int pointY1, int pointX2, int pointY2);

        /// <summary>
        /// Draws an <see cref="IPath"/> at its own size; anything else draws nothing.
        /// </summary>
        void DrawPath(object path, int pointX, int pointY);

        /// <summary>
        /// Draws an <see cref="IPath"/> scaled from its view box to <paramref name="width"/> by
        /// <paramref name="height"/>; anything else draws nothing.
        /// </summary>
        void DrawPath(object path, int pointX, int pointY, int width, int height);

        void DrawPie(int pointX, int pointY, int width, int height, int startAngle, int endAngle);

        void DrawRectangle(int pointX, int pointY, int width, int height, int cornerLeft, int cornerTop, int cornerRight, int cornerBottom, int cornerType = 1);

        /// <summary>
        /// Draws <paramref name="text"/> in the current font and pen, laid out by <paramref name="textOption"/>, a
        /// <see cref="TextLayout"/>.
        /// </summary>
        void DrawText(string text, int pointX, int pointY, int width, int height, object textOption);

        void DrawTextEqualinterval(string text, int pointX, int pointY, int width, int height, int format, object textOption);

        void RestorePainter();

        void SavePainter();

        void SetBrush(IBrush brush);

        void SetFillLevel(int horizontalFill, int horizontalPoint, int verticalFill, int verticalPoint, IBrush backColor);

        void SetFillPositonMinMax(double dbMinX, double dbMaxX, double dbMinY, double dbMaxY);

        /// <summary>
        /// Takes a <see cref="Font"/>.
        /// </summary>
        void SetFont(object font);

        void SetNewClip(int pointX, int pointY, int width, int height, int mode = 1);

        /// <summary>
        /// <paramref name="arrowStyle"/>, when given, is read by its StartStyle and EndStyle keys.
        /// </summary>
        void SetPen(IBrush brush, int thickness, dynamic arrowStyle = null, int capStyle = 2, int penLineJoin = 0);

        void SetPenBT(IBrush color, int width, string dashPattern);

        void SetTransform(float m11, float m12, float m21, float m22, float offsetX, float offsetY);

        void SetTransform(object matrix, bool combine = false);

        void Translate(double deltaX, double deltaY);
    }
}
