/*
 * Value converter that replaces the alpha channel of a bound Color with the integer converter
 * parameter and keeps its red, green and blue channels. Input that is not a Color yields
 * Transparent, and a parameter that does not convert leaves the color unchanged. ConvertBack is
 * not supported.
 */
using Domain.Core.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public sealed class ColorToTransparencyColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color result;
            if (value is Color color)
            {
                result = color;
            }
            else
            {
                return Colors.Transparent;
            }

            if (PrimitiveValueConverter.TryConvert(parameter, out int number))
            {
                // E.g. parameter 128 with opaque red gives half-transparent red.
                result = Color.FromArgb((byte) number, color.R, color.G, color.B);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
