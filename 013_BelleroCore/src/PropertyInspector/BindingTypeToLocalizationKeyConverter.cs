using System;
using System.Windows.Data;

using Bellero.Core.BindingManagement;

using Domain.Core.BindingSystem;

using BindingType = Domain.Core.BindingSystem.BindingType;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Converter used with Description (Tooltip) and Name (Label) values of binding markers. Converts a binding type, or its name, to the
	/// localization key provided by the <see cref="BindingMarkerItem"/> class.
	/// </summary>
	public class BindingTypeToLocalizationKeyConverter : IValueConverter
	{
		#region Methods

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Accepts either the enum or its name as a string. Null, empty strings and other types
			// give an empty key instead of throwing.
			return value switch
			{
				BindingType type => BindingMarkerItem.GetBindingTypeLocalizationKey(type),
				string { Length: > 0 } str => BindingMarkerItem.GetBindingTypeLocalizationKey(str),
				_ => string.Empty,
			};
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
