/*
 * Builds a WPF PathGeometry from a command string of M, L, C and Z letters whose coordinates come
 * from an integer array, then lets callers extend it, rescale it to a target size and read its
 * points back. The original geometry is built lazily on first use, and building it also stores it
 * in the path field. MoveTo, LineTo, ArcTo and CubicTo append to the last figure of that original
 * and point path back at it. AdjustSizeTo puts a ScaleTransform on path that maps the view box
 * (100 by 100 unless SetViewBox changes it) to the requested size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

namespace BRASANO.Core.Internals
{
    public class PathPrimitive : IPath
    {
        /// <summary>
        /// Geometry parsed from commands and data on first access; later drawing calls change this
        /// same instance.
        /// </summary>
        private readonly Lazy<PathGeometry> lazyOriginalPath;
        private PathGeometry originalPath => lazyOriginalPath.Value;

        /// <summary>
        /// Command letters read one at a time; letters other than M, L, C, Z and z are skipped
        /// without consuming data.
        /// </summary>
        private readonly string commands;
        /// <summary>
        /// Flat coordinate list consumed in order: two values for each M or L, six for each C.
        /// </summary>
        private readonly int[] data;
        /// <summary>
        /// Geometry returned by Path; it can be the original itself or a geometry set up by
        /// AdjustSizeTo.
        /// </summary>
        private PathGeometry path;
        /// <summary>
        /// Coordinate space of the data, used as the divisor when scaling to a target size.
        /// </summary>
        private Size viewBox;

        /// <summary>
        /// With an empty command string no data is read, and the built geometry is the single
        /// placeholder figure at the origin.
        /// </summary>
        public PathPrimitive() : this(null, "")
        {
        }

        public PathPrimitive(int[] cmdData, string cmdString, int moveDx = 0, int moveDy = 0)
        {
            data = cmdData;
            commands = cmdString;
            MoveDx = moveDx;
            MoveDy = moveDy;
            lazyOriginalPath = new Lazy<PathGeometry>(
                () =>
                {
                    //Generate path
                    path = new PathGeometry();
                    // Figure still open; it is added to the path at the next M, at a Z or at the
                    // end of the string.
                    var figure = default(PathFigure);
                    // Read position in data, advanced only when a command has all the values it
                    // needs.
                    var index = 0;
                    var lastX = 0;
                    var lastY = 0;
                    foreach (var ch in commands)
                    {
                        switch (ch)
                        {
                            case 'M':
                                // With fewer than two values left the move is dropped and index
                                // stays put, so any later L or C fails its own check too.
                                if (data.Count() <= index + 1)
                                {
                                    break;
                                }

                                // Starting a new figure keeps the previous open one rather than
                                // discarding it.
                                if (figure != null)
                                {
                                    path.Figures.Add(figure);
                                }

                                figure = new PathFigure();
                                lastX = data[index];
                                lastY = data[index + 1];
                                figure.StartPoint = new Point(lastX, lastY);
                                index += 2;
                                break;

                            case 'L':
                                if (data.Count() <= index + 1)
                                {
                                    break;
                                }

                                // Before any M there is no figure, so the line is lost but its two
                                // values are still consumed; with commands "LML" and data
                                // 1,2,3,4,5,6 the figure starts at (3,4) with one line to (5,6).
                                figure?.Segments.Add(new LineSegment { Point = new Point(data[index], data[index + 1]) });
                                index += 2;
                                break;

                            case 'C':
                                if (data.Count() <= index + 5)
                                {
                                    break;
                                }

                                // Six values in order: first control point, second control point,
                                // end point.
                                var segment = new BezierSegment
                                {
                                    Point1 = new Point(data[index], data[index + 1]),
                                    Point2 = new Point(data[index + 2], data[index + 3]),
                                    Point3 = new Point(data[index + 4], data[index + 5])
                                };
                                figure?.Segments.Add(segment);
                                index += 6;
                                break;

                            case 'Z':
                            case 'z':
                                // Closing adds the figure and clears it, so an L or C after it
                                // without a new M is dropped and a second Z does nothing.
                                if (figure != null)
                                {
                                    figure.IsClosed = true;
                                    path.Figures.Add(figure);
                                    figure = null;
                                }

                                break;
                        }
                    }

                    if (figure != null)
                    {
                        path.Figures.Add(figure);
                    }

                    // A placeholder figure keeps at least one figure in the path, which the
                    // drawing methods need because they return early when there is no last figure.
                    if (!path.Figures.Any())
                    {
                        path.Figures.Add(new PathFigure { StartPoint = new Point(0, 0) });
                    }

                    return path;
                });
            // With no SetViewBox call, a requested size of 200 by 50 scales by 2 and 0.5.
            viewBox = new Size(100, 100);
        }

        public int Height => (int)viewBox.Height;

        public int MoveDx { get; set; }

        public int MoveDy { get; set; }

        /// <summary>
        /// Forces the lazy build while path is still null.
        /// </summary>
        public PathGeometry Path => path ?? originalPath;

        public int Width => (int)viewBox.Width;

        /// <summary>
        /// Rescales to width by height, then maps the offset through the inverse scale back into
        /// view-box units. With a 100 by 100 view box, a size of 50 by 50 and offset (10, 20), the
        /// scale is 0.5 and the result is (20, 40), with fractions truncated. A zero scale has no
        /// inverse, so the result is (0, 0).
        /// </summary>
        public System.Drawing.Point AdjustDifference(int width, int height, int offsetX, int offsetY)
        {
            AdjustSizeTo(width, height);
            if (path?.Transform?.Inverse == null)
            {
                return new System.Drawing.Point();
            }
            var p = path.Transform.Inverse.Transform(new Point(offsetX, offsetY));
            return new System.Drawing.Point((int)p.X, (int)p.Y);
        }

        /// <summary>
        /// Rebuilds path from the original geometry's figures, fill rule and transform.
        /// </summary>
        public void AdjustSizeTo()
        {
            path = new PathGeometry();
            path.Figures = originalPath.Figures;
            path.FillRule = originalPath.FillRule;
            path.Transform = originalPath.Transform;
        }

        public void AdjustSizeTo(int width, int height)
        {
            //El viewbox tiene based en 0,0 por lo tanto si el ancho es 0    no es posible calcular el factor de escala
            AdjustSizeTo();
            // An int over the double view-box side gives a fractional ratio: a 100 by 100 view box
            // and a size of 50 by 200 give ScaleTransform(0.5, 2).
            double scaleX = 0;
            double scaleY = 0;
            if (viewBox.Width != 0)
            {
                scaleX = width / viewBox.Width;
            }

            if (viewBox.Height != 0)
            {
                scaleY = height / viewBox.Height;
            }

            // Replaces any earlier transform, so scales from repeated calls never accumulate.
            path.Transform = new ScaleTransform(scaleX, scaleY);
        }

        /// <summary>
        /// Works on the last figure of the original; if that figure already has segments, a fresh
        /// figure is set up and appended after it, as MoveToD does.
        /// </summary>
        public void ArcMoveToD(double pointX, double pointY, double width, double height, double angle)
        {
            var current = originalPath.Figures.LastOrDefault();
            if (current == null)
            {
                return;
            }

            var figure = current;
            var addFirst = false;
            if (current.Segments.Any())
            {
                figure = new PathFigure();
                addFirst = true;
            }

            // A non-positive width or height means there is no ellipse, so it falls back to a
            // plain move.
            if (width <= 0 || height <= 0)
            {
                GeometryHelper.MoveTo(figure, pointX, pointY);
            }
            else
            {
                GeometryHelper.ArcMoveTo(figure, pointX, pointY, width, height, angle);
            }

            if (addFirst)
            {
                originalPath.Figures.Add(figure);
            }
            // Points path back at the original, dropping any geometry AdjustSizeTo set up until it
            // is called again.
            path = originalPath;
        }

        public void ArcTo(int pointX, int pointY, int width, int height, int startAngle, int sweepLength)
        {
            ArcToD(pointX, pointY, width, height, startAngle, sweepLength);
        }

        public void ArcToD(double pointX, double pointY, double width, double height, double startAngle, double sweepLength)
        {
            // Appends to the last figure of the original and does nothing if there is none.
            var current = originalPath.Figures.LastOrDefault();
            if (current == null)
            {
                return;
            }

            GeometryHelper.ArcTo(current, pointX, pointY, width, height, startAngle, sweepLength);
            path = originalPath;
        }

        public void CloseSubpath()
        {
            // Uses Path rather than the original, so it closes the last figure of whatever
            // geometry path holds.
            var lastFigure = Path.Figures.LastOrDefault();
            if (lastFigure != null)
            {
                lastFigure.IsClosed = true;
            }
        }

        public void CubicTo(int controlX1, int controlY1, int controlX2, int controlY2, int endX, int endY)
        {
            var figure = originalPath.Figures.LastOrDefault();
            if (figure == null)
            {
                return;
            }

            GeometryHelper.CubicTo(figure, new Point(controlX1, controlY1), new Point(controlX2, controlY2), new Point(endX, endY));
            path = originalPath;
        }

        public Rect GetBoundingArea(int left, int top, int right, int bottom)
        {
            // The four arguments are not used; the result is the bounds of the current geometry.
            return Path.Bounds;
        }

        /// <summary>
        ///     Retrieves a point value from data.
        /// </summary>
        /// <param name="index">
        ///     An int.
        /// </param>
        /// <returns>
        ///     A Point.
        /// </returns>
        public System.Drawing.Point GetElementAt(int index)
        {
            // Reads raw data, not the built geometry: element 1 is data[2] and data[3]. Missing
            // values become 0, so an index past the end or a null array gives (0, 0).
            var indexes = (data ?? new int[0]).Skip(index * 2).Take(2);
            return new System.Drawing.Point(indexes.ElementAtOrDefault(0), indexes.ElementAtOrDefault(1));
        }

        /// <summary>
        ///     Returns the total number of coordinate points in path.
        /// </summary>
        /// <returns>
        ///     An int.
        /// </returns>
        public int GetElementCount()
        {
            // An odd trailing value is ignored: five values give two elements.
            return (data?.Length ?? 0) / 2;
        }

        public int GetFillRule()
        {
            // Nonzero maps to 1 and every other rule to 0, matching the mapping in SetFillRule.
            return Path.FillRule == FillRule.Nonzero ? 1 : 0;
        }

        public IList<Point> GetPoints(int width, int height, bool isTransform)
        {
            // Reads path when called, after the rescale below, so with isTransform set the points
            // are in target-size units.
            Point GetPointToAdd(Point segmentPoint)
            {
                if (path.Transform != null && isTransform != false)
                {
                    return path.Transform.Transform(segmentPoint);
                }
                return segmentPoint;
            }
            AdjustSizeTo(width, height);
            var retValue = new List<Point>();
            foreach (var figure in path.Figures)
            {
                retValue.Add(GetPointToAdd(figure.StartPoint));
                foreach (var segment in figure.Segments)
                {
                    // Beziers add both control points and the end point; segment types other than
                    // lines and beziers add nothing.
                    if (segment is LineSegment lineSegment)
                    {
                        retValue.Add(GetPointToAdd(lineSegment.Point));
                    }
                    else if (segment is BezierSegment bezierSegment)
                    {
                        retValue.Add(GetPointToAdd(bezierSegment.Point1));
                        retValue.Add(GetPointToAdd(bezierSegment.Point2));
                        retValue.Add(GetPointToAdd(bezierSegment.Point3));
                    }
                }
            }
            return retValue;
        }

        public void LineTo(int pointX, int pointY)
        {
            LineToD(pointX, pointY);
        }

        public void LineToD(double pointX, double pointY)
        {
            var current = originalPath.Figures.LastOrDefault();
            if (current == null)
            {
                return;
            }

            GeometryHelper.LineTo(current, new Point(pointX, pointY));
            path = originalPath;
        }

        public void LineToD(double pointX, double pointY, double width, double height, double angle)
        {
            // With no positive size this is a plain line; otherwise it becomes an arc with angle
            // as the start angle and a sweep of 0.
            if (width <= 0 || height <= 0)
            {
                var current = originalPath.Figures.LastOrDefault();
                if (current == null)
                {
                    return;
                }

                GeometryHelper.LineTo(current, new Point(pointX, pointY));
                path = originalPath;
            }
            else
            {
                ArcToD(pointX, pointY, width, height, angle, 0);
            }
        }

        public void MoveTo(int pointX, int pointY)
        {
            MoveToD(pointX, pointY);
        }

        public void MoveToD(double pointX, double pointY)
        {
            var current = originalPath.Figures.LastOrDefault();
            if (current == null)
            {
                return;
            }

            // Adding a new figure keeps the existing segments, while an empty figure is simply
            // repositioned.
            if (current.Segments.Any())
            {
                //If segments have been added to current figure we start a new figure
                originalPath.Figures.Add(new PathFigure { StartPoint = new Point(pointX, pointY) });
            }
            else
            {
                GeometryHelper.MoveTo(current, pointX, pointY);
            }
            path = originalPath;
        }

        public void SetElementPositionAt(int id, double pointX, double pointY)
        {
        }

        public void SetElementPositionAtInt(int id, double pointX, double pointY)
        {
        }

        public void SetFillRule(int fillRule)
        {
            // Sets the rule on whichever geometry path holds, which is the original before any
            // other call.
            path = path ?? originalPath;
            path.FillRule = fillRule == 1 ? FillRule.Nonzero : FillRule.EvenOdd;
        }

        public void SetViewBox(int width, int height)
        {
            // Negative sizes clamp to 0, which later makes AdjustSizeTo scale that axis by 0.
            if (width < 0)
            {
                width = 0;
            }

            if (height < 0)
            {
                height = 0;
            }

            viewBox = new Size(width, height);
        }
    }
}
