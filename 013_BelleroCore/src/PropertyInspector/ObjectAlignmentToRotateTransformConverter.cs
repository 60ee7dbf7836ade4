/*
 * Turns an alignment string, plus a parameter naming the alignment type, into a new
 * RotateTransform. Each value has a fixed angle, except Stretch, which depends on the type.
 * Unknown or null values yield null, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Bellero.Core.PropertyInspector
{
    public class ObjectAlignmentToRotateTransformConverter : IValueConverter
    {
        private const double Angle0 = 0.0;
        private const double Angle90 = 90.0;
        private const double Angle180 = 180.0;
        private const double Angle270 = 270.0;

        /// <summary>
        /// Example: "Top" gives 270 degrees and "Left" gives 180. "Stretch" gives 90 only when the
        /// type is exactly "ObjectAlignmentV", and 0 otherwise, including for a null type.
        /// </summary>
        public static RotateTransform? GetRotateTransform(string? objectAlignmentValue, string? objectAlignmentType)
        {
            switch (objectAlignmentValue)
            {
                case "Left":
                    return GetRotateTransform(Angle180);
                case "Center":
                    return GetRotateTransform(Angle0);
                case "Right":
                    return GetRotateTransform(Angle0);
                case "Top":
                    return GetRotateTransform(Angle270);
                case "Middle":
                    return GetRotateTransform(Angle90);
                case "Bottom":
                    return GetRotateTransform(Angle90);
                case "Stretch":
                    return objectAlignmentType == "ObjectAlignmentV" ? GetRotateTransform(Angle90) : GetRotateTransform(Angle0);
            }

            return null;
        }

        /// <summary>
        /// A new transform is created on every call, so no instance is shared between targets.
        /// </summary>
        private static RotateTransform GetRotateTransform(double angle)
        {
            return new RotateTransform()
            {
                Angle = angle
            };
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value or parameter becomes null. A null value returns null, and Stretch
            // with a null parameter falls to 0 degrees.
            return GetRotateTransform(value as string, parameter as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
