/*
 * Scales a numeric value by a factor passed as the converter parameter. Going to the target, the
 * result is rounded to an int. Going back, the value is divided by the factor. A missing or
 * non-numeric parameter means a factor of 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Domain.Core.Common;

namespace Bellero.Core.Controls
{
    public class IntScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!PrimitiveValueConverter.TryConvert(parameter, out double scale))
            {
                scale = 1.0;
            }

            if (PrimitiveValueConverter.TryConvert(value, out double sourceValue))
            {
                // Math.Round sends ties to the even neighbour. For example, value 3 with parameter
                // 0.5 gives 1.5, which rounds to 2; with parameter 10, value 3 gives 30.
                return (int)Math.Round(sourceValue * scale);
            }

            // A value that can't be read as a number is passed through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!PrimitiveValueConverter.TryConvert(parameter, out double scale))
            {
                scale = 1.0;
            }

            // A zero factor skips the division, so the value is returned as it came, the same as
            // for non-numeric input.
            if (!scale.Equals(0.0) && PrimitiveValueConverter.TryConvert(value, out double sourceValue))
            {
                // Only int and int? targets are rounded. For example, 25 with factor 10 gives 2.5
                // for a double target and 2 for an int target, because the tie goes to the even
                // neighbour.
                return targetType == typeof(int) || targetType == typeof(int?)
                    ? (object)(int)Math.Round(sourceValue / scale)
                    : sourceValue / scale;
            }

            return value;
        }
    }
}
