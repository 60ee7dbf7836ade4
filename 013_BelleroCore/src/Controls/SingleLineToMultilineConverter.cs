/*
 * Binding converter that turns LF line breaks into CRLF for display and CRLF back into LF on the
 * way to the source; any non-string value becomes null. Example: "a\nb" is shown as "a\r\nb".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.Controls
{
    public class SingleLineToMultilineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Replace("\n", "\r\n");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Replace("\r\n", "\n");
        }
    }
}
