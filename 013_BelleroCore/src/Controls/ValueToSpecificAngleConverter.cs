/*
 * Converter that wraps an integer angle into 0–359 and rounds it to the nearest multiple of the
 * parameter, working the same way in both directions. A value that does not convert to an int
 * yields null, and a missing or unconvertible parameter snaps to 1 degree.
 */
using Domain.Core.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.Controls
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class ValueToSpecificAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return AdjustAngle(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return AdjustAngle(value, parameter);
        }

        private int? AdjustAngle(object value, object parameter)
        {
            if (!PrimitiveValueConverter.TryConvert(value, out int angle))
            {
                return null;
            }

            if (!PrimitiveValueConverter.TryConvert(parameter, out int snapAngle))
            {
                snapAngle = 1;
            }

            // Adds whole turns until the angle is non-negative, e.g. -30 becomes 330.
            while (angle < 0)
            {
                angle += 360;
            }

            angle %= 360;
            var mod = angle % snapAngle;
            var halfSnapAngle = snapAngle / 2;
            // E.g. 330 with snap 45: mod 15 is at most half 22, giving 315; 370 with snap 15 wraps
            // to 10, mod 10 exceeds 7, giving 15. A remainder equal to the half rounds down, and
            // 355 with snap 15 rounds up to 360.
            angle = mod <= halfSnapAngle ? (angle / snapAngle) * snapAngle : (angle / snapAngle + 1) * snapAngle;

            return angle;
        }
    }
}
