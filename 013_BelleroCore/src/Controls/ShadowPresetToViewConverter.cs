/*
 * Renders a preview for a shadow preset name: a rounded 20×20 square with a fixed fill. For the
 * eight directional names, the square also gets a DropShadowEffect pointing toward the named side.
 * GetShadowPreset is public and static and builds a new Path and effect on each call.
 * "CenterCenter", null and unknown names leave the square without any effect, and converting back
 * throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Bellero.Core.Controls
{
    public class ShadowPresetToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetShadowPreset(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static Path GetShadowPreset(string shadowPreset)
        {
            var shadowPresetPath = CreateShadowPresetPath();
            var shadow = new DropShadowEffect
            {
                BlurRadius = 1,
                ShadowDepth = 3,
                Color = new Color()
            };

            // Direction is in degrees counterclockwise from the right, so 0 points right, 90 up,
            // 180 left and 270 down. For example, "LeftBottom" uses 225, which casts the shadow
            // down and to the left of the square.
            switch (shadowPreset)
            {
                case "LeftTop":
                    shadow.Direction = 135;
                    shadowPresetPath.Effect = shadow;
                    break;
                case "LeftCenter":
                    shadow.Direction = 180;
                    shadowPresetPath.Effect = shadow;
                    break;
                case "LeftBottom":
                    shadow.Direction = 225;
                    shadowPresetPath.Effect = shadow;
                    break;
                case "CenterTop":
                    shadow.Direction = 90;
                    shadowPresetPath.Effect = shadow;
                    break;
                case "CenterBottom":
                    shadow.Direction = 270;
                    shadowPresetPath.Effect = shadow;
                    break;
                case "RightTop":
                    shadow.Direction = 45;
                    shadowPresetPath.Effect = shadow;
                    break;
                case "RightCenter":
                    shadow.Direction = 0;
                    shadowPresetPath.Effect = shadow;
                    break;
                case "RightBottom":
                    shadow.Direction = 315;
                    shadowPresetPath.Effect = shadow;
                    break;
                // The effect is assigned only in the directional cases. Here, and for any unlisted
                // name, the DropShadowEffect built above is left unused.
                case "CenterCenter":
                    break;
            }

            return shadowPresetPath;
        }

        /// <summary>
        /// Stretch.Uniform scales the rounded 20×20 rectangle to fit the space the host gives the
        /// Path while keeping it square, and the radius of 2 rounds each corner.
        /// </summary>
        private static Path CreateShadowPresetPath()
        {
            var shadowPathData = new RectangleGeometry
            {
                RadiusX = 2,
                RadiusY = 2,
                Rect = new Rect(0, 0, 20, 20)
            };

            var shadowPath = new Path
            {
                Fill = (SolidColorBrush) new BrushConverter().ConvertFromString("#FFEEF4FF"),
                Stretch = Stretch.Uniform,
                Data = shadowPathData
            };

            return shadowPath;
        }
    }
}
