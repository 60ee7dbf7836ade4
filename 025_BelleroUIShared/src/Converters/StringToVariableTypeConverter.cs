using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.UI.Shared.Converters
{
    /// <summary>
    /// Shows a variable value as text and reads the edited text back as the variable editor type
    /// named by the parameter (BOOL, LONG, ULONG, DOUBLE; any other type keeps the text). Text that
    /// does not parse leaves the source unchanged.
    /// </summary>
    public class StringToVariableTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null)
            {
                return value;
            }

            switch (parameter as string)
            {
                case "BOOL":
                    return bool.TryParse(text, out var boolValue) ? boolValue : Binding.DoNothing;
                case "LONG":
                    return long.TryParse(text, NumberStyles.Integer, culture, out var longValue) ? longValue : Binding.DoNothing;
                case "ULONG":
                    return ulong.TryParse(text, NumberStyles.Integer, culture, out var ulongValue) ? ulongValue : Binding.DoNothing;
                case "DOUBLE":
                    return double.TryParse(text, NumberStyles.Float, culture, out var doubleValue) ? doubleValue : Binding.DoNothing;
                default:
                    return text;
            }
        }
    }
}
