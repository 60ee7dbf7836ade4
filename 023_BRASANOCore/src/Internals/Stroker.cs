/*
 * Geometry helpers for stroking: the bounds of a line widened by a pen, and ellipse arcs expressed
 * as cubic Bézier curves, used to find where a cubic meets a circle. qt_curves_for_arc cuts an arc
 * into per-quadrant cubics taken from the points of CreateRectPoints. It trims the first and last
 * quadrant with bezierOnInterval at parameters from qt_t_for_arc_angle, and pins the end to the
 * point given by qt_find_ellipse_coords. findIntersection builds a full circle this way and tests
 * the caller's curve against each quarter.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BRASANO.Core.Internals
{
    static class Stroker
    {
        /// <summary>
        /// The bounds include the pen's thickness and its caps, so they reach beyond the two end
        /// points.
        /// </summary>
        public static Rect boundingRectIncludePenWidth(int x1, int y1, int x2, int y2, Pen pen)
        {
            var geometry = new LineGeometry(new Point(x1, y1), new Point(x2, y2));
            var widened = geometry.GetWidenedPathGeometry(pen);
            return widened.Bounds;
        }

        /*
         * Returns the time 
         */
        public static double findIntersection(double[] points, double ccX, double ccY, double radius)
        {
            // points needs at least eight values, the four control points of one cubic as x,y
            // pairs. A sweep of -360 takes the full-circle shortcut, giving a start point plus
            // twelve control points, so curves[0..12] form four quarter cubics that share end
            // points.
            Point[] curves = new Point[13];
            var rect = new Rect(ccX - radius, ccY - radius, radius * 2, radius * 2);
            var result = qt_curves_for_arc(rect, 0, -360);
            curves[0] = result.Item1;
            Array.Copy(result.Item2, 0, curves, 1, result.Item3);

            var arcCurves = new List<Bezier>();

            for (int i = 0; i < 12; i += 3)
            {
                arcCurves.Add(Bezier.fromPoints(curves[i], curves[i + 1], curves[i + 2], curves[i + 3]));
            }

            // For radius 4 the threshold is (11 - 4) * 0.01 = 0.07, and for radius 1 it is 0.10.
            // From radius 6 upward the 0.05 floor applies.
            double uniformRadiusDeltaThreshold = Math.Max((11 - radius) * .01 , 0.05d); //experiments say 5% seems the better threshold on most cases instead of 10%

            var lineBezier = Bezier.fromPoints(new Point(points[0], points[1]), new Point(points[2], points[3]),
                new Point(points[4], points[5]), new Point(points[6], points[7]));

            for (int i = 0; i < 4; i++)
            {
                var currBezier = arcCurves.ElementAt(i);

                var resultsFound = new List<Tuple<double, double>>();
                Bezier.findIntersections(lineBezier, currBezier, resultsFound);
                
                // Only the first hit in each quarter is tested, with Item1 evaluated on
                // lineBezier. The first hit lying within the relative tolerance of the radius
                // wins.
                if(resultsFound.Count > 0)
                {
                    var time = resultsFound.ElementAt(0).Item1;
                    var pointFound = lineBezier.pointAt(time);
                    double distanceFromCenter = Math.Sqrt(Math.Pow(ccX - pointFound.X, 2) + Math.Pow(ccY - pointFound.Y, 2));

                    
                    if(Math.Abs(radius - distanceFromCenter) / radius < uniformRadiusDeltaThreshold)
                    {
                        return time;
                    }
                }
            }

            //@Case if none were found
            return 0;
        }

        public static Tuple<Point, Point[], int> qt_curves_for_arc(Rect rect, double startAngle, double sweepLength)
        {
            // Returns the arc's start point, the control points of its cubics (three per segment,
            // each segment continuing from the previous end) and how many array entries are used.
            int index = 0;
            var points = CreateRectPoints(rect);
            // Sixteen slots suffice because the sweep is clamped to 360 degrees, which allows at
            // most five segments (fifteen points); start 45 with sweep 360 runs segments 0 through
            // 4.
            var curves = new Point[points.Length];

            if (sweepLength > 360)
                sweepLength = 360;
            else if (sweepLength < -360)
                sweepLength = -360;

            // Full circles from angle 0 skip the splitting: +360 walks the rect points backwards
            // from index 12, and -360 walks them forwards from index 0.
            if (startAngle.Equals(0d))
            {
                if (sweepLength.Equals(360d))
                {
                    for (int i = 11; i >= 0; --i)
                    {
                        curves[index++] = points[i];
                    }
                    return new Tuple<Point, Point[], int> (points[12], curves, index);
                }
                else if (sweepLength.Equals(-360d))
                {
                    for (int i = 1; i <= 12; ++i)
                    {
                        curves[index++] = points[i];
                    }
                    return new Tuple<Point, Point[], int>(points[0], curves, index);
                }
            }

            // Each angle becomes a 90-degree segment index plus a fraction inside it. For negative
            // sweeps the fractions are mirrored so they run in the direction of travel.
            int startSegment = (int)Math.Floor(startAngle / 90);
            int endSegment = (int)Math.Floor((startAngle + sweepLength) / 90);

            double startT = (startAngle - startSegment * 90) / 90;
            double endT = (startAngle + sweepLength - endSegment * 90) / 90;

            int delta = sweepLength > 0 ? 1 : -1;
            if (delta < 0)
            {
                startT = 1 - startT;
                endT = 1 - endT;
            }

            // avoid empty start segment
            if (Global.qFuzzyIsNull(startT - 1))
            {
                // Traced for start 0 and sweep -90: the segments start at 0 and -1 and both
                // fractions become 1 after mirroring. startT therefore resets to 0 and
                // startSegment moves to -1, end becomes -2, and the loop runs one whole quarter at
                // i = -1.
                startT = 0;
                startSegment += delta;
            }

            // avoid empty end segment
            if (Global.qFuzzyIsNull(endT))
            {
                endT = 1;
                endSegment -= delta;
            }

            // startT * 90 is the angle in degrees inside the segment, turned into the parameter at
            // which the quarter cubic reaches that angle.
            startT = qt_t_for_arc_angle(startT * 90);
            endT = qt_t_for_arc_angle(endT * 90);

            bool splitAtStart = !(Global.qFuzzyIsNull(startT));
            bool splitAtEnd = !(Global.qFuzzyIsNull(endT - 1));

            int end = endSegment + delta;

            // empty arc?
            if (startSegment == end)
            {
                int i = 3 - ((startSegment % 4 + 4) % 4);
                int j = 3 * i;

                return new Tuple<Point, Point[], int>(delta > 0 ? points[j + 3] : points[j], curves, index);
            }

            var arcEnds = qt_find_ellipse_coords(rect, startAngle, sweepLength);
            var start = arcEnds.Item1;
            var endPoint = arcEnds.Item2;

            for (int i = startSegment; i != end; i += delta)
            {
                // C# % keeps the dividend's sign, so adding 4 keeps the quadrant in 0..3 for
                // negative segments; i = -1 gives 3, hence quadrant 0 and rect points 0..3.
                int quadrant = 3 - ((i % 4 + 4) % 4);
                int j = 3 * quadrant;

                // The rect points run toward negative angles, so they are reversed for positive
                // sweeps.
                Bezier b = delta > 0 ?
                    Bezier.fromPoints(points[j + 3], points[j + 2], points[j + 1], points[j + 0])
                    :
                    Bezier.fromPoints(points[j + 0], points[j + 1], points[j + 2], points[j + 3]);


                // This can only trigger on the first pass, while index is still 0, so a
                // zero-length arc inside one segment yields just its start point.
                if (startSegment == endSegment && Global.qFuzzyCompare(startT, endT))
                {
                    return new Tuple<Point, Point[], int>(start, curves, index);
                }
                else if (i == startSegment)
                {
                    // Only the first and last segments are trimmed; a single-segment arc is
                    // trimmed at both ends at once, and middle segments stay whole quarters.
                    if (i == endSegment && splitAtEnd)
                        b = b.bezierOnInterval(startT, endT);
                    else if (splitAtStart)
                        b = b.bezierOnInterval(startT, 1);
                }
                else if (i == endSegment && splitAtEnd)
                {
                    b = b.bezierOnInterval(0, endT);
                }

                // push control points
                curves[index++] = b.pt2();
                curves[index++] = b.pt3();
                curves[index++] = b.pt4();
            }
            // Overwrites the final control point with the ellipse point computed directly for
            // startAngle + sweepLength, so the arc ends there even after trimming.
            curves[index - 1] = endPoint;

            return new Tuple<Point, Point[], int>(start, curves, index);
        }

        /// <summary>
        /// Thirteen points trace the ellipse from right-middle through bottom, left and top and
        /// back to right-middle, with y growing downward. Each run j..j+3 for j = 0, 3, 6 or 9 is
        /// one quarter cubic, and the three empty points only pad the array to sixteen.
        /// </summary>
        private static Point[] CreateRectPoints(Rect rect)
        {
            double x = rect.X;
            double y = rect.Y;
            double w = rect.Width;
            double w2 = rect.Width / 2;
            // KAPPA (0.5522847498) is the usual kappa for approximating a quarter circle with one cubic
            // Bezier.
            double w22 = w2 * Global.KAPPA;
            double h = rect.Height;
            double h2 = rect.Height / 2;
            double h22 = h2 * Global.KAPPA;
            return new Point[]
            {
                new Point(x + w, y + h2),
                new Point(x + w, y + h2 + h22),
                new Point(x + w2 + w22, y + h),
                new Point(x + w2, y + h),
                new Point(x + w2 - w22, y + h),
                new Point(x, y + h2 + h22),
                new Point(x, y + h2),
                new Point(x, y + h2 - h22),
                new Point(x + w2 - w22, y),
                new Point(x + w2, y),
                new Point(x + w2 + w22, y),
                new Point(x + w, y + h2 - h22),
                new Point(x + w, y + h2),
                new Point(),
                new Point(),
                new Point()
            };
        }

        // Returns the points on the ellipse described by rectangle r which contains angular
        // position angle. If you consider rectangle r to define a unit circle, this function returns the cosine and sine
        // for angle, resepctively.
        public static Tuple<Point, Point> qt_find_ellipse_coords(Rect r, double angle, double length)
        {
            double a = r.Width / 2.0;
            double b = r.Height / 2.0;
            double[] angles = new double[] { angle, angle + length };

            Point[] result = new Point[2];

            for (int i = 0; i < result.Length; ++i)
            {
                // Normalised into [0, 360) first, so 450 and -270 both give 90, then split into a
                // quadrant 0..3 and a fraction of it.
                double centerAngle = (angles[i] - 360 * Math.Floor(angles[i] / 360)) / 90.0;
                int quadrant = (int)(centerAngle);
                centerAngle -= quadrant;
                centerAngle = qt_t_for_arc_angle(90 * centerAngle);

                // Odd quadrants traverse the quarter curve backwards, so their parameter is
                // mirrored.
                if ((quadrant & 1) != 0)
                {
                    centerAngle = 1 - centerAngle;
                }

                var coefficients = Bezier.coefficients(centerAngle);

                // The coefficients weight control points with x 1, 1, KAPPA, 0 and y 0, KAPPA, 1,
                // 1, the quarter from (1, 0) to (0, 1). For angle 90, quadrant 1 with fraction 0
                // mirrors to t = 1, the (0, 1) end, and negating both axes puts the result
                // straight above the center.
                double px = coefficients.Item1 + coefficients.Item2 + coefficients.Item3 * Global.KAPPA;
                double py = coefficients.Item4 + coefficients.Item3 + coefficients.Item2 * Global.KAPPA;

                var temp = new Point(px, py);
                // left quadrants
                if (quadrant == 1 || quadrant == 2)
                    temp.X = -temp.X;

                // top quadrants
                if (quadrant == 0 || quadrant == 1)
                    temp.Y = -temp.Y;
                
                var center = r.Center();
                var size = new Point(a * temp.X, b * temp.Y);

                result[i].X = center.X + size.X;
                result[i].Y = center.Y + size.Y;

            }

            return new Tuple<Point, Point>(result[0], result[1]);
        }

        /// <summary>
        /// Maps an angle between 0 and 90 degrees to the parameter where the KAPPA quarter cubic
        /// reaches it. For 45 the starting tc = 0.5 already gives x = (4 + 3 * KAPPA) / 8 ≈ 0.7071
        /// ≈ cos 45°, so the steps barely move it.
        /// </summary>
        private static double qt_t_for_arc_angle(double angle)
        {
            // Exact results at both ends, which also keep tc away from 0, where the x step's
            // derivative, having a factor tc, would be zero.
            if (Global.qFuzzyIsNull(angle))
                return 0;

            if (Global.qFuzzyCompare(angle, 90))
                return 1;

            double radians = Global.qDegreesToRadians(angle);
            double cos_angle = Math.Cos(radians);
            double sin_angle = Math.Sin(radians);

            // initial guess
            double tc = angle / 90;
            // do some iterations of newton's method to approximate cosAngle
            // finds the zero of the function b.pointAt(tc).x() - cosAngle
            tc -= ((((2 - 3 * Global.KAPPA) * tc + (3 * Global.KAPPA - 3)) * tc) * tc + 1 - cos_angle) // f(tc)
                    /
                    (((6 - 9 * Global.KAPPA) * tc + (6 * Global.KAPPA - 6)) * tc);                    // f'(tc)

            tc -= ((((2 - 3 * Global.KAPPA) * tc + (3 * Global.KAPPA - 3)) * tc) * tc + 1 - cos_angle) // f(tc)
                    /
                    (((6 - 9 * Global.KAPPA) * tc + (6 * Global.KAPPA - 6)) * tc);                    // f'(tc)

            // initial guess
            double ts = tc;
            // do some iterations of newton's method to approximate sinAngle
            // finds the zero of the function b.pointAt(tc).y() - sinAngle
            ts -= ((((3 * Global.KAPPA - 2) * ts - 6 * Global.KAPPA + 3) * ts + 3 * Global.KAPPA) * ts - sin_angle) // f(ts)
                    /
                    (((9 * Global.KAPPA - 6) * ts + 12 * Global.KAPPA - 6) * ts + 3 * Global.KAPPA);       // f'(ts)

            ts -= ((((3 * Global.KAPPA - 2) * ts - 6 * Global.KAPPA + 3) * ts + 3 * Global.KAPPA) * ts - sin_angle) // f(ts)
                    /
                    (((9 * Global.KAPPA - 6) * ts + 12 * Global.KAPPA - 6) * ts + 3 * Global.KAPPA);       // f'(ts)

            double t = (tc + ts) / 2;
            return t;
        }
    }
}
