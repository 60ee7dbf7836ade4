/*
 * Converter that substitutes black for a null or unset color value so the target still receives a
 * color, and passes every other value through unchanged in both directions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class NullableColorValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result = value;
            // Any other value is returned as is, even one that is not a Color.
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                result = Colors.Black;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
