/*
 * Maps a corner style name to a 25×25 black Path that previews that corner shape. Each of the
 * three geometries is parsed once into a static field and shared by every Path the converter
 * returns.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Bellero.Core.Controls
{
    public class CornerStyleToImageConverter : IValueConverter
    {
        private static readonly Geometry NoneGeometry = Geometry.Parse("M0,0L20,0L20,20L0,20Z");
        private static readonly Geometry CutGeometry = Geometry.Parse("M0, 0L0,5 5,0 10,0 15,0 20,5 20,10 20,15 15,20 10,20 5,20 0,15 0,10z");
        private static readonly Geometry RoundGeometry = Geometry.Parse("M0.5,5.5C0.5,2.73857625084603,2.73857625084603,0.5,5.5,0.5L14.5,0.5C17.261423749154,0.5,19.5,2.73857625084603,19.5,5.5L19.5,19.5C19.5,22.261423749154,17.261423749154,24.5,14.5,24.5L5.5,24.5C2.73857625084603,24.5,0.5,22.261423749154,0.5,19.5z");

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var returnImage = new Path();
            returnImage.Width = 25;
            returnImage.Height = 25;
            returnImage.Fill = Brushes.Black;

            // "as string" yields null for values that are not strings, and null falls to the
            // default case. Unknown styles and non-strings therefore still get a Path, just one
            // with no geometry, rather than a null result.
            switch (value as string)
            {
                case "None":
                    returnImage.Data = NoneGeometry;
                    break;
                case "Cut":
                    returnImage.Data = CutGeometry;
                    break;
                case "Round":
                    returnImage.Data = RoundGeometry;
                    break;
                default:
                    returnImage.Data = null;
                    break;
            }

            return returnImage;
        }

        /// <summary>
        /// No style can be recovered from the preview, so converting back always gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
