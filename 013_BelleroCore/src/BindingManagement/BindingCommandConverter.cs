/*
 * Combines two multi-binding inputs, a BindingType and a PropertyEditorItem, into one
 * BindingCommandParameter for a command. Any input that does not fit that shape gives null.
 */
namespace Bellero.Core.BindingManagement
{
    using Bellero.Core.PropertyInspector;

    using Domain.Core.BindingSystem;

    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BindingCommandConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert expects exactly this many values, in this order: the binding type first, the
        /// property editor item second.
        /// </summary>
        private static readonly int NumberOfParametersForConverter = 2;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            BindingType bindingType;
            PropertyEditorItem  propertyEditorItem;

            // A null array, a different count, or a wrong type at either position returns null
            // instead of throwing. A null editor item therefore fails its type check and never
            // reaches the throwing constructor.
            if (values != null && values.Length == NumberOfParametersForConverter)
            {
                var arg0 = values[0];
                if (!(arg0 is BindingType))
                {
                    return null;
                }
                bindingType = (BindingType)arg0;

                var arg1 = values[1];
                if (!(arg1 is PropertyEditorItem))
                {
                    return null;
                }
                propertyEditorItem = (PropertyEditorItem)arg1;
            }
            else
            {
                return null;
            }

            return new BindingCommandParameter(bindingType, propertyEditorItem);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion only runs one way, so writing back always throws.
            throw new NotSupportedException();
        }
    }
}
