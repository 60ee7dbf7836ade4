/*
 * Turns a transparency percentage into an opacity by dividing by 100 and subtracting the result
 * from 1, so 25 becomes 0.75. Input that isn't numeric counts as 0 and gives opacity 1. No
 * clamping is applied, so 150 would give -0.5.
 */
using Domain.Core.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.Controls
{
    public class TransparencyToOpacityConverter : IValueConverter
    {
        private const double DoubleHundred = 100d;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1 - ConvertToDouble(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static double ConvertToDouble(object value)
        {
            double? doubleValue = PrimitiveValueConverter.TryConvertToNumber<double>(value);

            if (!doubleValue.HasValue)
            {
                return 0;
            }

            return doubleValue.Value / DoubleHundred;
        }
    }
}
