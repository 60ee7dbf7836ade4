/*
 * Maps six alignment strings to distinct icon names, one per value. Every other input, including
 * "Stretch", null or a non-string, yields null, since the returned variable is never assigned.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.PropertyInspector
{
    public class TextAlignmentToIconNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Left unassigned, so every input without a case, such as "Stretch", returns null.
            string? iconFileName = null;

            if (value is string textAlignment)
            {
                switch (textAlignment)
                {
                    case "Left":
                        return "action_align_horizontal_left";
                    case "Center":
                        return "action_align_horizontal_center";
                    case "Right":
                        return "action_align_horizontal_right";
                    case "Top":
                        return "action_align_top";
                    case "Middle":
                        return "action_align_middle";
                    case "Bottom":
                        return "action_align_bottom";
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
