using System.Windows.Media;

namespace BRASANO.Core.Internals
{
    internal static class PenExtensions
    {
        /// <summary>
        /// Whether the pen strokes with a dash pattern rather than a solid line.
        /// </summary>
        public static bool HasPattern(this Pen pen)
        {
            return pen?.DashStyle != null && pen.DashStyle != DashStyles.Solid;
        }
    }
}
