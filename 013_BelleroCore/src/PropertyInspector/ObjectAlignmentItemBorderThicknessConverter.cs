/*
 * Gives an alignment item its border. Exactly "Stretch" gets no border, and every other value,
 * including null or a non-string, gets a 1-unit right edge.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Bellero.Core.PropertyInspector
{
    public class ObjectAlignmentItemBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string textAlignment && textAlignment=="Stretch")
            {
                return new Thickness(0, 0, 0, 0);
            }
            return new Thickness(0, 0, 1, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
