/*
 * Maps an alignment string to an icon name. Left, Right, Top and Bottom share the edge icon,
 * Center and Middle share the centre icon, and Stretch has its own. Other values yield null. The
 * value set matches ObjectAlignmentToRotateTransformConverter, which assigns each of these values
 * an angle.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.PropertyInspector
{
    public class ObjectAlignmentToIconNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Never assigned, so every unmatched input, null included, returns null.
            string? iconFileName = null;

            if (value is string textAlignment)
            {
                switch (textAlignment)
                {
                    case "Left":
                        return "object_align_edge";
                    case "Center":
                        return "object_align_centre";
                    case "Right":
                        return "object_align_edge";
                    case "Top":
                        return "object_align_edge";
                    case "Middle":
                        return "object_align_centre";
                    case "Bottom":
                        return "object_align_edge";
                    case "Stretch":
                        return "object_stretch";
                }
            }

            return iconFileName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
