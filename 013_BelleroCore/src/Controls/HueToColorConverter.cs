/*
 * Converter that maps a hue value to the fully saturated, full-brightness color of that hue by
 * calling ColorUtility.ConvertHsvToRgb with saturation and value 1; it is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.Controls
{
    public class HueToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The value must be a boxed double; a boxed int or other type throws
            // InvalidCastException here.
            var hue = (double) value;
            return ColorUtility.ConvertHsvToRgb(hue, 1, 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
