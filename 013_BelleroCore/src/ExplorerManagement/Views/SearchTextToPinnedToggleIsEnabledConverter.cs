/*
 * Enables the pinned toggle only while search text is empty, returning true for null or empty
 * values and false otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Bellero.Core.ExplorerManagement.Views
{
	public class SearchTextToPinnedToggleIsEnabledConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == null || string.IsNullOrEmpty(value.ToString());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
