using System;
using System.Globalization;
using System.Windows.Data;
using Bellero.Core.TabManagement;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.PropertyInspector
{
    public class GridViewCellErrorLevelConverter : IMultiValueConverter
    {
        private const int PropertyNamePos = 0;
        private const int ErrorPos = 1;
        private const int ItemPos = 2;


        /// <summary>
        ///     Converts from multi values to single
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the message converter, this one needs exactly three values. It also returns
            // None when the collection is missing, even though only the item is queried.
            if (values == null || values.Length != 3)
            {
                return ErrorLevel.None;
            }

            var propertyName = values[PropertyNamePos] as string;
            if (propertyName == null)
            {
                return ErrorLevel.None;
            }

            if (!(values[ErrorPos] is ValidationModelCollection))
            {
                return ErrorLevel.None;
            }

            if (!(values[ItemPos] is IGridViewItem gridViewItem))
            {
                return ErrorLevel.None;
            }

            return gridViewItem.GetPropertyErrorLevel(GridViewCellErrorMessageConverter.NormalizePropertyName(propertyName));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
