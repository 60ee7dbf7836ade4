/*
 * Maps a bound value to a localized consistency label. A ValidationResult counts as inconsistent
 * when it has any messages, and a DestinationBindingModel follows its IsValid flag. Any other
 * value, including null, yields the no-binding label.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using MELSALIO.Swf.DataBinding;
using MELSALIO.Swf.VariableBindingManagementUI.Localization;
using MELSALIO.Swf.VariableBindingManagementUI.Models;

namespace MELSALIO.Swf.VariableBindingManagementUI.Converters
{
    public class ConsistencyCheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string returnValue;
            var validationResult = value as ValidationResult;
            var binding = value as DestinationBindingModel;
            if (validationResult != null)
            {
                // Only whether messages exist matters; their content is not inspected.
                returnValue = validationResult.Messages.Any() ? BindingTranslationSource.Instance["Inconsistent"] : BindingTranslationSource.Instance["Consistent"];
            }
            else if (binding != null)
            {
                returnValue = binding.IsValid ? BindingTranslationSource.Instance["Consistent"] : BindingTranslationSource.Instance["Inconsistent"];
            }
            else
            {
                returnValue = BindingTranslationSource.Instance["NoBinding"];
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: ConvertBack throws, so bindings using this converter must not write
            // back to their source.
            throw new NotImplementedException();
        }
    }
}
