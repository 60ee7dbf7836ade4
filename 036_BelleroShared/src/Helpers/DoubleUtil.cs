using System;

namespace Bellero.Shared.Helpers
{
    /// <summary>
    /// Compares doubles with a tolerance, so values that differ only by rounding errors of the
    /// arithmetic count as equal.
    /// </summary>
    public static class DoubleUtil
    {
        /// <summary>
        /// Smallest step between 1.0 and the next double.
        /// </summary>
        private const double Epsilon = 2.2204460492503131e-016;

        /// <summary>
        /// True when the difference is within the rounding error of values of this size.
        /// </summary>
        public static bool AreClose(double value1, double value2)
        {
            // Also covers equal infinities.
            if (value1 == value2)
            {
                return true;
            }

            var tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            var delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }

        public static bool AreEqual(double value1, double value2) => AreClose(value1, value2);

        public static bool IsZero(double value) => Math.Abs(value) < 10.0 * Epsilon;
    }
}
