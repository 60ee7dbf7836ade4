/*
 * Shows an inconsistency indicator only when the first value reads as true and the second is a
 * ValidationResult carrying at least one message; every other case collapses it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using MELSALIO.Swf.DataBinding;

namespace MELSALIO.Swf.VariableBindingManagementUI.Converters
{
    public class InconsistencyVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility result;
            // A null array or fewer than two inputs collapses the indicator rather than throwing,
            // and values beyond the second are ignored.
            if (values == null || values.Length < 2)
            {
                result = Visibility.Collapsed;
            }
            else
            {
                // values[0] is parsed from its string form; a null or non-boolean first value
                // counts as not consistent.
                bool consistent;
                // TryParse ignores case, so "True" and "true" both count, and its return value can
                // be discarded because a failed parse leaves false.
                bool.TryParse(System.Convert.ToString(values[0], CultureInfo.InvariantCulture), out consistent);
                var validationResult = values[1] as ValidationResult;
                if (!consistent)
                {
                    result = Visibility.Collapsed;
                }
                else if (validationResult != null && validationResult.Messages.Any())
                {
                    result = Visibility.Visible;
                }
                else
                {
                    result = Visibility.Collapsed;
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
