/*
 * Builds display text for a binding destination from a list of instance models: the selected names
 * joined by commas, or else a localized create-new placeholder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using MELSALIO.Swf.VariableBindingManagementUI.Localization;

namespace MELSALIO.Swf.VariableBindingManagementUI.Converters
{
    public class BindingDestinationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Kept when the value isn't a List of InstanceModel, the list is empty, or nothing is
            // selected.
            string returnValue = "< " + BindingTranslationSource.Instance["CreateNew"] + " >";
            if (value is List<Models.InstanceModel> bindings && bindings.Any())
            {
                if (bindings.Any(b => b.FlagSelected))
                {
                    // Joined with no space, so selected A and C give "A,C".
                    returnValue = string.Join(",", bindings.Where(e => e.FlagSelected).Select(b => b.Name));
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
