/*
 * Builds WPF geometries for drawn shapes (lines, arcs, arch bands, pies, doughnuts, and rectangles
 * with rounded or cut corners) and adds end marks (arrow, triangle, square, circle) to open paths.
 * Elliptical outlines come from Stroker's arc routines, which return a start point and a flat list
 * of cubic Bezier points that are read three at a time. CreatePathGeometry is the hub for marked
 * paths. It clones the pen, shortens arrow and triangle ends through AdjustedGeometry, builds each
 * mark from the original and shortened end points, widens the shortened path with the pen, and
 * unions everything into one fillable outline. The PathFigure extension methods mutate the figure
 * passed in and are what the mark builders draw with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;
using BRASANO.Core.Contracts;

namespace BRASANO.Core.Internals;

/// <summary>
/// Holds no state. Each method works only on its arguments, and the extension methods append to or
/// move the figure they are called on.
/// </summary>
internal static class GeometryHelper
{
    /// <summary>Returns the geometry with its ends adjusted for arrow and triangle marks.</summary>
    public static PathGeometry AdjustedGeometry(PathGeometry geometry, int startMark, int endMark, Pen pen)
    {
        // A null geometry is returned unchanged as null.
        if (geometry is null)
            return geometry;

        // When neither end needs shortening, the caller's own instance is returned rather than a
        // copy.
        if (!IsAdjustedMark(startMark) && !IsAdjustedMark(endMark))
            return geometry;

        // Works on a clone so the input keeps its original ends. CreatePathGeometry compares those
        // original ends with the shortened ones to place the marks.
        var path = geometry.Clone();

        if (IsAdjustedMark(startMark))
        {
            // The start mark changes the first figure and the end mark changes the last, so a
            // single-figure path gets both changes on that one figure.
            var figure = path.Figures.FirstOrDefault();
            var points = PathGeometryHelper.AdjustedStartPoints(figure, startMark, pen);
            PathGeometryHelper.SetStartPoints(figure, points);
        }

        if (IsAdjustedMark(endMark))
        {
            var figure = path.Figures.LastOrDefault();
            var points = PathGeometryHelper.AdjustedEndPoints(figure, endMark, pen);
            PathGeometryHelper.SetEndPoints(figure, points);
        }

        return path;
    }

    // Moves the start of the figure to the point on the ellipse at the given angle.
    public static void ArcMoveTo(this PathFigure figure, double x, double y, double w, double h, double angle)
    {
        // The second value returned by the stroker is discarded. Only the ellipse point at the
        // given angle is used.
        var (point, _) = Stroker.qt_find_ellipse_coords(new Rect(x, y, w, h), angle, 0);
        MoveTo(figure, point.X, point.Y);
    }

    // Appends a lines and curves necessary to draw the elliptical arc specified by the parameters x, y, w, h, and startAngle, 
    // extending the arc by sweepLength degrees.
    public static void ArcTo(this PathFigure figure, double x, double y, double w, double h, double startAngle, double sweepAngle)
    {
        // Returns the arc's first point, plus Bezier points in groups of two control points and
        // one end point. curveCount counts points, not curves.
        var (point, curves, curveCount) = Stroker.qt_curves_for_arc(new Rect(x, y, w, h), startAngle, sweepAngle);
        // Adds a connecting line only when the arc does not begin at the figure's start. Because
        // the point then differs from StartPoint, LineTo never closes the figure here.
        if (figure.StartPoint != point)
            LineTo(figure, point);

        // Each step of three points makes one cubic. For example, a curveCount of 12 appends four
        // curves.
        for (var i = 0; i < curveCount; i += 3)
            CubicTo(figure, curves[i], curves[i + 1], curves[i + 2]);
    }

    public static PathGeometry CreateArcGeometry(int posx, int posy, int width, int height, int startAngle, int endAngle)
    {
        // SweepAngle turns the end angle into a sweep. For start 300 and end 30, the difference is
        // -270, which becomes 90.
        var adjEndAngle = SweepAngle(startAngle, endAngle);
        // Both angles are negated before reaching the stroker, so a sweep of 90 is passed as -90.
        var (origin, curves, curveCount) = Stroker.qt_curves_for_arc(new Rect(posx, posy, width, height), -startAngle, -adjEndAngle);

        // index advances in step with i, three points per Bezier segment.
        uint index = 0;
        var segments = new List<PathSegment>();
        for (var i = 0; i < curveCount; i += 3)
        {
            segments.Add(new BezierSegment(new Point(curves[index].X, curves[index].Y), new Point(curves[index + 1].X, curves[index + 1].Y), new Point(curves[index + 2].X, curves[index + 2].Y), true));
            index += 3;
        }

        // The figure is left unclosed so the result is just the arc, with no chord back to the
        // origin.
        var bezierFigure = new PathFigure(origin, segments, false);
        return new PathGeometry(new List<PathFigure> { bezierFigure });
    }

    /// <summary>
    /// Runs the plain arc through CreatePathGeometry, so the result is a widened outline with
    /// marks, not a centerline.
    /// </summary>
    public static PathGeometry CreateArcGeometry(int posx, int posy, int width, int height, int startAngle, int endAngle, Pen strokePen, int startMark, int endMark) =>
        CreatePathGeometry(CreateArcGeometry(posx, posy, width, height, startAngle, endAngle), startMark, endMark, strokePen);

    public static PathGeometry CreateArchGeometry(int posx, int posy, int width, int height, int insideRadius, int startAngle, int endAngle, double thickness, bool isPattern)
    {
        // radiusLength is how much the inner ellipse is smaller than the outer one, taken from the
        // shorter side. For width 200, height 100 and insideRadius 40: 100 × 60 / 100 = 60, so the
        // inner rectangle is inset 30 on each side and measures 140 × 40.
        var radiusLength = width > height ? height * (100 - insideRadius) / 100.0 : width * (100 - insideRadius) / 100.0;
        var sweepLength = SweepAngle(startAngle, endAngle);

        Rect outside;
        Rect inside;
        // With a zero sweep, the outer rectangle grows by half the thickness on every side. The
        // inner rectangle shrinks by the same amount on top of the radius inset, widening the band
        // by the pen thickness on both edges.
        if (sweepLength != 0)
        {
            outside = new Rect(posx, posy, width, height);
            inside = new Rect(posx + radiusLength / 2, posy + radiusLength / 2, width - radiusLength, height - radiusLength);
        }
        else
        {
            outside = new Rect(posx - thickness / 2, posy - thickness / 2, width + thickness, height + thickness);
            inside = new Rect(posx + (radiusLength + thickness) / 2, posy + (radiusLength + thickness) / 2, width - radiusLength - thickness, height - radiusLength - thickness);
        }

        // Angles are negated, as in CreateArcGeometry, before they reach the stroker.
        startAngle *= -1;
        sweepLength *= -1;

        // first is the point on the inner ellipse at the start angle. The figure begins there.
        var (first,    _) = Stroker.qt_find_ellipse_coords(inside, startAngle, 0);
        // The inner arc runs forward over the sweep. The outer arc starts at the end angle and
        // runs back by the negated sweep, so the figure goes out along one edge and returns along
        // the other.
        var (point1,   curves1, curveCount1) = Stroker.qt_curves_for_arc(inside, startAngle, sweepLength);
        var (point2,   curves2, curveCount2) = Stroker.qt_curves_for_arc(outside, startAngle + sweepLength, -sweepLength);

        var figure = new PathFigure
        {
            StartPoint = first,
            IsClosed = false
        };

        figure.Segments.Add(new LineSegment(point1, true));
        for (var i = 0; i < curveCount1; i += 3)
            figure.Segments.Add(new BezierSegment(new Point(curves1[i].X, curves1[i].Y), new Point(curves1[i + 1].X, curves1[i + 1].Y), new Point(curves1[i + 2].X, curves1[i + 2].Y), true));

        // This straight segment joins the inner arc's end to the outer arc's start, forming the
        // band's end edge.
        figure.Segments.Add(new LineSegment(point2, true));
        for (var i = 0; i < curveCount2; i += 3)
            figure.Segments.Add(new BezierSegment(new Point(curves2[i].X, curves2[i].Y), new Point(curves2[i + 1].X, curves2[i + 1].Y), new Point(curves2[i + 2].X, curves2[i + 2].Y), true));

        // In pattern mode, an explicit line returns to the start point. Otherwise the figure is
        // closed unless the sweep is a multiple of 360; a zero sweep leaves it open. The sign from
        // the negation above does not change this test.
        if (isPattern)
            figure.Segments.Add(new LineSegment(first, true));
        else
            figure.IsClosed = sweepLength % 360 != 0;

        return new PathGeometry { Figures = { figure } };
    }

    public static Geometry CreateDoughnutGeometry(int x, int y, int width, int height, int insideRadius, double thickness)
    {
        // From 180 upward the result is a plain filled ellipse with no hole.
        if (insideRadius >= 180)
            return new EllipseGeometry(new Rect(x, y, width, height));

        var outside = new Rect(x, y, width, height);
        var edgeLength = width > height ? height : width;
        // For width 100, height 80, insideRadius 25 and thickness 4: edgeLength 80, radiusLength
        // 20, and since 20 is not below 4, length is 60. The inner rectangle is (x+30, y+30, 40,
        // 20).
        var radiusLength = edgeLength * insideRadius / 100.0;
        // If the radius part is smaller than the thickness, the thickness is subtracted instead,
        // so the hole is never inset by less than the pen thickness.
        var length = radiusLength < thickness ? edgeLength - thickness : edgeLength - radiusLength;

        var inside = new Rect(x + length / 2, y + length / 2, width - length, height - length);

        var outsideGeometry = new EllipseGeometry(outside);
        var insideGeometry = new EllipseGeometry(inside);

        // GeometryGroup fills with EvenOdd by default, so the inner ellipse becomes a hole in the
        // outer one.
        return new GeometryGroup { Children = { insideGeometry, outsideGeometry } };
    }
    public static PathGeometry CreateLineGeometry(int x1, int y1, int x2, int y2)
    {
        var p1 = new Point(x1, y1);
        var p2 = new Point(x2, y2);

        // A zero-length line yields null rather than an empty geometry. The marked overload passes
        // this null on.
        if (p1.Equals(p2))
            return null;

        // An open figure with a single stroked segment from the first point to the second.
        var figure = new PathFigure(p1, new List<PathSegment> { new LineSegment(p2, true) }, false);

        return new PathGeometry(new List<PathFigure> { figure });
    }

    public static PathGeometry CreateLineGeometry(int x1, int y1, int x2, int y2, Pen strokePen, int startMark, int endMark)
    {
        var geometry = CreateLineGeometry(x1, y1, x2, y2);
        if (geometry is null)
            return null;

        return CreatePathGeometry(geometry, startMark, endMark, strokePen);
    }

    public static PathGeometry CreatePathGeometry(PathGeometry geometry, int startMark, int endMark, Pen strokePen)
    {
        // The pen is cloned because the line caps below may be changed. The caller's pen is left
        // untouched. Both geometry and strokePen are dereferenced, so neither may be null here.
        var pen = strokePen.Clone();
        var adjustedGeometry = AdjustedGeometry(geometry, startMark, endMark, pen);

        Geometry startMarkGeometry = null;
        if (IsMark(startMark))
        {
            // The original, unshortened figure supplies the true end point, which becomes the
            // mark's tip.
            var figure = geometry.Figures.FirstOrDefault();
            if (IsAdjustedMark(startMark))
            {
                var adjustedFigure = adjustedGeometry.Figures.FirstOrDefault();
                var originalStartPoint = PathGeometryHelper.FirstSegmentStartPoint(figure);
                var adjustedStartPoint = PathGeometryHelper.FirstSegmentStartPoint(adjustedFigure);
                // For arrow and triangle marks, the mark is aimed from the original start toward
                // the shortened start, so it fills the gap the shortening left.
                startMarkGeometry = CreateArrowGeometry(originalStartPoint, adjustedStartPoint, pen.Thickness, startMark);
                // A flat cap makes the widened stroke stop exactly at the shortened point. A round
                // or square cap would extend past it by half the thickness.
                if (pen.StartLineCap != PenLineCap.Flat)
                    pen.StartLineCap = PenLineCap.Flat;
            }
            else
            {
                // Square and circle marks leave the path at full length. Their direction comes
                // from the end point and the next point along the figure.
                var p1 = PathGeometryHelper.FirstSegmentStartPoint(figure);
                var p2 = PathGeometryHelper.FirstSegmentNextToStartPoint(figure);
                startMarkGeometry = CreateArrowGeometry(p1, p2, pen.Thickness, startMark);
            }
        }

        Geometry endMarkGeometry = null;
        if (IsMark(endMark))
        {
            var figure = geometry.Figures.LastOrDefault();
            if (IsAdjustedMark(endMark))
            {
                var adjustedFigure = adjustedGeometry.Figures.LastOrDefault();
                var originalEndPoint = PathGeometryHelper.LastSegmentEndPoint(figure);
                var adjustedEndPoint = PathGeometryHelper.LastSegmentEndPoint(adjustedFigure);
                endMarkGeometry = CreateArrowGeometry(originalEndPoint, adjustedEndPoint, pen.Thickness, endMark);
                if (pen.EndLineCap != PenLineCap.Flat)
                    pen.EndLineCap = PenLineCap.Flat;
            }
            else
            {
                var p1 = PathGeometryHelper.LastSegmentEndPoint(figure);
                var p2 = PathGeometryHelper.LastSegmentNextToEndPoint(figure);
                endMarkGeometry = CreateArrowGeometry(p1, p2, pen.Thickness, endMark);
            }
        }

        // Both marks are unioned when present. Otherwise whichever one exists is used, or null if
        // neither does.
        var marksGeometry = startMarkGeometry is not null && endMarkGeometry is not null
            ? Geometry.Combine(startMarkGeometry, endMarkGeometry, GeometryCombineMode.Union, null)
            : (startMarkGeometry ?? endMarkGeometry);

        // Widening with the cap-adjusted pen turns the stroke into a fillable outline.
        var outline = adjustedGeometry.GetWidenedPathGeometry(pen);

        // The result is an area to be filled, not a centerline to be stroked.
        return marksGeometry is null
            ? outline
            : Geometry.Combine(marksGeometry, outline, GeometryCombineMode.Union, null);
    }

    public static PathGeometry CreatePieGeometry(int posx, int posy, int width, int height, int startAngle, int endAngle, bool isPattern)
    {
        var rect = new Rect(posx, posy, width, height);
        var adjEndAngle = SweepAngle(startAngle, endAngle);
        // As in CreateArcGeometry, the sweep is normalized and both angles are negated for the
        // stroker.
        var (origin, curves, curveCount) = Stroker.qt_curves_for_arc(rect, -startAngle, -adjEndAngle);

        uint index = 0;
        // The wedge starts at the rectangle's center, runs a radial line to the arc's first point,
        // and then follows the arc.
        var figure = new PathFigure
        {
            StartPoint = rect.Center(),
            IsClosed = false
        };

        figure.Segments.Add(new LineSegment(origin, true));
        for (var i = 0; i < curveCount; i += 3)
        {
            figure.Segments.Add(new BezierSegment(new Point(curves[index].X, curves[index].Y), new Point(curves[index + 1].X, curves[index + 1].Y), new Point(curves[index + 2].X, curves[index + 2].Y), true));
            index += 3;
        }

        // In pattern mode, a line returns to the center only for a positive sweep. Otherwise the
        // figure is closed unless the sweep is a multiple of 360, so a full turn has no radial
        // closing edge.
        if (isPattern)
        {
            if (adjEndAngle > 0)
                figure.Segments.Add(new LineSegment(rect.Center(), true));
        }
        else
            figure.IsClosed = adjEndAngle % 360 != 0;

        return new PathGeometry { Figures = { figure } };
    }

    public static PathGeometry CreateRectangleGeometry(int x, int y, int width, int height, int topLeft, int topRight, int bottomRight, int bottomLeft, int cornerStyle)
    {
        var x2 = x + width;
        var y2 = y + height;
        // Corner sizes are capped at half the shorter side, using integer division. For 40 × 20
        // the cap is 10, so a topLeft of 15 becomes 10.
        var minWH = x2 - x < y2 - y ? (x2 - x) / 2 : (y2 - y) / 2;

        if (topLeft > minWH)
            topLeft = minWH;
        if (topRight > minWH)
            topRight = minWH;
        if (bottomRight > minWH)
            bottomRight = minWH;
        if (bottomLeft > minWH)
            bottomLeft = minWH;

        // The figure starts and ends at the middle of the straight part of the bottom edge. For x
        // 0, width 40, bottomLeft 5 and bottomRight 10, this gives (5 + 30) / 2 = 17.5.
        var x_middle = (x + bottomLeft + x2 - bottomRight) / 2.0;
        // Style 1 draws each corner as a quadratic curve using the corner point as control. Any
        // other value cuts the corner with a straight line.
        var isRound = cornerStyle == 1;

        var figure = new PathFigure { IsClosed = false };
        
        // The path runs left along the bottom, up the left side, right along the top, down the
        // right side, and back along the bottom to the start.
        figure.StartPoint = new Point(x_middle, y2);
        figure.Segments.Add(new LineSegment(new Point(x + bottomLeft, y2), true));
        if (bottomLeft != 0)
        {
            if (isRound)
                QuadTo(figure, new Point(x, y2), new Point(x, y2 - bottomLeft));
            else
                LineTo(figure, new Point(x, y2 - bottomLeft));
        }

        figure.Segments.Add(new LineSegment(new Point(x, y + topLeft), true));
        if (topLeft != 0)
        {
            if (isRound)
                QuadTo(figure, new Point(x, y), new Point(x + topLeft, y));
            else
                LineTo(figure, new Point(x + topLeft, y));
        }

        figure.Segments.Add(new LineSegment(new Point(x2 - topRight, y), true));
        if (topRight != 0)
        {
            if (isRound)
                QuadTo(figure, new Point(x2, y), new Point(x2, y + topRight));
            else
                LineTo(figure, new Point(x2, y + topRight));
        }

        figure.Segments.Add(new LineSegment(new Point(x2, y2 - bottomRight), true));
        if (bottomRight != 0)
        {
            if (isRound)
                QuadTo(figure, new Point(x2, y2), new Point(x2 - bottomRight, y2));
            else
                LineTo(figure, new Point(x2 - bottomRight, y2));
        }

        // Added directly rather than through LineTo, so the figure's IsClosed flag stays false
        // even though the path ends on its start point.
        figure.Segments.Add(new LineSegment(new Point(x_middle, y2), true));

        return new PathGeometry { Figures = { figure } };
    }

    public static void CubicTo(this PathFigure figure, Point c1, Point c2, Point e)
    {
        figure.Segments.Add(new BezierSegment(c1, c2, e, true));
    }

    public static void CubicTo(this PathFigure figure, double c1x, double c1y, double c2x, double c2y, double ex, double ey)
    {
        CubicTo(figure, new Point(c1x, c1y), new Point(c2x, c2y), new Point(ex, ey));
    }

    // Appends a line to the given point and closes the figure when the point is its start point
    public static void LineTo(this PathFigure figure, Point p)
    {
        figure.Segments.Add(new LineSegment(p, true));
        // Landing exactly on the start point marks the figure closed. A figure that is already
        // closed is left as is.
        if (!figure.IsClosed && figure.StartPoint == p)
            figure.IsClosed = true;
    }

    public static void LineTo(this PathFigure figure, double x, double y)
    {
        LineTo(figure, new Point(x, y));
    }

    public static void MoveTo(this PathFigure figure, Point p)
    {
        figure.StartPoint = p;
    }

    public static void MoveTo(this PathFigure figure, double x, double y)
    {
        MoveTo(figure, new Point(x, y));
    }

    /// <summary>
    /// Styles 1 and 2 move pt1 toward pt2 by thickness. For pt1 (0,0), pt2 (10,0) and thickness 3,
    /// the result is (3,0). Coincident points give a zero length, and the division then yields NaN
    /// coordinates.
    /// </summary>
    public static Point OffsetPoint(Point pt1, Point pt2, int style, double thickness)
    {
        var length = Math.Sqrt(Math.Pow(pt2.X - pt1.X, 2) + Math.Pow(pt2.Y - pt1.Y, 2));

        switch (style)
        {
            case 1:
            case 2:
                {
                    var x = pt1.X + thickness * (pt2.X - pt1.X) / length;
                    var y = pt1.Y + thickness * (pt2.Y - pt1.Y) / length;

                    return new Point(x, y);
                }

            default:
                return new Point(pt1.X, pt1.Y);
        }
    }

    public static void QuadTo(this PathFigure figure, Point c, Point e)
    {
        // The quadratic starts at the figure's current end point. When that point, the control and
        // the end all coincide, nothing is appended.
        var p = PathGeometryHelper.LastSegmentEndPoint(figure);
        if (p == c && c == e)
            return;

        // Raises the quadratic to a cubic: each cubic control lies two-thirds of the way from an
        // end point toward the quadratic control. For p (0,0), c (3,0) and e (3,3), this gives c1
        // (2,0) and c2 (3,1).
        var c1 = new Point((p.X + 2 * c.X) / 3, (p.Y + 2 * c.Y) / 3);
        var c2 = new Point((e.X + 2 * c.X) / 3, (e.Y + 2 * c.Y) / 3);

        CubicTo(figure, c1, c2, e);
    }

    public static int SweepAngle(int startAngle, int endAngle)
    {
        // Negative differences above -360 wrap around: 350 to 10 gives -340 + 360 = 20. Below -360
        // the sweep becomes 360, and exactly -360 is returned unchanged. Above 360 it is capped at
        // 360, so 0 to 720 gives 360.
        var sweepLength = endAngle - startAngle;
        if (sweepLength < 0)
        {
            if (sweepLength > -360)
                sweepLength += 360;
            else if (sweepLength < -360)
                sweepLength = 360;
        }
        else if (sweepLength > 360)
            sweepLength = 360;

        return sweepLength;
    }

    public static PathGeometry TransformedGeometry(PathGeometry source)
    {
        if (source is null)
            return null;

        // The figures are cloned and the result gets no transform, so any transform must be
        // applied to the points themselves.
        var result = new PathGeometry(source.Figures.Clone(), source.FillRule, null);

        if (source.Transform is null)
            return result;

        // Only LineSegment points and the three BezierSegment points are mapped. Segments of other
        // types keep their original coordinates.
        foreach (var figure in result.Figures)
        {
            figure.StartPoint = source.Transform.Transform(figure.StartPoint);
            foreach (var segment in figure.Segments)
            {
                if (segment is LineSegment lineSegment)
                    lineSegment.Point = source.Transform.Transform(lineSegment.Point);
                else if (segment is BezierSegment bezierSegment)
                {
                    bezierSegment.Point1 = source.Transform.Transform(bezierSegment.Point1);
                    bezierSegment.Point2 = source.Transform.Transform(bezierSegment.Point2);
                    bezierSegment.Point3 = source.Transform.Transform(bezierSegment.Point3);
                }
            }
        }

        return result;
    }

    private static double Angle(Point pt1, Point pt2)
    {
        var xDiff = pt2.X - pt1.X;
        // Y is negated so the angle grows counterclockwise on screen, where Y points down.
        var yDiff = -(pt2.Y - pt1.Y);

        // Converts radians from Atan2 to degrees and shifts the result into [0, 360). A value that
        // fuzzily equals 360 is folded to 0. For pt1 (0,0) and pt2 (0,10), the angle is -90, which
        // becomes 270.
        var sAngle = Math.Atan2(yDiff, xDiff) * 360 / Global.M_2PI;
        var dAngle = sAngle < 0 ? sAngle + 360 : sAngle;
        if (Global.qFuzzyCompare(dAngle, 360))
            return 0.0;

        return dAngle;
    }

    private static Geometry CreateArrowGeometry(Point pt1, Point pt2, double thickness, int type)
    {
        // Unknown styles return null, which CreatePathGeometry treats as having no mark.
        switch (type)
        {
            case MarkerStyle.Arrow:
                return CreateMarkerArrow(pt1, pt2, thickness);
            case MarkerStyle.Triangle:
                return CreateMarkerTriangle(pt1, pt2, thickness);
            case MarkerStyle.Square:
                return CreateMarkerSquare(pt1, pt2, thickness);
            case MarkerStyle.Circle:
                return CreateMarkerCircle(pt1, pt2, thickness);
            default:
                return null;
        }
    }

    /// <summary>
    /// startPoint is the mark's tip. angle is the direction from endPoint toward the tip, and
    /// subtracting (cos, -sin) × d moves back from the tip along the line.
    /// </summary>
    private static Geometry CreateMarkerArrow(Point startPoint, Point endPoint, double thickness)
    {
        var maxX = Math.Sin(Global._m_PI_6);
        var maxY = Math.Cos(Global._m_PI_6);

        // Thickness 1 gives (1 + 10) / 5 = 2.2. Thickness 4 gives 4 × 5 / 5 = 4.
        var arrowLength = (thickness <= 2 ? thickness + 10 : thickness * 5) / 5;
        var angle = Angle(endPoint, startPoint);
        var sinx = angle * Global.RadianPerDegree;
        var sin1 = Math.Sin(sinx);
        var cos1 = Math.Cos(sinx);

        var p = new Point(startPoint.X, startPoint.Y);
        // m1, m2 and m3 sit 1, 2 and 4.5 arrow lengths back from the tip. m2 becomes the notch
        // between the barbs.
        var m1 = p - new Point(cos1 * arrowLength, -sin1 * arrowLength);
        var m2 = p - new Point(cos1 * arrowLength * 2, -sin1 * arrowLength * 2);
        var m3 = p - new Point(cos1 * arrowLength * 4.5, -sin1 * arrowLength * 4.5);

        var tangentD = arrowLength / 2;
        // A half circle of diameter arrowLength centered at m3 forms the rounded outline of one
        // barb.
        var (origin, curves, curveCount) = Stroker.qt_curves_for_arc(new Rect(m3.X - tangentD, m3.Y - tangentD, arrowLength, arrowLength), angle - 90, -180);

        // The loop below reads 13 points from Outer: the start point plus the first twelve Bezier
        // points.
        var Outer = new List<Point> { origin };
        Outer.AddRange(curves);

        var SwPoint1 = new Point[13];
        var SwPoint2 = new Point[13];

        // Each point is rotated about m1 by the same angle in opposite directions. SwPoint1 and
        // SwPoint2 are mirror-image barbs on either side of the shaft.
        for (var i = 0; i < 13; i++)
        {
            var x = Outer[i] - m1;
            SwPoint1[i] = new Point(m1.X + x.X * maxY + x.Y * maxX, m1.Y + x.X * -maxX + x.Y * maxY);
            SwPoint2[i] = new Point(m1.X + x.X * maxY - x.Y * maxX, m1.Y + x.X * maxX + x.Y * maxY);
        }

        // Outline: tip, first barb, notch at m2, second barb, and back to the tip.
        var figure = new PathFigure { IsClosed = true, IsFilled = true };
        figure.MoveTo(p.X, p.Y);
        figure.LineTo(SwPoint1[0].X, SwPoint1[0].Y);
        figure.LineTo(SwPoint1[0].X, SwPoint1[0].Y);
        figure.CubicTo(SwPoint1[1].X, SwPoint1[1].Y, SwPoint1[2].X, SwPoint1[2].Y, SwPoint1[3].X, SwPoint1[3].Y);
        figure.CubicTo(SwPoint1[4].X, SwPoint1[4].Y, SwPoint1[5].X, SwPoint1[5].Y, SwPoint1[6].X, SwPoint1[6].Y);
        // The third curve is drawn only when the stroker returned more than six points.
        if (curveCount > 6)
            figure.CubicTo(SwPoint1[7].X, SwPoint1[7].Y, SwPoint1[8].X, SwPoint1[8].Y, SwPoint1[9].X, SwPoint1[9].Y);
        figure.LineTo(m2.X, m2.Y);
        figure.LineTo(SwPoint2[0].X, SwPoint2[0].Y);
        figure.CubicTo(SwPoint2[1].X, SwPoint2[1].Y, SwPoint2[2].X, SwPoint2[2].Y, SwPoint2[3].X, SwPoint2[3].Y);
        figure.CubicTo(SwPoint2[4].X, SwPoint2[4].Y, SwPoint2[5].X, SwPoint2[5].Y, SwPoint2[6].X, SwPoint2[6].Y);
        if (curveCount > 6)
            figure.CubicTo(SwPoint2[7].X, SwPoint2[7].Y, SwPoint2[8].X, SwPoint2[8].Y, SwPoint2[9].X, SwPoint2[9].Y);
        figure.LineTo(p.X, p.Y);

        return new PathGeometry { Figures = { figure } };
    }

    private static Geometry CreateMarkerCircle(Point startPoint, Point endPoint, double thickness)
    {
        // Thickness 1 gives a diameter of 3 × 2 + 3 = 9 and a half size of 4.5. Thickness 4 gives
        // 11.
        var markSize = (thickness <= 2 ? 3 : thickness) * 2 + 3;
        var halfSize = markSize / 2;
        // For even thicknesses, a horizontal line moves the center up by half a unit and a
        // vertical line moves it left by half a unit.
        if (thickness % 2 == 0)
        {
            if (startPoint.Y == endPoint.Y)
                startPoint -= new Vector(0, 0.5);

            if (startPoint.X == endPoint.X)
                startPoint -= new Vector(0.5, 0);
        }

        var angle = Angle(endPoint, startPoint);
        var sinx = angle * Global.RadianPerDegree;
        var sin1 = Math.Sin(sinx);
        var cos1 = Math.Cos(sinx);

        // Moves the center half a unit back along the line, away from the path's end.
        startPoint -= new Vector(cos1, -sin1) * 0.5;
        var origin = new Rect(startPoint.X - halfSize, startPoint.Y - halfSize, markSize, markSize);

        // A full -360 sweep. The four cubics below consume 13 points: the start point and twelve
        // Bezier points.
        var (point, sample, curveCount) = Stroker.qt_curves_for_arc(origin, 0, -360);

        var list = new List<Point> { point };
        list.AddRange(sample);
        
        var figure = new PathFigure
        {
            IsClosed = true,
            IsFilled = true
        };

        figure.MoveTo(list[0].X, list[0].Y);
        figure.CubicTo(list[1].X, list[1].Y, list[2].X, list[2].Y, list[3].X, list[3].Y);
        figure.CubicTo(list[4].X, list[4].Y, list[5].X, list[5].Y, list[6].X, list[6].Y);
        figure.CubicTo(list[7].X, list[7].Y, list[8].X, list[8].Y, list[9].X, list[9].Y);
        figure.CubicTo(list[10].X, list[10].Y, list[11].X, list[11].Y, list[12].X, list[12].Y);

        return new PathGeometry { Figures = { figure } };
    }

    private static Geometry CreateMarkerSquare(Point startPoint, Point endPoint, double thickness)
    {
        // Thickness 1 gives a markSize of 4.
        var markSize = (thickness <= 2 ? 3 : thickness) + 1;
        var angle = Angle(endPoint, startPoint);
        var sinx = angle * Global.RadianPerDegree;
        var sin1 = Math.Sin(sinx);
        var cos1 = Math.Cos(sinx);
        if (thickness % 2 == 0)
        {
            if (startPoint.Y == endPoint.Y)
                startPoint -= new Vector(0, 0.5);

            if (startPoint.X == endPoint.X)
                startPoint -= new Vector(0.5, 0);
        }

        // m0 is the half-width vector perpendicular to the line. m1 lies markSize + 1 back along
        // the line and m2 lies markSize ahead of the end, so for markSize 4 the square is 9 units
        // along and 9 across.
        var m0 = new Point(-sin1 * (markSize + 0.5), -cos1 * (markSize + 0.5));
        var m1 = startPoint - new Point(cos1 * (markSize + 1), -sin1 * (markSize + 1));
        var m2 = startPoint + new Vector(cos1 * markSize, -sin1 * markSize);

        var figure = new PathFigure
        {
            IsClosed = true,
            IsFilled = true
        };

        figure.MoveTo(m2.X + m0.X, m2.Y + m0.Y);
        figure.LineTo(m2.X - m0.X, m2.Y - m0.Y);
        figure.LineTo(m1.X - m0.X, m1.Y - m0.Y);
        figure.LineTo(m1.X + m0.X, m1.Y + m0.Y);
        figure.LineTo(m2.X + m0.X, m2.Y + m0.Y);

        return new PathGeometry { Figures = { figure } };
    }

    private static Geometry CreateMarkerTriangle(Point startPoint, Point endPoint, double thickness)
    {
        // The tip stays at the original end point and the base lies markSize back. Thickness 1
        // gives a 9-unit length and a 9-unit base.
        var markSize = (thickness <= 2 ? 3 : thickness) * 3;
        var angle = Angle(endPoint, startPoint);
        var sinx = angle * Global.RadianPerDegree;
        var sin1 = Math.Sin(sinx);
        var cos1 = Math.Cos(sinx);

        var m0 = startPoint;
        // m1 is the half-base vector perpendicular to the line, so the base corners are m2 ± m1.
        var m1 = new Point(-sin1 * (markSize / 2), -cos1 * (markSize / 2));
        var m2 = startPoint - new Point(cos1 * markSize, -sin1 * markSize);

        var figure = new PathFigure
        {
            IsClosed = true,
            IsFilled = true
        };

        figure.MoveTo(m0.X, m0.Y);
        figure.LineTo(m2.X - m1.X, m2.Y - m1.Y);
        figure.LineTo(m2.X + m1.X, m2.Y + m1.Y);
        figure.LineTo(m0.X, m0.Y);

        return new PathGeometry { Figures = { figure } };
    }

    /// <summary>
    /// Arrow and triangle are the only styles whose path end is shortened and whose line cap is
    /// made flat.
    /// </summary>
    private static bool IsAdjustedMark(int markStyle) => markStyle == MarkerStyle.Arrow || markStyle == MarkerStyle.Triangle;

    /// <summary>
    /// Only these four styles produce a mark. Any other value leaves that end bare.
    /// </summary>
    private static bool IsMark(int markStyle) => markStyle == MarkerStyle.Arrow || markStyle == MarkerStyle.Triangle || markStyle == MarkerStyle.Square || markStyle == MarkerStyle.Circle;
}
