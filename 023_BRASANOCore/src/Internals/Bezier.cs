using System;
using System.Collections.Generic;
using System.Windows;

namespace BRASANO.Core.Internals
{
    /// <summary>
    /// A cubic Bezier curve from (x1, y1) to (x4, y4) with control points (x2, y2) and (x3, y3), as the stroker
    /// and the path helpers split, evaluate and intersect it. Parameter t runs from 0 at the start to 1 at the end.
    /// </summary>
    internal sealed class Bezier
    {
        /// <summary>
        /// Curves whose control points fit in a box this small (in each direction) count as a point when
        /// intersecting.
        /// </summary>
        private const double IntersectionTolerance = 1e-4;

        /// <summary>
        /// Most halvings of a curve pair when intersecting; past it the pair counts as one intersection.
        /// </summary>
        private const int MaxIntersectionDepth = 40;

        /// <summary>
        /// Parameters closer than this name the same intersection.
        /// </summary>
        private const double SameParameter = 1e-3;

        public double x1;
        public double y1;
        public double x2;
        public double y2;
        public double x3;
        public double y3;
        public double x4;
        public double y4;

        public static Bezier fromPoints(Point p1, Point p2, Point p3, Point p4)
        {
            return new Bezier
            {
                x1 = p1.X,
                y1 = p1.Y,
                x2 = p2.X,
                y2 = p2.Y,
                x3 = p3.X,
                y3 = p3.Y,
                x4 = p4.X,
                y4 = p4.Y
            };
        }

        /// <summary>
        /// The Bernstein weights of the four points at <paramref name="t"/>: (1-t)^3, 3t(1-t)^2, 3t^2(1-t), t^3.
        /// </summary>
        public static Tuple<double, double, double, double> coefficients(double t)
        {
            var mt = 1 - t;
            return Tuple.Create(mt * mt * mt, 3 * t * mt * mt, 3 * t * t * mt, t * t * t);
        }

        /// <summary>
        /// Adds to <paramref name="results"/> the parameter pairs (t on <paramref name="a"/>, t on
        /// <paramref name="b"/>) where the two curves cross, in order of the parameter on <paramref name="a"/>.
        /// </summary>
        public static void findIntersections(Bezier a, Bezier b, List<Tuple<double, double>> results)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (b == null) throw new ArgumentNullException(nameof(b));
            if (results == null) throw new ArgumentNullException(nameof(results));

            var found = new List<Tuple<double, double>>();
            FindIntersections(a, 0, 1, b, 0, 1, found, 0);
            found.Sort((p, q) => p.Item1 != q.Item1 ? p.Item1.CompareTo(q.Item1) : p.Item2.CompareTo(q.Item2));
            results.AddRange(found);
        }

        public Point pt1() => new Point(x1, y1);

        public Point pt2() => new Point(x2, y2);

        public Point pt3() => new Point(x3, y3);

        public Point pt4() => new Point(x4, y4);

        public Point pointAt(double t)
        {
            var c = coefficients(t);
            return new Point(c.Item1 * x1 + c.Item2 * x2 + c.Item3 * x3 + c.Item4 * x4,
                             c.Item1 * y1 + c.Item2 * y2 + c.Item3 * y3 + c.Item4 * y4);
        }

        /// <summary>
        /// The part of this curve from <paramref name="t0"/> to <paramref name="t1"/>, as a curve of its own.
        /// </summary>
        public Bezier bezierOnInterval(double t0, double t1)
        {
            if (t0 == 0 && t1 == 1)
            {
                return Copy();
            }

            // Cut off the end first, then the start measured on what is left.
            var left = t1 >= 1 ? Copy() : Split(t1).Item1;
            return t0 <= 0 || t1 <= 0 ? left : left.Split(t0 / t1).Item2;
        }

        /// <summary>
        /// Same as <see cref="bezierOnInterval"/>.
        /// </summary>
        public Bezier getSubRange(double t0, double t1)
        {
            return bezierOnInterval(t0, t1);
        }

        private Bezier Copy()
        {
            return (Bezier)MemberwiseClone();
        }

        /// <summary>
        /// Splits the curve at <paramref name="t"/> (de Casteljau) into the part before and the part after.
        /// </summary>
        private Tuple<Bezier, Bezier> Split(double t)
        {
            var p12 = Lerp(pt1(), pt2(), t);
            var p23 = Lerp(pt2(), pt3(), t);
            var p34 = Lerp(pt3(), pt4(), t);
            var p123 = Lerp(p12, p23, t);
            var p234 = Lerp(p23, p34, t);
            var middle = Lerp(p123, p234, t);
            return Tuple.Create(fromPoints(pt1(), p12, p123, middle), fromPoints(middle, p234, p34, pt4()));
        }

        private static Point Lerp(Point from, Point to, double t)
        {
            return new Point(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t);
        }

        /// <summary>
        /// The box around the four points, which holds the whole curve.
        /// </summary>
        private Rect ControlBounds()
        {
            var left = Math.Min(Math.Min(x1, x2), Math.Min(x3, x4));
            var top = Math.Min(Math.Min(y1, y2), Math.Min(y3, y4));
            var right = Math.Max(Math.Max(x1, x2), Math.Max(x3, x4));
            var bottom = Math.Max(Math.Max(y1, y2), Math.Max(y3, y4));
            return new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Halves both curves while their boxes overlap, until both are about a point.
        /// </summary>
        private static void FindIntersections(Bezier a, double a0, double a1, Bezier b, double b0, double b1,
                                              List<Tuple<double, double>> found, int depth)
        {
            var boundsA = a.ControlBounds();
            var boundsB = b.ControlBounds();
            if (boundsA.Right < boundsB.Left || boundsB.Right < boundsA.Left ||
                boundsA.Bottom < boundsB.Top || boundsB.Bottom < boundsA.Top)
            {
                return;
            }

            var small = boundsA.Width <= IntersectionTolerance && boundsA.Height <= IntersectionTolerance &&
                        boundsB.Width <= IntersectionTolerance && boundsB.Height <= IntersectionTolerance;
            if (small || depth >= MaxIntersectionDepth)
            {
                var ta = (a0 + a1) / 2;
                var tb = (b0 + b1) / 2;
                if (!found.Exists(p => Math.Abs(p.Item1 - ta) < SameParameter && Math.Abs(p.Item2 - tb) < SameParameter))
                {
                    found.Add(Tuple.Create(ta, tb));
                }

                return;
            }

            var halvesA = a.Split(0.5);
            var halvesB = b.Split(0.5);
            var aMid = (a0 + a1) / 2;
            var bMid = (b0 + b1) / 2;
            FindIntersections(halvesA.Item1, a0, aMid, halvesB.Item1, b0, bMid, found, depth + 1);
            FindIntersections(halvesA.Item1, a0, aMid, halvesB.Item2, bMid, b1, found, depth + 1);
            FindIntersections(halvesA.Item2, aMid, a1, halvesB.Item1, b0, bMid, found, depth + 1);
            FindIntersections(halvesA.Item2, aMid, a1, halvesB.Item2, bMid, b1, found, depth + 1);
        }
    }
}
