/*
 * Implements IGraphic2D on a WPF DrawingContext given at construction, drawing shapes, lines,
 * arcs, paths and images with pen, brush and fill-level state set earlier by SetPen, SetBrush,
 * SetFillLevel and SetFont. Shape draws call UpdateBySize first so gradient brushes fit the
 * shape's bounds. Filled shapes then take one of three routes. Fill-level mode draws the
 * background brush, the fill clipped to a FillLevelHelper rectangle, then the outline. A dashed
 * pen draws backPen underneath and the dashed pen on top. Otherwise one fill-and-stroke call is
 * made. Arrow markers turn lines, arcs and paths into filled outline geometries. Pushed transforms
 * and clips are undone one at a time by RestorePainter.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using BRASANO.Core.Contracts;
using BRASANO.Core.Rendering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#nullable enable

namespace BRASANO.Core.Internals
{
    internal partial class Graphic2D : IGraphic2D
    {
        #region fields

        /// <summary>
        /// Second pen returned with the stroke pen by the brush converter. Dashed outlines draw it
        /// first, underneath the dashes.
        /// </summary>
        private Pen? backPen;
        private DrawingContext context;
        /// <summary>
        /// Arrow style codes set by SetPen. Only values 1 to 4 count as markers.
        /// </summary>
        private int endArrow;
        /// <summary>
        /// Used only as a holder for the current fill brush. Its Brush stays null until SetBrush,
        /// so shapes are unfilled before then.
        /// </summary>
        private Pen fillBrush;
        /// <summary>
        /// Holds the brush for the unfilled part of a fill-level shape.
        /// </summary>
        private Pen fillLevelBackground;
        private FillLevelHelper fillLevelHelper;
        /// <summary>
        /// Original fill brush kept so UpdateBySize can re-fit a gradient to each shape's bounds.
        /// </summary>
        private BRASANO.Core.Contracts.IBrush? gradientBrush;
        /// <summary>
        /// Original stroke brush kept for gradient re-fitting. It is set only when SetPen obtained
        /// a pen.
        /// </summary>
        private BRASANO.Core.Contracts.IBrush? gradientStrokePen;
        private int startArrow;
        /// <summary>
        /// Null until SetPen obtains a fore pen from the brush converter.
        /// </summary>
        private Pen? strokePen;
        private bool useFillLevel;
        private bool useFillPosition;

        #endregion fields

        public Graphic2D(DrawingContext context)
        {
            this.context = context;
            useFillLevel = false;
            useFillPosition = false;
            startArrow = 0;
            endArrow = 0;
            fillLevelHelper = new FillLevelHelper();
            fillBrush = new Pen();
            fillLevelBackground = new Pen();
        }

        #region IGraphic2D Members

        /// <summary>
        /// Clears only the flags. FillLevelHelper keeps its values until the next SetFillLevel.
        /// </summary>
        public void ClearFillLevel()
        {
            useFillLevel = false;
            useFillPosition = false;
        }

        public void DrawArc(int pointX, int pointY, int width, int height, int startAngle, int endAngle)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            // A negative width or height flips the box back to its start. For example, x 50 with w
            // -20 becomes x 30 with w 20.
            if (w < 0)
            {
                w *= -1;
                x -= w;
            }
            if (h < 0)
            {
                h *= -1;
                y -= h;
            }

            // With arrows, GeometryHelper returns the arc plus arrowheads as an outline shape.
            // That shape is filled with the pen's brush and has no pen.
            if (HasMarker())
            {
                var arc = GeometryHelper.CreateArcGeometry(x, y, w, h, startAngle, endAngle, strokePen, startArrow, endArrow);
                Rect bounds = arc.Bounds;
                UpdateBySize((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height, false);
                if (IsStrokePattern())
                {
                    // For dashed pens, the plain arc is trimmed for the arrows and drawn with
                    // backPen beneath the filled marker shape.
                    var rimCircle = GeometryHelper.CreateArcGeometry(x, y, w, h, startAngle, endAngle);
                    rimCircle = GeometryHelper.AdjustedGeometry(
                        rimCircle,
                        startArrow,
                        endArrow,
                        backPen);
                    context.DrawGeometry(null, backPen, rimCircle);
                    context.DrawGeometry(strokePen.Brush, null, arc);
                }
                else
                {
                    context.DrawGeometry(strokePen.Brush, null, arc);
                }
                return;
            }
            {
                // Without markers the arc is only stroked, never filled.
                var arc = GeometryHelper.CreateArcGeometry(x, y, w, h, startAngle, endAngle);
                Rect bounds = arc.Bounds;
                UpdateBySize((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height, false);
                if (IsStrokePattern())
                {
                    context.DrawGeometry(null, backPen, arc);
                    context.DrawGeometry(null, strokePen, arc);
                }
                else
                {
                    context.DrawGeometry(null, strokePen, arc);
                }
            }
        }

        public void DrawArch(int pointX, int pointY, int width, int height, int insideRadius, int startAngle, int endAngle)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            // A non-positive size draws nothing; no flipping is done here.
            if (w <= 0 || h <= 0)
            { return; }
            // An inside radius of zero or less turns the arch into a pie.
            if (insideRadius <= 0)
            {
                DrawPie(x, y, w, h, startAngle, endAngle);
                return;
            }
            var angle = GeometryHelper.SweepAngle(startAngle, endAngle);
            // An inside radius of 180 or more with a non-zero sweep is drawn as a plain arc.
            if (insideRadius >= 180 && angle != 0)
            {
                DrawArc(x, y, w, h, startAngle, endAngle);
                return;
            }

            // Pen thickness and dashed state go into the geometry, so the shape is built with the
            // stroke in mind.
            var g = GeometryHelper.CreateArchGeometry(
                x,
                y,
                w,
                h,
                insideRadius,
                startAngle,
                endAngle,
                strokePen?.Thickness ?? 0,
                strokePen?.HasPattern() ?? false);
            Rect bounds = g.Bounds;
            UpdateBySize((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);

            if (!useFillLevel)
            {
                if (IsStrokePattern())
                {
                    context.DrawGeometry(fillBrush.Brush, backPen, g);
                    context.DrawGeometry(null, strokePen, g);
                }
                else
                {
                    context.DrawGeometry(fillBrush.Brush, strokePen, g);
                }
            }
            else
            {
                // Fill-level route for the arch's box.
                Rect clipRect = fillLevelHelper.ClipRect(x, y, w, h);
                DrawFillLevelGeometry(x, y, w, h, g, clipRect);
            }
        }

        public void DrawConvexPolygon(int pointX, int pointY, int width, int height, object points, int count, bool zeroRadius = false)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            if (w < 0)
            {
                w *= -1;
                x -= w;
            }
            if (h < 0)
            {
                h *= -1;
                y -= h;
            }

            // Points must be an IList<Point> relative to (x,y). An empty or other list draws
            // nothing.
            if (!(points is IList<Point> pts) || !pts.Any())
            { return; }
            // The matching Pop is at the end of the method. That is why UpdateBySize and the clip
            // rectangles below use (0,0) as the box corner.
            var transform = new TranslateTransform(x, y); //  transform the shape and operate in (0,0) coordination
            context.PushTransform(transform);
            UpdateBySize(0, 0, w, h);

            // The closed figure starts at the first point and draws a line to each later one.
            var figure = new PathFigure
            {
                StartPoint = pts.First(),
                IsClosed = true
            };
            foreach (Point pt in pts.Skip(1))
            { GeometryHelper.LineTo(figure, pt); }
            var geometry = new PathGeometry();

            // With zeroRadius a clone of the stroke pen gets MiterLimit 0, so the shared strokePen
            // keeps its own setting.
            void DrawContextGeometry(System.Windows.Media.Brush? brush)
            {
                if (zeroRadius)
                {
                    var clone = strokePen.Clone();
                    clone.MiterLimit = 0;
                    context.DrawGeometry(brush, clone, geometry);
                }
                else
                { 
                    context.DrawGeometry(brush, strokePen, geometry); 
                }
            }

            geometry.Figures.Add(figure);
            if (!useFillLevel)
            {
                if (!IsStrokePattern())
                {
                    DrawContextGeometry(fillBrush.Brush);
                }
                else
                {
                    context.DrawGeometry(fillBrush.Brush, backPen, geometry);
                    DrawContextGeometry(null);
                }
            }
            else
            {
                Rect clipArea;
                // Fill-position mode clips to the rectangle from SetFillPositonMinMax. Otherwise
                // the whole w×h box is passed to the helper.
                if (useFillPosition)
                {
                    var minMax = fillLevelHelper.FillPositonMinMax();
                    var xMin = minMax.Item1;
                    var xMax = minMax.Item2;
                    var yMin = minMax.Item3;
                    var yMax = minMax.Item4;

                    clipArea = fillLevelHelper.ClipRect(xMin, yMin, xMax - xMin, yMax - yMin);
                }
                else
                {
                    clipArea = fillLevelHelper.ClipRect(0, 0, w, h);
                }
                // Same order as DrawFillLevelGeometry: background, clipped fill, then outline. The
                // outline goes through DrawContextGeometry so zeroRadius still applies.
                context.DrawGeometry(fillLevelBackground.Brush, backPen, geometry);
                context.PushClip(new RectangleGeometry(clipArea));
                context.DrawGeometry(fillBrush.Brush, backPen, geometry);
                context.Pop();
                DrawContextGeometry(null);
            }

            context.Pop();
        }

        /// <summary>
        /// Unlike DrawPath, the path is drawn at its current size with no AdjustSizeTo call.
        /// </summary>
        public void DrawCosmeticPath(
            object path,
            int pointX,
            int pointY)
        {
            if (!(path is IPath g)) return;
            DrawPathInternal(
                g,
                pointX,
                pointY);
        }

        public void DrawDoughnut(int pointX, int pointY, int width, int height, int insideRadius)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            // A non-positive size draws nothing.
            if (w <= 0 || h <= 0)
            { return; }
            UpdateBySize(x, y, w, h);
            // Pen thickness goes into the ring geometry.
            Geometry g = GeometryHelper.CreateDoughnutGeometry(x, y, w, h, insideRadius, strokePen?.Thickness ?? 0);

            if (!useFillLevel)
            {
                if (IsStrokePattern())
                {
                    context.DrawGeometry(fillBrush.Brush, backPen, g);
                    context.DrawGeometry(null, strokePen, g);
                }
                else
                {
                    context.DrawGeometry(fillBrush.Brush, strokePen, g);
                }
            }
            else
            {
                Rect clipRect = fillLevelHelper.ClipRect(x, y, w, h);
                DrawFillLevelGeometry(x, y, w, h, g, clipRect);
            }
        }

        public void DrawEllipse(int pointX, int pointY, int width, int height)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            if (w < 0)
            {
                w *= -1;
                x -= w;
            }
            if (h < 0)
            {
                h *= -1;
                y -= h;
            }

            UpdateBySize(x, y, w, h);
            if (!useFillLevel)
            {
                // The ellipse is drawn from the box centre with half the width and height as
                // radii.
                Rect rect = new Rect(x, y, w, h);
                if (IsStrokePattern())
                {
                    context.DrawEllipse(fillBrush.Brush, backPen, rect.Center(), rect.Width / 2, rect.Height / 2);
                    context.DrawEllipse(null, strokePen, rect.Center(), rect.Width / 2, rect.Height / 2);
                }
                else
                {
                    context.DrawEllipse(fillBrush.Brush, strokePen, rect.Center(), rect.Width / 2, rect.Height / 2);
                }
            }
            else
            {
                Rect clipRect = fillLevelHelper.ClipRect(x, y, w, h);
                // Fill-level mode needs a geometry, so the ellipse is rebuilt as an
                // EllipseGeometry.
                var g = new EllipseGeometry(new Rect(x, y, w, h));
                DrawFillLevelGeometry(x, y, w, h, g, clipRect);
            }
        }

        public void DrawImage(object image, int pointX, int pointY, int width, int height, bool disableTransform, bool smooth = true)
        {
            // Only BRASANOImage objects are drawn.
            if (!(image is BRASANOImage data))
            { return; }
            DrawImageShared(data, pointX, pointY, width, height, disableTransform, smooth, 1);
        }

        /// <summary>
        /// Draws only when GetImage returns a BitmapImage. Negative sizes flip the box as in the
        /// shape methods.
        /// </summary>
        public void DrawImageShared(BRASANOImage data, int pointX, int pointY, int width, int height, bool disableTransform, bool smooth, int proportionalMode = 1)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            if (w < 0)
            {
                w *= -1;
                x -= w;
            }
            if (h < 0)
            {
                h *= -1;
                y -= h;
            }

            if (data.GetImage() is not BitmapImage i)
            { return; }

            Rect rect;
            // disableTransform draws the image at its own Width and Height instead of the given
            // box.
            if (disableTransform)
            {
                rect = new Rect(x, y, i.Width, i.Height);
            }
            else
            {
                rect = new Rect(x, y, w, h);
            }
            if (useFillLevel)
            {
                // Fill-level mode paints the background over the whole box, then shows the image
                // only inside the helper's clip rectangle.
                Rect clipRect = fillLevelHelper.ClipRect(x, y, w, h);

                context.DrawRectangle(fillLevelBackground.Brush, null, new Rect(x, y, w, h));
                context.PushClip(new RectangleGeometry(clipRect));
                context.DrawImage(i, rect);
                context.Pop();
            }
            else
            {
                context.DrawImage(i, rect);
            }
        }

        public void DrawLine(int pointX1, int pointY1, int pointX2, int pointY2)
        {
            // Bounds include the pen width. A fresh default Pen stands in when no stroke pen is
            // set.
            var bound = Stroker.boundingRectIncludePenWidth(pointX1, pointY1, pointX2, pointY2, strokePen ?? new Pen());
            UpdateBySize((int)bound.X, (int)bound.Y, (int)bound.Width, (int)bound.Height);
            if (this.HasMarker())
            {
                // With arrows the line and its arrowheads become one filled outline shape.
                Geometry line = GeometryHelper.CreateLineGeometry(pointX1, pointY1, pointX2, pointY2, strokePen, startArrow, endArrow);
                if (IsStrokePattern())
                {
                    // Dashed case: the plain line is trimmed for the arrows and drawn with backPen
                    // under the filled marker shape.
                    var rimLine = GeometryHelper.CreateLineGeometry(pointX1, pointY1, pointX2, pointY2);
                    rimLine = GeometryHelper.AdjustedGeometry(
                        rimLine, startArrow, endArrow, backPen);
                    context.DrawGeometry(backPen?.Brush, backPen, rimLine);
                    context.DrawGeometry(strokePen.Brush, null, line);
                }
                else
                {
                    context.DrawGeometry(strokePen.Brush, null, line);
                }
            }
            else
            {
                Point startPt = new Point(pointX1, pointY1);
                Point endPt = new Point(pointX2, pointY2);

                if (IsStrokePattern())
                {
                    context.DrawLine(backPen, startPt, endPt); // 绘制没有样式线条，效果类似彩虹条。
                    context.DrawLine(strokePen, startPt, endPt);
                }
                else
                {
                    context.DrawLine(strokePen, startPt, endPt);
                }
            }
        }

        public void DrawPath(object path, int pointX, int pointY)
        {
            // The path is first fitted to its own natural size, then drawn at (x, y).
            if (!(path is IPath g))
            { return; }
            g.AdjustSizeTo();

            DrawPathInternal(g, pointX, pointY);
        }

        public void DrawPath(object path, int pointX, int pointY, int width, int height)
        {
            if (!(path is IPath g))
            { return; }
            // The path is scaled to the given width and height before drawing.
            g.AdjustSizeTo(width, height);

            DrawPathInternal(g, pointX, pointY);
        }

        public void DrawPie(int pointX, int pointY, int width, int height, int startAngle, int endAngle)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            if (w < 0)
            {
                w *= -1;
                x -= w;
            }
            if (h < 0)
            {
                h *= -1;
                y -= h;
            }

            UpdateBySize(x, y, w, h);
            // The dashed state goes into the pie geometry.
            Geometry g = GeometryHelper.CreatePieGeometry(x, y, w, h, startAngle, endAngle, this.IsStrokePattern());

            if (!useFillLevel)
            {
                if (this.IsStrokePattern())
                {
                    context.DrawGeometry(fillBrush.Brush, backPen, g);
                    context.DrawGeometry(null, strokePen, g);
                }
                else
                {
                    context.DrawGeometry(fillBrush.Brush, strokePen, g);
                }
            }
            else
            {
                Rect clipRect = fillLevelHelper.ClipRect(x, y, w, h);
                this.DrawFillLevelGeometry(x, y, w, h, g, clipRect);
            }
        }

        public void DrawRectangle(
            int pointX,
            int pointY,
            int width,
            int height,
            int cornerLeft,
            int cornerTop,
            int cornerRight,
            int cornerBottom,
            int cornerType = 1)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            if (w < 0)
            {
                w *= -1;
                x -= w;
            }
            if (h < 0)
            {
                h *= -1;
                y -= h;
            }

            // Negative corner sizes become 0.
            cornerLeft = cornerLeft < 0 ? 0 : cornerLeft;
            cornerTop = cornerTop < 0 ? 0 : cornerTop;
            cornerRight = cornerRight < 0 ? 0 : cornerRight;
            cornerBottom = cornerBottom < 0 ? 0 : cornerBottom;
            UpdateBySize(x, y, w, h);
            // Only corner types 1 and 2 keep their corners. For example, type 3 draws square
            // corners.
            if (cornerType != 2 && cornerType != 1)
            {
                cornerLeft = cornerTop = cornerRight = cornerBottom = 0;
            }
            Geometry g = GeometryHelper.CreateRectangleGeometry(x, y, w, h, cornerLeft, cornerTop, cornerRight, cornerBottom, cornerType);
            if (!useFillLevel)
            {
                if (IsStrokePattern())
                {
                    context.DrawGeometry(fillBrush.Brush, backPen, g);
                    context.DrawGeometry(null, strokePen, g);
                }
                else
                {
                    context.DrawGeometry(fillBrush.Brush, strokePen, g);
                }
            }
            else
            {
                Rect clipRect = fillLevelHelper.ClipRect(x, y, w, h);
                DrawFillLevelGeometry(x, y, w, h, g, clipRect);
            }
        }

        public void DrawTextEqualinterval(string text, int pointX, int pointY, int width, int height, int format, object textOption)
        {
            // Forwards to DrawText with the same box and options.
            DrawText(text, pointX, pointY, width, height, textOption);
        }

        public void RestorePainter()
        {
            // Pops the most recent push, which may be a transform or clip from SetNewClip,
            // SetTransform, Translate or a draw method.
            context.Pop();
        }

        /// <summary>
        /// Records nothing; the pushes on the context act as the save points.
        /// </summary>
        public void SavePainter()
        {
        }

        public void SetBrush(BRASANO.Core.Contracts.IBrush brush)
        {
            // The fore brush fills shapes, and the full brush is kept so gradients can be
            // re-fitted.
            fillBrush.Brush = brush.ForeBrush;
            gradientBrush = brush;
        }

        public void SetFillLevel(int horizontalFill, int horizontalPoint, int verticalFill, int verticalPoint, BRASANO.Core.Contracts.IBrush backColor)
        {
            // Turns on fill-level mode for every later fill until ClearFillLevel.
            useFillLevel = true;
            fillLevelBackground.Brush = backColor.ForeBrush;
            fillLevelHelper.SetFillLevel(horizontalFill, horizontalPoint, verticalFill, verticalPoint);
        }

        public void SetFillPositonMinMax(double dbMinX, double dbMaxX, double dbMinY, double dbMaxY)
        {
            // Only DrawConvexPolygon reads this mode.
            useFillPosition = true;
            fillLevelHelper.SetFillPositonMinMax(dbMinX, dbMaxX, dbMinY, dbMaxY);
        }

        public void SetNewClip(int pointX, int pointY, int width, int height, int mode = 1)
        {
            // Negative sizes become 0, giving an empty clip that hides later drawing until
            // RestorePainter pops it.
            if (width < 0)
            { width = 0; }
            if (height < 0)
            { height = 0; }

            context.PushClip(new RectangleGeometry(new Rect(pointX, pointY, width, height)));
        }

        public void SetPen(BRASANO.Core.Contracts.IBrush brush, int thickness, dynamic? arrowStyle = null, int capStyle = 2, int penLineJoin = 0)
        {
            // Thickness is kept within 1..100.
            if (thickness < 1) thickness = 1;
            if (thickness > 100) thickness = 100;
            // All pen state is cleared first. If the converter yields no fore pen, shapes are
            // drawn with no stroke.
            strokePen = null;
            backPen = null;
            gradientStrokePen = null;
            var pens = DependencyProvider.BrushConverter.ConvertToStrokePens(brush, thickness, capStyle, penLineJoin);
            if (pens?.ForePen is not null)
            {
                strokePen = pens.ForePen;
                gradientStrokePen = brush;
                backPen = pens.BackPen;
            }

            startArrow = 0;
            endArrow = 0;
            // arrowStyle is read by its "StartStyle" and "EndStyle" keys. Missing entries leave
            // the arrow at 0, which means no marker.
            if (arrowStyle != null)
            {
                if (arrowStyle["StartStyle"] != null)
                {
                    startArrow = (int)arrowStyle["StartStyle"];
                }
                if (arrowStyle["EndStyle"] != null)
                {
                    endArrow = (int)arrowStyle["EndStyle"];
                }
            }
        }

        public void SetPenBT(BRASANO.Core.Contracts.IBrush color, int width, string? dashPattern)
        {
            SetPen(color, width, null);
            if (string.IsNullOrEmpty(dashPattern) || strokePen is null)
            { return; }
            // The pattern is space-separated numbers in invariant culture. For example, "4 2"
            // gives dash 4 and gap 2.
            strokePen.DashStyle = new DashStyle(); // #0 实线
            string[] dps = dashPattern.Split(' ');
            try
            {
                foreach (string dp in dps)
                { strokePen.DashStyle.Dashes.Add(double.Parse(dp, CultureInfo.InvariantCulture)); }
            }
            catch
            { strokePen.DashStyle = null; }
        }

        /// <summary>
        /// 转换xy轴
        /// </summary>
        public void SetTransform(float m11, float m12, float m21, float m22, float offsetX, float offsetY)
        {
            // m12 and m21 are negated. A matrix given as (cos, sin, -sin, cos) is therefore
            // applied as the opposite rotation.
            context.PushTransform(new MatrixTransform(m11, -m12, -m21, m22, offsetX, offsetY));
        }

        public void SetTransform(object matrix, bool combine = false)
        {
            // Only an ITransform whose implementation is a WPF Transform is pushed; anything else
            // pushes nothing.
            if (!(matrix is ITransform g && g.GetImplementation() is Transform t))
            { return; }
            context.PushTransform(t);
        }

        public void Translate(double deltaX, double deltaY)
        {
            context.PushTransform(new TranslateTransform(deltaX, deltaY));
        }

        #endregion IGraphic2D Members

        #region methods

        /// <summary>
        /// Arrow codes 1 to 4 are markers; other values draw a plain end.
        /// </summary>
        private static bool HasMarker(int style)
        {
            return style == 1
                || style == 2
                || style == 3
                || style == 4;
        }

        private static PenLineJoin LineJoin(int penLineJoin)
        {
            // Defined enum values pass through and anything else becomes Miter. For example, 5
            // gives Miter.
            return Enum.IsDefined(typeof(PenLineJoin), penLineJoin) ? (PenLineJoin)penLineJoin : PenLineJoin.Miter;
        }

        /// <summary>
        /// Background fill first, then the fill brush inside the clip, both outlined with backPen.
        /// The unclipped stroke-pen outline goes last so it sits on top.
        /// </summary>
        private void DrawFillLevelGeometry(int x, int y, int w, int h, Geometry geometry, Rect clipArea)
        {
            context.DrawGeometry(fillLevelBackground.Brush, backPen, geometry);
            context.PushClip(new RectangleGeometry(clipArea));
            context.DrawGeometry(fillBrush.Brush, backPen, geometry);
            context.Pop();

            context.DrawGeometry(null, strokePen, geometry);
        }

        private void DrawPathInternal(
            IPath path,
            int x,
            int y)
        {
            // A path with no figures draws nothing and pushes nothing.
            if (!path.Path.Figures.Any())
              return;
            // The translation is popped at the end of the method, so all drawing in between uses
            // path coordinates.
            context.PushTransform(new TranslateTransform(x, y));
            if (HasMarker())
            {
                DrawScaledPath(path);
            }
            else
            {
                // Bounds come from control points, rounded by adding 0.5 before truncating. For
                // example, 10.6 becomes 11.
                Rect rect = PathGeometryHelper.ControlPointRect(path.Path);
                double rx = rect.X + 0.5;
                double ry = rect.Y + 0.5;
                double rw = rect.Width + 0.5;
                double rh = rect.Height + 0.5;
                UpdateBySize((int)rx, (int)ry, (int)rw, (int)rh);

                if (useFillLevel)
                {
                    // The fill-level clip starts at the path origin (0,0) with the bounds' size.
                    Rect clipRect = fillLevelHelper.ClipRect(0, 0, rect.Width, rect.Height);
                    DrawFillLevelGeometry(x, y, (int)rect.Width, (int)rect.Height, path.Path, clipRect);
                }
                else if (IsStrokePattern())
                {
                    DrawGeometryUsingStrokeAndBackPen(path, rect);
                }
                else
                {
                    context.DrawGeometry(fillBrush.Brush, strokePen, path.Path);
                }
            }

           context.Pop();
        }

        /// <summary>
        /// Draws the fill under backPen, then the stroke pen's outline alone. Large paths use
        /// cloned solid pens so the shared pens keep their dashes.
        /// </summary>
        private void DrawGeometryUsingStrokeAndBackPen(IPath path, Rect rect)
        {
            var isLargePath = IsLargePath(rect);

            Pen? cloneBack = backPen;
            Pen? cloneStroke = strokePen;

            if (isLargePath && cloneBack is not null)
            {
                cloneBack = cloneBack.Clone();
                cloneBack.DashStyle = DashStyles.Solid;
            }

            if (isLargePath && cloneStroke is not null)
            {
                cloneStroke = cloneStroke.Clone();
                cloneStroke.DashStyle = DashStyles.Solid; // Large pattern in dash style causes excessive memory usage.
            }

            context.DrawGeometry(fillBrush.Brush, cloneBack, path.Path);
            context.DrawGeometry(null, cloneStroke, path.Path);
        }

        private void DrawScaledPath(IPath path)
        {
            // A null transformed geometry draws nothing.
            PathGeometry? scaled = GeometryHelper.TransformedGeometry(path.Path);
            if (scaled is null)
            { return; }

            // Builds the path plus arrowheads as a filled outline shape. Its render bounds with
            // the stroke pen size the gradients.
            PathGeometry halfPath = GeometryHelper.CreatePathGeometry(scaled, startArrow, endArrow, strokePen);
            Rect bounds = halfPath.GetRenderBounds(strokePen);
            UpdateBySize((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);

            if (IsStrokePattern())
            {
                // Only backPen is made solid for large paths. The marker shape is filled, not
                // stroked.
                var isLargePath = IsLargePath(scaled.Bounds);

                Pen? cloneStroke = backPen;
                if (isLargePath && cloneStroke is not null)
                {
                    cloneStroke = cloneStroke.Clone();
                    cloneStroke.DashStyle = DashStyles.Solid;
                }

                var rimPath = GeometryHelper.AdjustedGeometry(scaled, startArrow, endArrow, backPen);
                context.DrawGeometry(null, cloneStroke, rimPath);
                context.DrawGeometry(strokePen.Brush, null, halfPath);
            }
            else
            {
                context.DrawGeometry(strokePen.Brush, null, halfPath);
            }
        }

        private static bool IsLargePath(Rect pathBounds)
        {
            // Either dimension over 131070 counts as large.
            return pathBounds.Width > 131070d ||
                pathBounds.Height > 131070d;
        }

        private bool HasMarker()
        {
            // Either arrow style counts only when a stroke pen is set.
            return
            (strokePen is not null) && (HasMarker(startArrow) || HasMarker(endArrow));
        }

        private bool IsStrokePattern()
        {
            // Any DashStyle object other than DashStyles.Solid counts as a pattern.
            return (strokePen is not null) && (strokePen.DashStyle is not null) && (strokePen.DashStyle != DashStyles.Solid);
        }

        private void UpdateBySize(int x, int y, int w, int h, bool isLogical = true)
        {
            // Gradient brushes are rebuilt for the given box. If the converter is absent or
            // returns nothing, the original fore brush is used.
            if (IsGradient(gradientBrush))
            {
                var brush = DependencyProvider.BrushConverter?.SetBoundingBox(gradientBrush, new Rect(x, y, w, h));
                fillBrush.Brush = brush?.ForeBrush ?? gradientBrush.ForeBrush;
            }
            if (IsGradient(gradientStrokePen))
            {
                var brush = DependencyProvider.BrushConverter?.SetBoundingBox(gradientStrokePen, new Rect(x, y, w, h));
                strokePen.Brush = brush?.ForeBrush ?? gradientStrokePen.ForeBrush;
            }
        }

        private static bool IsGradient(BRASANO.Core.Contracts.IBrush? brush)
        {
            if (brush == null)
                return false;

            // Only linear and radial gradients need re-fitting.
            return brush.BrushType == BrushType.LinearGradient || brush.BrushType == BrushType.RadialGradient;
        }
        #endregion methods
    }
}
