/*
 * Shared base for validators that keep a Min and Max bound and test a non-empty value against
 * them. ValidateRange hands the bounds and both inclusivity flags, true by default, to
 * OperatorEvaluator.Between. FormattedMin and FormattedMax present the bounds for display in
 * hexadecimal or octal when Format asks for it.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal abstract class RangeValidatorBase : ValidatorBase
	{
		public object Min { get; }

		public object Max { get; }

		public string Format { get; set; }

		public bool MinInclusive { get; set; } = true;

		public bool MaxInclusive { get; set; } = true;

		protected RangeValidatorBase(object min, object max, bool allowEmpty) : base(allowEmpty)
		{
			this.Min = min;
			this.Max = max;
		}

		protected bool ValidateRange(object input, PrimitiveType type)
		{
			// Bool has no ordering, so any range check on it fails.
			if (type == PrimitiveType.Bool)
			{
				return false;
			}

			return OperatorEvaluator.Between(input, Min, Max, type, false, MinInclusive, MaxInclusive);
		}

		public object FormattedMin => GetFormattedNumber(Min, Format);

		public object FormattedMax => GetFormattedNumber(Max, Format);

		/// <summary>
		/// With Format "Hex", 255 becomes "FF"; with "Oct", 255 becomes "377". A null number, no
		/// format, an unknown format, or an Oct value that can't convert to long returns the number
		/// as given.
		/// </summary>
		private static object GetFormattedNumber(object number, string format)
		{
			if (number == null || string.IsNullOrEmpty(format))
			{
				return number;
			}

			switch (format)
			{
				case "Hex":
					return string.Format("{0:X}", number);
				case "Oct":
					if (PrimitiveValueConverter.TryConvert(number, out long value))
					{
						return Convert.ToString(value, 8);
					}
					break;
			}

			return number;
		}
	}
}
