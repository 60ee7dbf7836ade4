/*
 * Reads and rewrites the points at the two ends of a WPF PathFigure, and can pull those ends
 * inward so a stroke stops short of an end mark. Each public static method takes the figure's
 * first or last segment, looks up a handler by that segment's exact runtime type and delegates to
 * it. Only BezierSegment and LineSegment have handlers; any other segment type, or an empty
 * figure, gets a zero Point, a tuple of zero Points, or the figure unchanged. Handlers call back
 * into the static helpers to find where their segment starts.
 * AdjustedStartPoints/AdjustedEndPoints produce a three-point tuple in the same order that
 * SetStartPoints/SetEndPoints expect, so their results can be written straight back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BRASANO.Core.Internals
{
    internal static class PathGeometryHelper
    {
        /// <summary>
        /// Built once by the static constructor and only read afterwards. Keys are compared against
        /// GetType(), so a segment type must be registered exactly to be handled.
        /// </summary>
        static IDictionary<System.Type, IPathSegment> segments;

        static PathGeometryHelper()
        {
            segments = new Dictionary<System.Type, IPathSegment>
            {
                { typeof(BezierSegment), new BezierPathSegment() },
                { typeof(LineSegment), new LinePathSegment() },
            };
        }

        /// <summary>
        /// Returns the last segment's end moved inward for mark styles 1 and 2. Item1 is the new
        /// end point, Item2 the control point next to it and Item3 the control point farther from
        /// it, matching SetEndPoints. figure must be non-null; an empty figure or an unregistered
        /// last segment yields three zero Points.
        /// </summary>
        public static System.Tuple<Point, Point, Point> AdjustedEndPoints(PathFigure figure, int markStyle, Pen strokePen)
        {
            PathSegment segment = figure.Segments.LastOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;
            
            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.AdjustedEndPoints(figure, segment, markStyle, strokePen);
            }
            return new System.Tuple<Point, Point, Point>(new Point(), new Point(), new Point());
        }

        /// <summary>
        /// Start-side counterpart of AdjustedEndPoints, working on the first segment. Item1 is the
        /// new figure start, Item2 and Item3 the next control points in path order, matching
        /// SetStartPoints.
        /// </summary>
        public static System.Tuple<Point, Point, Point> AdjustedStartPoints(PathFigure figure, int markStyle, Pen strokePen)
        {
            PathSegment segment = figure.Segments.FirstOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.AdjustedStartPoints(figure, segment, markStyle, strokePen);
            }
            return new System.Tuple<Point, Point, Point>(new Point(), new Point(), new Point());
        }

        /// <summary>
        /// A null path gives a zero-size Rect at the origin, not Rect.Empty; otherwise the
        /// geometry's Bounds are returned.
        /// </summary>
        public static Rect ControlPointRect(PathGeometry path)
        {
            if (path == null)
            {
                return new Rect();
            }
            return path.Bounds;
        }

        public static Point FirstSegmentEndPoint(PathFigure figure)
        {
            PathSegment segment = figure.Segments.FirstOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.EndPoint(figure, segment);
            }
            return new Point();
        }

        /// <summary>
        /// For a Bezier this is Point1, its first control point; for a line it is the line's own
        /// end point.
        /// </summary>
        public static Point FirstSegmentNextToStartPoint(PathFigure figure)
        {
            PathSegment segment = figure.Segments.FirstOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.NextToStartPoint(figure, segment);
            }
            return new Point();
        }

        public static Point FirstSegmentStartPoint(PathFigure figure)
        {
            PathSegment segment = figure.Segments.FirstOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.StartPoint(figure, segment);
            }
            return new Point();
        }

        public static Point LastSegmentEndPoint(PathFigure figure)
        {
            PathSegment segment = figure.Segments.LastOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.EndPoint(figure, segment);
            }
            return new Point();
        }

        /// <summary>
        /// For a Bezier this is Point2; for a line it is the line's start, found through
        /// LastSegmentStartPoint.
        /// </summary>
        public static Point LastSegmentNextToEndPoint(PathFigure figure)
        {
            PathSegment segment = figure.Segments.LastOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.NextToEndPoint(figure, segment);
            }
            return new Point();
        }

        /// <summary>
        /// A segment stores only where it ends, so the start of the last segment is the end of the
        /// one before it. With one segment it is the figure's StartPoint. With no segments the
        /// result is a zero Point.
        /// </summary>
        public static Point LastSegmentStartPoint(PathFigure figure)
        {
            if (figure.Segments.Count > 1)
            {
                // Example: with segments [Line, Bezier] this picks the Line at index 0 and returns
                // its Point. If that previous segment's type is unregistered, the result is a zero
                // Point, even when the last segment is registered.
                PathSegment segment2 = figure.Segments.ElementAtOrDefault(figure.Segments.Count - 2);
                System.Type segmentType2 = segment2?.GetType();
                IPathSegment iPathSegment2 = null;

                if (segmentType2 != null && segments.TryGetValue(segmentType2, out iPathSegment2))
                {
                    return iPathSegment2.EndPoint(figure, segment2);
                }
                return new Point();
            }
            PathSegment segment = figure.Segments.LastOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.StartPoint(figure, segment);
            }
            return new Point();
        }

        /// <summary>
        /// Mutates the last segment in place and returns the same figure instance. Only Item1 is
        /// used for a line; a Bezier uses all three items.
        /// </summary>
        public static PathFigure SetEndPoints(PathFigure figure, System.Tuple<Point, Point, Point> points)
        {
            PathSegment segment = figure.Segments.LastOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.SetEndPoints(figure, segment, points);
            }
            return figure;
        }

        /// <summary>
        /// Mutates the first segment and the figure's StartPoint in place and returns the same
        /// figure instance.
        /// </summary>
        public static PathFigure SetStartPoints(PathFigure figure, System.Tuple<Point, Point, Point> points)
        {
            PathSegment segment = figure.Segments.FirstOrDefault();
            System.Type segmentType = segment?.GetType();
            IPathSegment iPathSegment = null;

            if (segmentType != null && segments.TryGetValue(segmentType, out iPathSegment))
            {
                return iPathSegment.SetStartPoints(figure, segment, points);
            }
            return figure;
        }

        /// <summary>
        /// Handler for cubic Bezier segments. The curve it works with runs from the figure's or
        /// previous segment's end through Point1 and Point2 to Point3.
        /// </summary>
        private class BezierPathSegment : IPathSegment
        {
            public System.Tuple<Point, Point, Point> AdjustedEndPoints(PathFigure figure, PathSegment segment, int markStyle, Pen strokePen)
            {
                // The curve's start is not stored on the segment, so it is taken from the previous
                // segment or the figure. For styles other than 1 and 2 this returns that start
                // point three times, not the curve's end.
                Point pt = PathGeometryHelper.LastSegmentStartPoint(figure);
                if ((markStyle != 1) && (markStyle != 2))
                {
                    return new System.Tuple<Point, Point, Point>(pt, pt, pt);
                }
                BezierSegment bezier = segment as BezierSegment;
                // strokePen must be non-null here, because its Thickness and EndLineCap set the
                // radius.
                double radius = Radius(strokePen.Thickness, markStyle, strokePen.EndLineCap);
                return FindIntersection(pt, bezier, radius, true);
            }

            public System.Tuple<Point, Point, Point> AdjustedStartPoints(PathFigure figure, PathSegment segment, int markStyle, Pen strokePen)
            {
                Point pt = PathGeometryHelper.FirstSegmentStartPoint(figure);
                if ((markStyle != 1) && (markStyle != 2))
                {
                    return new System.Tuple<Point, Point, Point>(pt, pt, pt);
                }
                BezierSegment bezier = segment as BezierSegment;
                double radius = Radius(strokePen.Thickness, markStyle, strokePen.StartLineCap);
                return FindIntersection(pt, bezier, radius, false);
            }

            public Point EndPoint(PathFigure figure, PathSegment segment)
            {
                BezierSegment segment2 = segment as BezierSegment;
                if (segment2 == null)
                {
                    return new Point();
                }
                return segment2.Point3;
            }

            public Point NextToEndPoint(PathFigure figure, PathSegment segment)
            {
                BezierSegment segment2 = segment as BezierSegment;
                if (segment2 == null)
                {
                    return new Point();
                }
                return segment2.Point2;
            }

            public Point NextToStartPoint(PathFigure figure, PathSegment segment)
            {
                BezierSegment segment2 = segment as BezierSegment;
                if (segment2 == null)
                {
                    return new Point();
                }
                return segment2.Point1;
            }

            public IList<Point> Points(PathSegment segment)
            {
                BezierSegment bezierSegment = segment as BezierSegment;
                if (bezierSegment == null)
                {
                    return null;
                }
                return new List<Point>
                {
                    bezierSegment.Point1,
                    bezierSegment.Point2,
                    bezierSegment.Point3
                };
            }

            /// <summary>
            /// Tuple order is from the end inward, so it is written in reverse. Item1 becomes
            /// Point3, Item2 Point2 and Item3 Point1, as produced by a backward FindIntersection.
            /// </summary>
            public PathFigure SetEndPoints(PathFigure figure, PathSegment segment, System.Tuple<Point, Point, Point> points)
            {
                BezierSegment bezierSegment = segment as BezierSegment;
                if (bezierSegment != null)
                {
                    bezierSegment.Point1 = points.Item3;
                    bezierSegment.Point2 = points.Item2;
                    bezierSegment.Point3 = points.Item1;
                }
                return figure;
            }

            /// <summary>
            /// Tuple order is from the start forward: Item1 becomes the figure's StartPoint, Item2
            /// Point1 and Item3 Point2. Point3, the far end, is left alone.
            /// </summary>
            public PathFigure SetStartPoints(PathFigure figure, PathSegment segment, System.Tuple<Point, Point, Point> points)
            {
                BezierSegment bezierSegment = segment as BezierSegment;
                if (bezierSegment != null)
                {
                    figure.StartPoint = points.Item1;
                    bezierSegment.Point1 = points.Item2;
                    bezierSegment.Point2 = points.Item3;
                }
                return figure;
            }

            public Point StartPoint(PathFigure figure, PathSegment segment)
            {
                return figure.StartPoint;
            }

            /// <summary>
            /// Finds where a circle of the given radius meets the curve and returns the part of the
            /// curve beyond that point. The circle is centred on the start point when forward and
            /// on Point3 when backward. The three returned points are always ordered from the
            /// adjusted end inward.
            /// </summary>
            private static System.Tuple<Point, Point, Point> FindIntersection(Point startPoint, BezierSegment bezier, double radius, bool backward = false)
            {
                // Flat control-point list: indices 0–1 are the start, 2–3 Point1, 4–5 Point2 and
                // 6–7 Point3.
                double[] c = new[] { startPoint.X, startPoint.Y, bezier.Point1.X, bezier.Point1.Y, bezier.Point2.X, bezier.Point2.Y, bezier.Point3.X, bezier.Point3.Y };

                int startPointIndex = 0;
                int endPointIndex = 1;

                if (backward)
                {
                    // Backward selects indices 6 and 7, so the circle is centred on Point3, the
                    // curve's end.
                    startPointIndex = c.Length - 2;
                    endPointIndex = c.Length - 1;
                }

                // The returned value is used below as a curve parameter for getSubRange.
                double intersection = Stroker.findIntersection(c, c[startPointIndex], c[endPointIndex], radius);

                Bezier curve = BRASANO.Core.Internals.Bezier.fromPoints(
                    new Point(c[0], c[1]),
                    new Point(c[2], c[3]),
                    new Point(c[4], c[5]),
                    new Point(c[6], c[7]));

                // Backward keeps the sub-curve from 0 to t, which drops the part near the end;
                // forward keeps t to 1, which drops the part near the start.
                Bezier lower = backward ? curve.getSubRange(0, intersection) : curve.getSubRange(intersection, 1);

                if (backward)
                {
                    // Reversed so Item1 is the shortened end point (x4,y4), followed by the
                    // control points (x3,y3) and (x2,y2). The sub-curve's own start (x1,y1) stays
                    // where it was and is not returned.
                    return new System.Tuple<Point, Point, Point>(new Point(lower.x4, lower.y4), new Point(lower.x3, lower.y3), new Point(lower.x2, lower.y2));
                }

                // Item1 is the new start (x1,y1), followed by the control points (x2,y2) and
                // (x3,y3). The untouched far end (x4,y4) is omitted.
                return new System.Tuple<Point, Point, Point>(new Point(lower.x1, lower.y1), new Point(lower.x2, lower.y2), new Point(lower.x3, lower.y3));
            }

            /// <summary>
            /// Worked example: thickness 3 gives radius 3*2+1 = 7 in general, but only 3 for mark
            /// style 1 with a flat cap.
            /// </summary>
            private static double Radius(double thickness, int markStyle, PenLineCap cap)
            {
                double radius = thickness * 2 + 1;
                if ((markStyle == 1) && (cap == PenLineCap.Flat))
                {
                    radius = thickness;
                }
                return radius;
            }
        }

        /// <summary>
        /// Handler for straight line segments. A line has no control points, so every tuple it
        /// returns repeats one point three times, and its setters read only Item1.
        /// </summary>
        private class LinePathSegment : IPathSegment
        {
            public System.Tuple<Point, Point, Point> AdjustedEndPoints(PathFigure figure, PathSegment segment, int markStyle, Pen strokePen)
            {
                // For styles other than 1 and 2, the line's start point is returned unchanged as
                // the end, the same fallback the Bezier handler uses.
                Point pt = PathGeometryHelper.LastSegmentStartPoint(figure);
                if ((markStyle != 1) && (markStyle != 2))
                {
                    return new System.Tuple<Point, Point, Point>(pt, pt, pt);
                }
                LineSegment line = segment as LineSegment;
                if (line != null)
                {
                    // In both OffsetPoint calls the first argument is the end being adjusted and
                    // the second is the line's opposite end.
                    Point point = GeometryHelper.OffsetPoint(line.Point, pt, markStyle, strokePen.Thickness);
                    return new System.Tuple<Point, Point, Point>(point, point, point);
                }
                // Reached only if a non-LineSegment is passed to this handler; the dispatcher's
                // type lookup keeps this from happening through PathGeometryHelper.
                return new System.Tuple<Point, Point, Point>(pt, pt, pt);
            }

            public System.Tuple<Point, Point, Point> AdjustedStartPoints(PathFigure figure, PathSegment segment, int markStyle, Pen strokePen)
            {
                Point pt = PathGeometryHelper.FirstSegmentStartPoint(figure);
                if ((markStyle != 1) && (markStyle != 2))
                {
                    return new System.Tuple<Point, Point, Point>(pt, pt, pt);
                }
                LineSegment line = segment as LineSegment;
                if (line != null)
                {
                    // The start side passes the figure's StartPoint first and the line's end
                    // second, mirroring the end-side call.
                    Point point = GeometryHelper.OffsetPoint(pt, line.Point, markStyle, strokePen.Thickness);
                    return new System.Tuple<Point, Point, Point>(point, point, point);
                }
                return new System.Tuple<Point, Point, Point>(pt, pt, pt);
            }

            public Point EndPoint(PathFigure figure, PathSegment segment)
            {
                LineSegment segment2 = segment as LineSegment;
                if (segment2 == null)
                {
                    return new Point();
                }
                return segment2.Point;
            }

            /// <summary>
            /// For a line the point next to its end is its start, which is resolved through the
            /// previous segment or the figure.
            /// </summary>
            public Point NextToEndPoint(PathFigure figure, PathSegment segment)
            {
                return PathGeometryHelper.LastSegmentStartPoint(figure);
            }

            /// <summary>
            /// For a line the point after its start is simply its end.
            /// </summary>
            public Point NextToStartPoint(PathFigure figure, PathSegment segment)
            {
                LineSegment segment2 = segment as LineSegment;
                if (segment2 == null)
                {
                    return new Point();
                }
                return segment2.Point;
            }

            public IList<Point> Points(PathSegment segment)
            {
                LineSegment lineSegment = segment as LineSegment;
                if (lineSegment == null)
                {
                    return null;
                }
                return new List<Point>
                {
                    lineSegment.Point
                };
            }

            public PathFigure SetEndPoints(PathFigure figure, PathSegment segment, System.Tuple<Point, Point, Point> points)
            {
                LineSegment lineSegment = segment as LineSegment;
                if (lineSegment != null)
                {
                    lineSegment.Point = points.Item1;
                }
                return figure;
            }

            /// <summary>
            /// Unlike SetEndPoints, this needs no segment check, because a line's start lives on
            /// the figure itself.
            /// </summary>
            public PathFigure SetStartPoints(PathFigure figure, PathSegment segment, System.Tuple<Point, Point, Point> points)
            {
                figure.StartPoint = points.Item1;
                return figure;
            }

            public Point StartPoint(PathFigure figure, PathSegment segment)
            {
                return figure.StartPoint;
            }
        }

        /// <summary>
        /// Per-segment-type operations used by the static dispatch. Each method receives the owning
        /// figure as well, because a segment does not store its own start point.
        /// </summary>
        private interface IPathSegment
        {
            System.Tuple<Point, Point, Point> AdjustedEndPoints(PathFigure figure, PathSegment segment, int markStyle, Pen strokePen);

            System.Tuple<Point, Point, Point> AdjustedStartPoints(PathFigure figure, PathSegment segment, int markStyle, Pen strokePen);

            Point EndPoint(PathFigure figure, PathSegment segment);

            Point NextToEndPoint(PathFigure figure, PathSegment segment);

            Point NextToStartPoint(PathFigure figure, PathSegment segment);

            IList<Point> Points(PathSegment segment);

            PathFigure SetEndPoints(PathFigure figure, PathSegment segment, System.Tuple<Point, Point, Point> points);

            PathFigure SetStartPoints(PathFigure figure, PathSegment segment, System.Tuple<Point, Point, Point> points);

            Point StartPoint(PathFigure figure, PathSegment segment);
        }
    }
}
