/*
 * Converter that chooses a label brush for text on a solid-colored background: white when the
 * brush color's brightness falls below a threshold, black otherwise and for any value that is not
 * a SolidColorBrush. The threshold comes from the parameter when it parses as a float, else 0.45.
 */
using Bellero.Shared.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public sealed class SolidBrushToLabelColorConverter : IValueConverter
    {
        private float DefaultThreshold { get; } = 0.45f;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resultValue = Brushes.Black;
            if (value is not SolidColorBrush colorBrush)
            {
                return resultValue;
            }

            // The parameter is turned into a string with the invariant culture before parsing, so
            // numeric and string parameters are both accepted; null or unparsable input falls back
            // to the default.
            if (parameter == null
                || !System.Convert.ToString(parameter, CultureInfo.InvariantCulture).TryParseToSingle(out var threshold))
            {
                threshold = DefaultThreshold;
            }

            // E.g. with the default 0.45, brightness 0.3 gets a white label and exactly 0.45 stays
            // black, because the test is strictly less than.
            if (colorBrush.Color.GetBrightness() < threshold)
            {
                resultValue = Brushes.White;
            }

            return resultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
