using System;
using System.Globalization;
using System.Windows.Data;

using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Converts a property value to its display string. Binding values show their binding text, date and time values use a fixed format
	/// and real values are formatted with the supplied culture. This is used by the MultiBinding within the xaml.
	/// </summary>
	public class NumericValueToStringConverter : IMultiValueConverter
	{
		#region IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Expects exactly three values in order: the value, the data type name and the
			// culture. Any other count yields null.
			if(values is null || values.Length != 3)
				return null;

			var value = values[0];

			// Bound properties always show their binding text, whatever the data type.
			if(value is BindingValue bindingValue)
				return bindingValue.BindingText;

			var dataType = values[1]?.ToString();
			var formatProvider = values[2] as CultureInfo;

			switch(dataType)
			{
				// Date and time values are formatted only when a culture is supplied, but the
				// output uses the invariant culture, so every culture gets the same text.
				case nameof(VariableTypes.DATE_AND_TIME) when formatProvider is not null:
					return GetFormattedDateTime(value);
			}

			return GetFormattedDecimalOrDefault(values, dataType, value);
		}

		/// <summary>
		/// Only LREAL and REAL values are formatted. Every other type passes through unchanged, as
		/// do real values that arrive without a culture.
		/// </summary>
		private static object GetFormattedDecimalOrDefault(object[] values, string dataType, object value)
		{
			if(dataType == nameof(VariableTypes.LREAL) || dataType == nameof(VariableTypes.REAL))
			{
				if(values[2] is CultureInfo cultureInfo)
				{
					var formattedDecimal = PrimitiveValueConverter.TryConvertToNumber<double>(value);

					// "R" keeps enough digits to round-trip the double. For example, 0.1 shows as
					// "0.1" with en-US and "0,1" with de-DE. Null means the value could not be
					// read as a number.
					return formattedDecimal == null ? null : formattedDecimal.Value.ToString("R", cultureInfo);
				}
			}

			return value;
		}

		private static object GetFormattedDateTime(object value)
		{
			// Values that are not date and time values are shown as they came in.
			if(!PrimitiveValueConverter.TryConvert(value, out DateTime dateTime))
				return value;

			return dateTime.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// One-way converter; nothing is converted back.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return Array.Empty<object>();
		}

		#endregion
	}
}
