/*
 * One-way binding converter that turns a ColorElement into a short label: "ID:n" when UseColorId
 * is set, otherwise "RGB:" followed by the upper-cased color text. Any other input gives an empty
 * string.
 */
using System;
using System.Windows.Media;
using Domain.Core.Common;
using System.Windows.Data;
using System.Globalization;
using static System.FormattableString;

namespace Bellero.Core.Controls
{
    public sealed class ColorElementToLabelConverter : IValueConverter
    {
        /// <summary>
        /// Number of leading characters dropped from a color's string form; ColorPicker uses it as
        /// well.
        /// </summary>
        public static readonly int ApplicableColorValue = 3;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ColorElement ce))
                return string.Empty;

            return ce.UseColorId
                ? Invariant($"ID:{ce.ColorIndex}")
                : Invariant($"RGB:{PrimitiveValueConverter.ConvertToString(ce.Color).Substring(ApplicableColorValue).ToUpperInvariant()}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
