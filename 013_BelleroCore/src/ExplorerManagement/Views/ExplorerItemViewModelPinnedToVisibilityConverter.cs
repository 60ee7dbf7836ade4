/*
 * Multi-value converter that collapses an item only when it is pinned while the explorer is not in
 * pinned mode; anything else, including null input, a count other than two or values failing
 * TryParseToBoolean, yields Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Bellero.Shared.Extensions;

namespace Bellero.Core.ExplorerManagement.Views
{
	public class ExplorerItemViewModelPinnedToVisibilityConverter : IMultiValueConverter
	{
		private const int MaxParameters = 2;
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length != MaxParameters ||
				!System.Convert.ToString(values[0], CultureInfo.InvariantCulture).TryParseToBoolean(out bool pinState) || !System.Convert.ToString(values[1], CultureInfo.InvariantCulture).TryParseToBoolean(out bool isInPinMode))
			{
				return Visibility.Visible;
			}

			// Example: (true, false) gives Collapsed; (true, true) or (false, anything) gives
			// Visible.
			if (pinState && !isInPinMode)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
