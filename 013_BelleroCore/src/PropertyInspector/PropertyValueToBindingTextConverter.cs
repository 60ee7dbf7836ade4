/*
 * Shows the binding text when the value is a BindingValue and null for any plain value, so the
 * binding-text field stays empty for constants. Converting back throws NotSupportedException, so
 * only one-way bindings are supported.
 */
namespace Bellero.Core.PropertyInspector;

using System;
using System.Globalization;
using System.Windows.Data;

using Domain.Core.PropertySystem;

public class PropertyValueToBindingTextConverter : IValueConverter
{
    #region Public Methods and Operators

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var bindingValue = value as BindingValue;
        if (bindingValue != null)
        {
            return bindingValue.BindingText;
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
