/*
 * Two-way converter between ColorSelectorType and a selector's SelectedIndex. ID maps to 0 and RGB
 * to 1; any other value, including Both, maps to -1, meaning no selection.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Domain.Core.Common;

namespace Bellero.Core.Controls
{
    public class ColorSelectorEnumToSelectedIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, unset or unconvertible input also gives -1.
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                return -1;
            }

            if (!PrimitiveValueConverter.TryConvert(value, out ColorSelectorType colorSelectorType))
            {
                return -1;
            }

            int returnValue;

            switch (colorSelectorType)
            {
                case ColorSelectorType.ID:
                    returnValue = 0;
                    break;
                case ColorSelectorType.RGB:
                    returnValue = 1;
                    break;
                default:
                    returnValue = -1;
                    break;
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse mapping sends 0 to ID, 1 to RGB and anything else to Both, including -1,
            // null or unconvertible input. Both therefore survives a round trip.
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                return ColorSelectorType.Both;
            }

            if (!PrimitiveValueConverter.TryConvert(value, out int selectedIndex))
            {
                return ColorSelectorType.Both;
            }

            ColorSelectorType colorSelectorType;

            switch (selectedIndex)
            {
                case 0:
                    colorSelectorType = ColorSelectorType.ID;
                    break;
                case 1:
                    colorSelectorType = ColorSelectorType.RGB;
                    break;
                default:
                    colorSelectorType = ColorSelectorType.Both;
                    break;
            }

            return colorSelectorType;
        }
    }
}
