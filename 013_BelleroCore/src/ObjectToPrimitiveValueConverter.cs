using System;
using System.Globalization;
using System.Windows.Data;
using Domain.Core.Common;

namespace Bellero.Core
{
    /// <summary>
    /// Shows a property value as text and reads the edited text back as the primitive type given
    /// as the parameter; text that does not convert leaves the source unchanged.
    /// </summary>
    public class ObjectToPrimitiveValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ConvertToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is PrimitiveType primitiveType))
            {
                return value;
            }

            return (object)primitiveType.TryConvert(value) ?? Binding.DoNothing;
        }
    }
}
