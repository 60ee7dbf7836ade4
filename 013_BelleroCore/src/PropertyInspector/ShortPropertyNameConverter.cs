/*
 * Turns a PropertyEditorItem into a short display name, looked up on the first property object of
 * its context. Range screen objects use a formatted range name, and list children are prefixed
 * with the list's name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    public class ShortPropertyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is PropertyEditorItem editorItem))
            {
                return null;
            }

            // Only the first selected object is consulted, so the name reflects that object even
            // when several are selected.
            var po = editorItem.Context.PropertyObjects[0];
            var prop = po.GetProperty(editorItem.FullName);

            if (prop == null)
            {
                // When the property is not found, the editor item itself is returned rather than a
                // string.
                return value;
            }

            // The range check comes before the list check, so range objects always use
            // ConverterHelper's formatting of FullName.
            if (po.Type == ObjectType.UIScreenRange)
            {
                return ConverterHelper.FormatRangePropertyName(editorItem.FullName, false);
            }

            if (prop.Parent is IListProperty)
            {
                // Builds the list's name followed by the child's name through AppendPropertyName.
                return prop.Parent.Name.AppendPropertyName(prop.Name);
            }

            return prop.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
