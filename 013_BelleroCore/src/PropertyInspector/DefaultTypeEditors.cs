/*
 * Holds named DataTemplate slots for property editors in the TypeEditors base storage and, for the
 * variable-value editors, also keeps a second lookup keyed by PrimitiveType. Setters of those
 * editors write both stores, while GetVariableValueEditorTemplate reads only the lookup, so a
 * template is found by type only after its property has been assigned. The getters read only the
 * base storage.
 */
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using Domain.Core.Common;

namespace Bellero.Core.PropertyInspector
{
	public class DefaultTypeEditors : TypeEditors
	{
		/// <summary>
		/// Filled only by property setters, with one template per PrimitiveType; reassigning a
		/// property overwrites the entries it owns, and no two setters write the same key.
		/// </summary>
		private readonly Dictionary<PrimitiveType, DataTemplate> _variableValueTemplates = new();

		public DataTemplate NoEditor
		{
			get => GetTemplate(nameof(NoEditor));
			set => SetTemplate(value, nameof(NoEditor));
		}

		public DataTemplate StringEditor
		{
			get => GetTemplate(nameof(StringEditor));
			set
			{
				SetTemplate(value, nameof(StringEditor));
				// StringEditor doubles as the variable-value template for String, since no
				// separate variable-value property writes that key.
				_variableValueTemplates[PrimitiveType.String] = value;
			}
		}

		public DataTemplate DeviceAddressStringEditor
		{
			get => GetTemplate(nameof(DeviceAddressStringEditor));
			set => SetTemplate(value, nameof(DeviceAddressStringEditor));
		}

		/// <summary>
		/// Unlike the variable-value setters, this one registers nothing by type; a lookup for
		/// PrimitiveType.Int is served only by IntegralVariableValueEditor.
		/// </summary>
		public DataTemplate IntegerEditor
		{
			get => GetTemplate(nameof(IntegerEditor));
			set => SetTemplate(value, nameof(IntegerEditor));
		}

		public DataTemplate LongEditor
		{
			get => GetTemplate(nameof(LongEditor));
			set => SetTemplate(value, nameof(LongEditor));
		}

		public DataTemplate UIntegerEditor
		{
			get => GetTemplate(nameof(UIntegerEditor));
			set => SetTemplate(value, nameof(UIntegerEditor));
		}

		public DataTemplate UInteger64Editor
		{
			get => GetTemplate(nameof(UInteger64Editor));
			set => SetTemplate(value, nameof(UInteger64Editor));
		}

		public DataTemplate DoubleEditor
		{
			get => GetTemplate(nameof(DoubleEditor));
			set => SetTemplate(value, nameof(DoubleEditor));
		}

		public DataTemplate DecimalEditor
		{
			get => GetTemplate(nameof(DecimalEditor));
			set => SetTemplate(value, nameof(DecimalEditor));
		}

		public DataTemplate BooleanEditor
		{
			get => GetTemplate(nameof(BooleanEditor));
			set => SetTemplate(value, nameof(BooleanEditor));
		}

		/// <summary>
		/// Assigning this registers nothing for PrimitiveType.DateTime; that lookup is filled only
		/// by DateTimeVariableValueEditor.
		/// </summary>
		public DataTemplate DateTimeEditor
		{
			get => GetTemplate(nameof(DateTimeEditor));
			set => SetTemplate(value, nameof(DateTimeEditor));
		}

		public DataTemplate TimeSpanEditor
		{
			get => GetTemplate(nameof(TimeSpanEditor));
			set => SetTemplate(value, nameof(TimeSpanEditor));
		}

		public DataTemplate EnumEditor
		{
			get => GetTemplate(nameof(EnumEditor));
			set => SetTemplate(value, nameof(EnumEditor));
		}

		public DataTemplate ListEditor
		{
			get => GetTemplate(nameof(ListEditor));
			set => SetTemplate(value, nameof(ListEditor));
		}

		public DataTemplate ListItemEditor
		{
			get => GetTemplate(nameof(ListItemEditor));
			set => SetTemplate(value, nameof(ListItemEditor));
		}

		public DataTemplate DateEditor
		{
			get => GetTemplate(nameof(DateEditor));
			set => SetTemplate(value, nameof(DateEditor));
		}

		public DataTemplate BooleanVariableValueEditor
		{
			get => GetTemplate(nameof(BooleanVariableValueEditor));
			set
			{
				SetTemplate(value, nameof(BooleanVariableValueEditor));
				_variableValueTemplates[PrimitiveType.Bool] = value;
			}
		}

		public DataTemplate IntegralVariableValueEditor
		{
			get => GetTemplate(nameof(IntegralVariableValueEditor));
			set
			{
				SetTemplate(value, nameof(IntegralVariableValueEditor));
				// A chained assignment evaluates to the assigned value, so all seven integral
				// kinds from Byte to Long map to the same template; UInt64 is not among them.
				_variableValueTemplates[PrimitiveType.Byte] = _variableValueTemplates[PrimitiveType.SByte] =
					_variableValueTemplates[PrimitiveType.Int16] = _variableValueTemplates[PrimitiveType.UInt16] =
						_variableValueTemplates[PrimitiveType.Int] = _variableValueTemplates[PrimitiveType.UInt32] =
							_variableValueTemplates[PrimitiveType.Long] = value;
			}
		}

		public DataTemplate UInt64VariableValueEditor
		{
			get => GetTemplate(nameof(UInt64VariableValueEditor));
			set
			{
				SetTemplate(value, nameof(UInt64VariableValueEditor));
				// UInt64 gets its own template, apart from the shared integral one above.
				_variableValueTemplates[PrimitiveType.UInt64] = value;
			}
		}

		public DataTemplate RealVariableValueEditor
		{
			get => GetTemplate(nameof(RealVariableValueEditor));
			set
			{
				SetTemplate(value, nameof(RealVariableValueEditor));
				// Float, Double and Decimal all share this one template.
				_variableValueTemplates[PrimitiveType.Float] = _variableValueTemplates[PrimitiveType.Double] =
					_variableValueTemplates[PrimitiveType.Decimal] = value;
			}
		}

		public DataTemplate DateVariableValueEditor
		{
			get => GetTemplate(nameof(DateVariableValueEditor));
			set
			{
				SetTemplate(value, nameof(DateVariableValueEditor));
				_variableValueTemplates[PrimitiveType.Date] = value;
			}
		}

		public DataTemplate DateTimeVariableValueEditor
		{
			get => GetTemplate(nameof(DateTimeVariableValueEditor));
			set
			{
				SetTemplate(value, nameof(DateTimeVariableValueEditor));
				_variableValueTemplates[PrimitiveType.DateTime] = value;
			}
		}

		public DataTemplate TimeOfDayVariableValueEditor
		{
			get => GetTemplate(nameof(TimeOfDayVariableValueEditor));
			set
			{
				SetTemplate(value, nameof(TimeOfDayVariableValueEditor));
				_variableValueTemplates[PrimitiveType.TimeOfDay] = value;
			}
		}

		public DataTemplate TimeVariableValueEditor
		{
			get => GetTemplate(nameof(TimeVariableValueEditor));
			set
			{
				SetTemplate(value, nameof(TimeVariableValueEditor));
				_variableValueTemplates[PrimitiveType.Time] = value;
			}
		}

		public DataTemplate ReadOnlyStringEditor
		{
			get => GetTemplate(nameof(ReadOnlyStringEditor));
			set => SetTemplate(value, nameof(ReadOnlyStringEditor));
		}

		public DataTemplate GetVariableValueEditorTemplate(PrimitiveType variableType)
		{
			// Returns null when no setter has mapped the type, for example a lookup for
			// PrimitiveType.Date before DateVariableValueEditor is assigned, or any type none of
			// these setters covers.
			return _variableValueTemplates.GetValueOrDefault(variableType);
		}
	}
}
