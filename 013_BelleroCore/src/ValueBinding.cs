using System.Windows.Data;
using Bellero.Core.PropertyInspector;
using Domain.Core.Common;

namespace Bellero.Core
{
	/// <summary>
	///   Special binding class used for binding properties in PropertyInspector.
	/// </summary>
	public class PrimitiveValueBinding : Binding
	{
		private PrimitiveType _dataType;

		/// <summary>
		///   Primitive data type of the binding target.
		/// </summary>
		public PrimitiveType DataType {
			get => _dataType;
			// Setting DataType also sets the update trigger, converter parameter and delay, so it
			// must be assigned after any manual values for those, which it overwrites.
			set {
				_dataType = value;
				// Encrypted values are pushed to the source when the editor loses focus,
				// all other values are pushed on each change.
				UpdateSourceTrigger = PrimitiveType.IsEncrypted == value
					? UpdateSourceTrigger.LostFocus
					: UpdateSourceTrigger.PropertyChanged;
				// The data type reaches the shared converter as its parameter, since one converter
				// instance serves all bindings.
				ConverterParameter = DataType;
				// Delay applies only to per-change updates; timestamps and lost-focus updates are
				// pushed at once with no delay.
				Delay = UpdateSourceTrigger == UpdateSourceTrigger.PropertyChanged
					&& _dataType != PrimitiveType.Timestamp
						? PropertyEditorItem.BindingDelay
						: 0;
			}
		}

		/// <summary>
		/// One static converter is shared by every binding of this type.
		/// </summary>
		private static readonly ObjectToPrimitiveValueConverter ValueConverter =
			new ObjectToPrimitiveValueConverter();

		/// <summary>
		///   Instantiates instance of <see cref="PrimitiveValueBinding"/> class.
		/// </summary>
		public PrimitiveValueBinding()
			: this("Value")
		{
			Mode = BindingMode.TwoWay;
			Converter = ValueConverter;
		}

		/// <summary>
		///   Instantiates instance of <see cref="PrimitiveValueBinding"/> class.
		/// </summary>
		/// <param name="path">Path to the target property.</param>
		public PrimitiveValueBinding(string path)
			: base(path)
		{
			Mode = BindingMode.TwoWay;
			Converter = ValueConverter;
		}
	}

	/// <summary>
	///   Special read-only binding class used for binding properties in PropertyInspector.
	/// </summary>
	public class PrimitiveValueReadOnlyBinding : PrimitiveValueBinding
	{
		/// <summary>
		///   Instantiates instance of <see cref="PrimitiveValueReadOnlyBinding"/> class.
		/// </summary>
		/// <param name="path">Path to the target property.</param>
		public PrimitiveValueReadOnlyBinding(string path)
			: base(path)
		{
			// Overrides the TwoWay mode set by the base constructor so edits never flow back to
			// the source.
			Mode = BindingMode.OneWay;
		}
	}

	/// <summary>
	///   Special binding class used for binding properties in PropertyInspector.
	/// </summary>
	public class ValueBinding : Binding
	{
		/// <summary>
		///   Instantiates instance of <see cref="ValueBinding"/> class.
		/// </summary>
		public ValueBinding()
			: this("Value")
		{
		}

		/// <summary>
		///   Instantiates instance of <see cref="ValueBinding"/> class.
		/// </summary>
		/// <param name="path">Path to the target property.</param>
		public ValueBinding(string path)
			: base(path)
		{
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			// Changes are pushed after PropertyEditorItem.BindingDelay instead of on every
			// keystroke.
			Delay = PropertyEditorItem.BindingDelay;
			Mode = BindingMode.TwoWay;
		}
	}
}
