using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Domain.Core.PropertySystem;

namespace Bellero.Core.Controls
{
    /// <summary>
    /// Will check whether edited binding value's target or source is undefined and show a warning icon with tooltip.
    /// Undefined target means target also defined in graphic object
    /// </summary>
    public class UndefinedBindingVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Visible when any source has an undefined property or no object id; a null value or null
        /// source list collapses the icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bindingValue = value as BindingValue;
            return bindingValue?.BindingSources?.Any(bindingSource => bindingSource.IsPropertyUndefined || bindingSource.ObjectId is null) ?? false ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
