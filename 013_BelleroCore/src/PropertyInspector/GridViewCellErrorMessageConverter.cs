/*
 * A multi-binding converter that expects values in the order property name,
 * ValidationModelCollection, grid item, and turns the matching errors into message text.
 * NormalizePropertyName strips indexer syntax from the name and is public static, so other code
 * can normalize names the same way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Bellero.Core.TabManagement;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.PropertyInspector
{
    public class GridViewCellErrorMessageConverter : DependencyObject, IMultiValueConverter
    {
        private const int PropertyNamePos = 0;
        private const int ErrorPos = 1;
        private const int ItemPos = 2;
        private const string IndexerPrefix = "Item[";

        /// <summary>
        ///     Converts from multi values to single
        /// </summary>
        ///
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than three values or a non-string name yields null. Values past the third are
            // ignored.
            if (values == null || values.Length < 3)
            {
                return null;
            }
            
            var propertyName = values[PropertyNamePos] as string;
            if (propertyName == null)
            {
                return null;
            }

            // The grid item has priority. The collection is consulted only when the third value is
            // not an IGridViewItem.
            if (values[ItemPos] is IGridViewItem gridViewItem)
            {
                return PropertyItemValidationHelper.BuildErrorMessage(gridViewItem.GetErrors(NormalizePropertyName(propertyName)));
            }

            if (values[ErrorPos] is ValidationModelCollection validationModelCollection)
            {
                return PropertyItemValidationHelper.BuildErrorMessage(validationModelCollection[NormalizePropertyName(propertyName)]);
            }
            return null;
        }

        /// <summary>
        /// Strips a leading "Item[" and drops the final character without checking it. Example:
        /// "Item[Name]" has length 10, so lastCharOffset is 10 - 5 - 1 = 4, and Substring(5, 4)
        /// gives "Name". Null, empty, unprefixed names and "Item[]" (offset 0) are returned
        /// unchanged.
        /// </summary>
        public static string NormalizePropertyName(string propertyFullName)
        {
            if (string.IsNullOrEmpty(propertyFullName))
            {
                return propertyFullName;
            }

            if (!propertyFullName.StartsWith(IndexerPrefix, StringComparison.Ordinal))
            {
                return propertyFullName;
            }

            var lastCharOffset = propertyFullName.Length - IndexerPrefix.Length - 1;
            if (lastCharOffset > 0)
            {
                return propertyFullName.Substring(IndexerPrefix.Length, lastCharOffset);
            }

            return propertyFullName;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
