/*
 * Tells whether a sequence of UndefinedSourceInfo has any element, returning true or false, or
 * null when the value is not such a sequence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

namespace Bellero.Core.Controls
{
    public class UndefinedSourceInfoToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable<UndefinedSourceInfo>)?.Any();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
