/*
 * Static color helpers shared by the picker controls. Palette data comes from an IColorSetService
 * resolved once in the static constructor, and the standard color list read from the script global
 * "StandardColors" is built on the first request and cached. Packed integers are unpacked with
 * BitConverter; on a little-endian machine the low byte becomes blue, the next green and the third
 * red, and the top byte is ignored. The remaining helpers convert between HSV and RGB, pack colors
 * into 0xRRGGBB integers, build evenly spaced spectrum colors, parse #RRGGBB text and raise routed
 * color-change events.
 */
using Bellero.ScriptServices;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Math = System.Math;

namespace Bellero.Core.Controls
{
    public static class ColorUtility
    {
        #region Private Fields

        private static readonly IColorSetService ColorSetService;
        private static IEnumerable<ColorElement> _standardColors;

        /// <summary>
        /// Opaque alpha used wherever colors are built with FromArgb.
        /// </summary>
        private const int A = 255;
        #endregion

        #region Constructor and Destructor

        static ColorUtility()
        {
            ColorSetService = UIServiceProvider.Instance.Resolve<IDomainServiceProvider>().GetService<IColorSetService>();
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// With isColorIndexEnabled, value is a palette index and the service returns its packed
        /// color; otherwise value itself is the packed color. For example, 0x112233 unpacks to
        /// R=0x11, G=0x22, B=0x33. Only the index path sets UseColorId and a ColorIndex.
        /// </summary>
        public static ColorElement GetColorElement(bool isColorIndexEnabled, int value)
        {
            ColorElement colorElement;

            if (isColorIndexEnabled)
            {
                var colorValue = BitConverter.GetBytes(ColorSetService.GetColorValue(value));
                colorElement = new ColorElement(Color.FromRgb(colorValue[2], colorValue[1], colorValue[0]), value)
                { UseColorId = true };
            }
            else
            {
                var colorValue = BitConverter.GetBytes(value);
                colorElement = new ColorElement(Color.FromRgb(colorValue[2], colorValue[1], colorValue[0]));
            }

            return colorElement;
        }

        /// <summary>
        /// Computed on the first call and served from _standardColors afterwards.
        /// </summary>
        public static IEnumerable<ColorElement> GetStandardColors()
        {
            return _standardColors ?? (_standardColors = ConvertToColorList(ScriptProvider.Instance.GetGlobal("StandardColors")?.Mapping()));
        }

        /// <summary>
        /// Builds a new list on each call from the currently selected color set. A missing set, or
        /// a set without Colors, gives an empty list.
        /// </summary>
        public static IEnumerable<ColorElement> GetCurrentColorList()
        {
            IList<ColorElement> colorList = new List<ColorElement>();

            var currentColorSet = ColorSetService.GetColorSetByIndex(ColorSetService.SelectedColorSetNumber);
            if (currentColorSet == null)
            {
                return colorList;
            }

            var colorSet = currentColorSet.Colors;
            if (colorSet == null)
            {
                return colorList;
            }

            colorSet.ForEach(item =>
            {
                // Each value is formatted with the invariant culture and parsed by int.Parse,
                // which throws on non-numeric text; every element is then marked UseColorId.
                var colorElement = GetColorElement(item.Key, int.Parse(Convert.ToString(item.Value, CultureInfo.InvariantCulture)));
                colorElement.UseColorId = true;
                colorList.Add(colorElement);
            });
            return colorList;
        }

        /// <summary>
        /// An entry whose key or value is not an integer becomes a default element (default Color,
        /// index -1) instead of being skipped, so the output has one element per input pair.
        /// </summary>
        private static IEnumerable<ColorElement> ConvertToColorList(IDictionary<string, object> keyValuePairs)
        {
            var colorList = new List<ColorElement>(keyValuePairs.Count);

            colorList.AddRange(keyValuePairs.Select(x =>
            {
                if (!x.Key.TryParseToInt32(out int colorIndex) || !Convert.ToString(x.Value, CultureInfo.InvariantCulture).TryParseToInt32(out int colorValue))
                {
                    return new ColorElement { UseColorId = true };
                }

                return GetColorElement(colorIndex, colorValue);
            }));

            return colorList;
        }

        /// <summary>
        /// Same byte unpacking as above, with an explicit opaque alpha and the given palette index.
        /// </summary>
        private static ColorElement GetColorElement(int colorIndex, int colorValue)
        {
            var colorBytes = BitConverter.GetBytes(colorValue);
            return new ColorElement(Color.FromArgb(A, colorBytes[2], colorBytes[1], colorBytes[0]), colorIndex) { UseColorId = true };
        }

        /// <summary>
        /// Chroma-based HSV to RGB, with hue in degrees and saturation and value from 0 to 1.
        /// Example: hue 120 with s=v=1 gives c=1, h=2, x=0 and m=0, and sector 2 yields pure green.
        /// </summary>
        public static Color ConvertHsvToRgb(double hue, double saturation, double value)
        {
            var c = value * saturation;

            // Folding 360 to 0 keeps the sector index below 6.
            if (hue.Equals(360.0))
            {
                hue = 0;
            }

            var h = hue / 60.0;
            var x = c * (1.0 - Math.Abs(h % 2.0 - 1.0));
            var m = value - c;

            switch ((int)h)
            {
                case 0:
                    return BuildColor(c, x, 0.0, m);
                case 1:
                    return BuildColor(x, c, 0.0, m);
                case 2:
                    return BuildColor(0.0, c, x, m);
                case 3:
                    return BuildColor(0.0, x, c, m);
                case 4:
                    return BuildColor(x, 0.0, c, m);
                // Sector 5, hues from 300 up to 360 degrees, lands here.
                default:
                    return BuildColor(c, 0.0, x, m);
            }
        }

        /// <summary>
        /// Returns hue in degrees from 0 up to 360, with saturation and value from 0 to 1; grays
        /// and black get hue 0. Example: magenta (255,0,255) has max 1, min 0 and delta 1; the red
        /// branch gives (0-1)/1 = -1, times 60 is -60, plus 360 is 300.
        /// </summary>
        public static void ConvertRgbToHsv(Color color, out double hue, out double saturation, out double value)
        {
            var r = color.R / 255.0;
            var g = color.G / 255.0;
            var b = color.B / 255.0;

            var min = Math.Min(r, Math.Min(g, b));
            var max = Math.Max(r, Math.Max(g, b));

            value = max;
            var delta = max - min;

            if (value.Equals(0))
            {
                saturation = 0;
            }
            else
            {
                saturation = delta / max;
            }

            if (saturation.Equals(0))
            {
                hue = 0;
            }
            else if (r.Equals(max))
            {
                hue = (g - b) / delta;
            }
            else if (g.Equals(max))
            {
                hue = 2.0 + ((b - r) / delta);
            }
            else
            {
                hue = 4.0 + ((r - g) / delta);
            }

            hue = hue * 60.0;
            if (hue < 0)
            {
                hue = hue + 360.0;
            }
        }

        /// <summary>
        /// A null issuer raises nothing.
        /// </summary>
        public static void FireSelectedColorChangedEvent(UIElement issuer, RoutedEvent routedEvent, Color oldColor, Color newColor)
        {
            var eventArgument = new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor) { RoutedEvent = routedEvent };
            issuer?.RaiseEvent(eventArgument);
        }

        /// <summary>
        /// Packs to 0xRRGGBB and drops alpha, e.g. (0x11,0x22,0x33) gives 1122867.
        /// </summary>
        public static int ToValue(this Color color)
        {
            return (color.R << 16) | (color.G << 8) | color.B;
        }

        /// <summary>
        /// Returns colorCount fully saturated hues spaced evenly from red, e.g. 6 gives hues 0, 60,
        /// 120, 180, 240 and 300. A count of zero gives an empty array.
        /// </summary>
        public static Color[] GetSpectrumColors(int colorCount)
        {
            var colors = new Color[colorCount];

            for (var i = 0; i < colorCount; i++)
            {
                var h = i * 360.0 / colorCount;

                colors[i] = ConvertHsvToRgb(h, 1.0, 1.0);
            }

            return colors;
        }

        /// <summary>
        /// Accepts only seven-character text such as "#FF8000". Any other text, or text that makes
        /// FromHtml throw, yields false with Transparent as the output. The alpha of the parsed
        /// color is discarded.
        /// </summary>
        public static bool TryToColorFromHtml(string html, out Color color)
        {
            color = Colors.Transparent;

            if (string.IsNullOrEmpty(html) || html.Length != 7)
            {
                return false;
            }

            try
            {
                var drawingColor = System.Drawing.ColorTranslator.FromHtml(html);
                color = Color.FromRgb(drawingColor.R, drawingColor.G, drawingColor.B);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Adds m to each channel and scales by 255.5; the byte cast truncates, so a full channel
        /// of 1.0 yields 255.
        /// </summary>
        private static Color BuildColor(double red, double green, double blue, double m)
        {
            return Color.FromArgb(A, (byte)((red + m) * 255.5), (byte)((green + m) * 255.5), (byte)((blue + m) * 255.5));
        }

        #endregion
    }
}
