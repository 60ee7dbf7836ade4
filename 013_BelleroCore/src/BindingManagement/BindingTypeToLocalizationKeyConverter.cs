/*
 * Maps a binding type, given either as its name or as a BindingType value, to the localization key
 * of its marker text, for one-way use in XAML bindings. The static string overload does the
 * lookup, and the instance Convert only turns its input into a name first.
 */
using System;
using System.Globalization;
using Domain.Core.BindingSystem;

namespace Bellero.Core.BindingManagement
{
    public class BindingTypeToLocalizationKeyConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is neither a string nor a BindingType yields null. A name that is not
            // matched exactly, including case, yields an empty string from the overload below.
            return value switch
            {
                string bindingTypeName => Convert(bindingTypeName),
                BindingType bt => Convert(bt.ToString()),
                _ => null
            };
        }

        public static string Convert(string bindingTypeName)
        {
            return bindingTypeName switch
            {
                "Alarm" => "MARKER_ALARM",
                "Variable" => "MARKER_VARIABLE",
                "GraphicObject" => "MARKER_GRAPHICOBJECT",
                "Target" => "MARKER_TARGET",
                "Recipe" => "MARKER_RECIPE",
                "LanguageTableId" => "MARKER_LANGUAGEID",
                "LanguageTableText" => "MARKER_LANGUAGETEXT",
                "LocalVariable" => "TXT_LOCAL_VARIABLE",
                "LanguageTableLocalId" => "MARKER_LOCAL_LANGUAGEID",
                "Equipment" => "MARKER_EQUIPMENT",
                _ => string.Empty
            };
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
