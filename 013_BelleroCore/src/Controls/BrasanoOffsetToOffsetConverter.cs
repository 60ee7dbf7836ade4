/*
 * Converts in both directions between an int holding an offset scaled by 10000 and a double. An
 * int is divided by 10000, a double is multiplied by 10000 and rounded, and any other value gives
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.Controls
{
    public class BrasanoOffsetToOffsetConverter : IValueConverter
    {
        private const double OffsetCoefficient = 10000.0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case int i:
                    return i/OffsetCoefficient;

                case double d:
                    return (int) Math.Round(d*OffsetCoefficient);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The runtime type of the value picks the direction, so ConvertBack just reuses
            // Convert. For example, 0.25 becomes 2500 and 2500 becomes 0.25.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
