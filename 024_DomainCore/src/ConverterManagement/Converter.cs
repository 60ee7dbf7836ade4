/*
 * Represents a named value converter whose kind is worked out from its subtype text. That kind is
 * also exposed through GetValue, as if it were a stored property.
 */
using System;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ConverterManagement
{
	public class Converter : PropertyObject
	{
		public ConverterType ConverterType => GetConverterTypeWithNoParse();

		public string ConverterTypeDisplayName { get; set; }

		public string Description
		{
			get => GetPropertyValue<string>();
			set => SetPropertyValue(value);
		}

		[DataMember]
		public long Order { get; set; }

		public Converter(string subType, string name) : base(ObjectType.Converter, subType, name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
			if (subType == null) throw new ArgumentNullException(nameof(subType));
		}

		private ConverterType GetConverterTypeWithNoParse()
		{
			// Matches exact enum member names. Any other subtype, such as "unit" or "Custom",
			// falls back to ConverterType.Unit.
			var converterType = SubType switch
			{
				nameof(ConverterType.Scale) => ConverterType.Scale,
				nameof(ConverterType.Range) => ConverterType.Range,
				nameof(ConverterType.Expression) => ConverterType.Expression,
				_ => ConverterType.Unit
			};
			return converterType;
		}

		public override object GetValue(string propertyFullName)
		{
			if (propertyFullName == null) throw new ArgumentNullException(nameof(propertyFullName));
			// Ordinal comparison is case-sensitive, so "convertertype" goes to the base lookup
			// rather than to this computed value.
			if (!propertyFullName.Equals(nameof(ConverterType), StringComparison.Ordinal))
			{
				return base.GetValue(propertyFullName);
			}

			return ConverterType;
		}
	}
}
