/*
 * Returns a WPF color's HSL brightness, from 0 to 1, by converting it to a System.Drawing color.
 */
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    public static class ColorExtensions
    {
        public static float GetBrightness(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetBrightness();
        }
    }
}
