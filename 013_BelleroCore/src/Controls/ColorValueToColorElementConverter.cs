/*
 * Turns a bound value into a ColorElement for display. A ColorElement passes through unchanged. A
 * property collection is read for its color-index flag and its fill value, and the pair is handed
 * to ColorUtility. Anything else becomes transparent.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.Controls
{
    public sealed class ColorValueToColorElementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        /// <summary>
        /// The instance Convert delegates here and ignores the target type, parameter and culture.
        /// </summary>
        public static ColorElement Convert(object value)
        {
            var colorElement = value as ColorElement;
            if (colorElement != null)
            {
                return colorElement;
            }

            var properties = value as IPropertyCollection;
            if (properties == null)
            {
                return new ColorElement(Colors.Transparent);
            }

            const string colorIndexEnabled = nameof(GraphicsObject.ColorIndexEnabled);
            const string fillValue = nameof(GraphicsObject.Value);
            var colorIndexEnabledValue = properties.GetValueOrDefault<bool?>(colorIndexEnabled);
            object value1 = properties.GetValue(fillValue);
            // When the fill property holds a BindingValue rather than a plain value, its
            // FallbackValue stands in for the fill.
            var bindingValue = value1 as BindingValue;
            if (bindingValue != null)
            {
                value1 = bindingValue.FallbackValue;
            }

            // Transparent is returned when the flag is absent, the fill is null, or the fill can't
            // be converted to an int.
            if (!colorIndexEnabledValue.HasValue || value1 == null || !PrimitiveValueConverter.TryConvert(value1, out int fillValueValue))
            {
                return new ColorElement(Colors.Transparent);
            }

            return ColorUtility.GetColorElement(colorIndexEnabledValue.Value, fillValueValue);
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
}
