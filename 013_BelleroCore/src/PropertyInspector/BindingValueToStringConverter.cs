/*
 * Turns a BindingValue into its binding text for display and passes any other value through
 * unchanged. The reverse direction hands the value back as it is, so edited text is never turned
 * back into a BindingValue.
 */
namespace Bellero.Core.PropertyInspector;

using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

using Domain.Core.PropertySystem;

public class BindingValueToStringConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var bindingValue = value as BindingValue;
        if (bindingValue != null)
        {
            return bindingValue.BindingText;
        }

        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
