/*
 * Shared math constants and static helpers for degree-to-radian conversion, base-2 and base-4
 * logarithms, and tolerance-based comparison of doubles.
 */
using System;

namespace BRASANO.Core.Internals
{
    internal static class Global
    {
        public const double INV_EPS = (double)0x4000;
        public const double M_2PI = Math.PI * 2;
        public const double M_PI = Math.PI;
        public const double _m_PI_6 = Math.PI / 6;
        public const double M_SQRT2 = 1.41421356237309504880;
        public const double KAPPA = 0.5522847498;
        public const int DEGREE360 = 360;
        public const int DEGREE180 = 180;
        public const int RADIANCONST = 2;
        public const double LOGCONST = 0.5;
        public const double LOGBASE2CONST = 2;
        public const double FUZZYMULTIPLIER = 1e12;
        public const double FUZZYCOMPARER = 1e-12;

        public static double RadianPerDegree
        {
            get { return Math.PI / (180.0); }
        }

        public static double log2(double x)
        {
            // Change of base; per Math.Log, zero gives negative infinity and a negative x gives
            // NaN.
            return Math.Log(x) / Math.Log(2.0d);
        }

        public static double log4(double x)
        {
            // Halving log2 gives the base-4 log, e.g. log4(16) = 0.5 * 4 = 2.
            return 0.5 * log2(x);
        }

        public static double qDegreesToRadians(double degrees)
        {
            return degrees * RadianPerDegree;
        }

       public static bool qFuzzyCompare(double p1, double p2)
        {
            // Relative test: the gap times 1e12 must not exceed the smaller magnitude, so if
            // either value is exactly zero the other must be zero too; use qFuzzyIsNull for
            // near-zero checks.
            return (Math.Abs(p1 - p2) * FUZZYMULTIPLIER) <= Math.Min(Math.Abs(p1), Math.Abs(p2));
        }

        public static bool qFuzzyIsNull(double value)
        {
            // Absolute tolerance of 1e-12, independent of the value's scale.
            return Math.Abs(value) <= FUZZYCOMPARER;
        }
    }
}
