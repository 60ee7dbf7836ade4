/*
 * Builds a split-panel header by appending a space and the localized "Instance" text to the bound
 * value. For example, a value of 3 yields "3 " followed by that text, and null yields an empty
 * string. ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MELSALIO.Swf.VariableBindingManagementUI.Localization;

namespace MELSALIO.Swf.VariableBindingManagementUI.Converters
{
    /// <summary>
    /// To locaise strings in add instance to source device window split panel headers
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    /// </summary>
    public class AddInstancesToSourceDeviceHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = string.Empty;
            if (value != null)
            {
                result = value + " " + BindingTranslationSource.Instance["Instance"];
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
