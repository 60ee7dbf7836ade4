using System;
using System.Collections.Generic;
using System.Windows.Data;

using Bellero.Core.BindingManagement;

using Domain.Core.BindingSystem;

using BindingType = Domain.Core.BindingSystem.BindingType;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Selects the marker brush to use for a binding based upon the binding type and the editor state.
	/// </summary>
	public class CurrentBindingTypeToBrushConverter : IMultiValueConverter
	{
		#region Methods

		/// <summary>
		/// MultiValueConverter Callback
		/// </summary>
		/// <param name="values" type="object[]">
		///     <para>
		/// 5 Value Array containing the following:
		///         0: IsResetActionRequested - bool
		///         1: IsDefaultValue - bool
		///         2: IsPreviousBindingEditorVisible - bool
		///         3: IsNextBindingEditorVisible - bool
		///         4: CurrentBindingType - BindingType
		/// </para>
		/// </param>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Malformed input gives not reset, default value, no editors open and no binding type,
			// which ends in the constant brush.
			var flags = GetFlags(values);

			bool isResetActionRequested = flags.IsResetActionRequested;
			bool isDefaultValue = flags.IsDefaultValue;
			bool isPreviousBindingEditorVisible = flags.IsPreviousBindingEditorVisible;
			bool isNextBindingEditorVisible = flags.IsNextBindingEditorVisible;
			var currentBindingType = flags.CurrentBindingType;

			// A reset request takes priority over every binding state, including an active
			// binding.
			if(isResetActionRequested)
				return NonbindingActionMarker.ResetMarkerBrush;

			// An active binding always uses its own type's brush, even while the intermediate
			// editors are open.
			if(currentBindingType != BindingType.None)
				return BindingMarkerItem.GetBindingMarkerBrush(currentBindingType);

			// Not bound
			if(isPreviousBindingEditorVisible)
				return NonbindingActionMarker.IntermediateBindingBrush;

			if(isNextBindingEditorVisible)
				return NonbindingActionMarker.IntermediateBindingBrush;

			// No intermediate binding editors open, entering new binding or just unbound.
			if(!isDefaultValue)
				return NonbindingActionMarker.ResetMarkerBrush;

			// unbound at default value.
			return NonbindingActionMarker.ConstantMarkerBrush;
		}

		private static (bool IsResetActionRequested, bool IsDefaultValue, bool IsPreviousBindingEditorVisible, bool IsNextBindingEditorVisible, BindingType
			CurrentBindingType)
			GetFlags(IReadOnlyList<object> values)
		{
			if(values is null || values.Count != 5)
				return (false, true, false, false, BindingType.None);

			// The "is true" pattern turns null and non-bool entries into false. A non-bool
			// IsDefaultValue therefore counts as not default and selects the reset brush.
			bool isResetActionRequested = values[0] is true;
			bool isDefaultValue = values[1] is true;
			bool isPreviousBindingEditorVisible = values[2] is true;
			bool isNextBindingEditorVisible = values[3] is true;

			// Anything that is not a BindingType in slot 4, null included, counts as unbound.
			var currentBindingType = values[4] switch
			{
				Domain.Core.BindingSystem.BindingType v => v,
				_ => BindingType.None,
			};

			return (isResetActionRequested, isDefaultValue, isPreviousBindingEditorVisible, isNextBindingEditorVisible, currentBindingType);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
