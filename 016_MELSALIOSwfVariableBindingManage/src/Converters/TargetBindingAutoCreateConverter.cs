/*
 * Shows an element only when a list of instance models has a selected entry whose original
 * instance is flagged auto; otherwise the element is collapsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using MELSALIO.Swf.VariableBindingManagementUI.Models;

namespace MELSALIO.Swf.VariableBindingManagementUI.Converters
{
    public class TargetBindingAutoCreateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility returnValue = Visibility.Collapsed;
            
            // Direct cast: a value of another type throws InvalidCastException, while null passes
            // and leaves the result collapsed.
            List<InstanceModel> targetBindings = (List<InstanceModel>)value;
            if (targetBindings != null)
            {
                if (targetBindings.Any(e => e.FlagSelected && e.OriginalInstance.IsAuto))
                {
                    returnValue = Visibility.Visible;
                }
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
