/*
 * A multi-binding converter that returns the first non-null input in binding order. It returns
 * null when the array is null, empty or all null. ConvertBack throws, so it works only one way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Bellero.Core.PropertyInspector
{
    public class FirstNonNullValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return null;
            }

            return values.FirstOrDefault(o => o != null);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
