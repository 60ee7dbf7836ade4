/*
 * Checks a value against a list of ranges and single values held as text, such as "1,5..10". It
 * splits on commas, then each entry on "..": one part is an equality test, two parts a between
 * test. The first entry that matches ends the loop with true. It implements IGenericValidator
 * directly, so empty values are not handled by an AllowEmpty rule.
 */
using System;
using System.Globalization;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class MultiRangeValidator : IGenericValidator
	{
		public PrimitiveType DataType { get; }

		public object MultiRange { get; }

		public MultiRangeValidator(PrimitiveType dataType, object parameter)
		{
			this.DataType = dataType;
			// A null parameter throws here; an object whose invariant string is empty makes every
			// later check return false.
			MultiRange = parameter ?? throw Exceptions.ArgumentNull(nameof(parameter));
		}

		public bool Validate(object value)
		{
			bool validated = false;
			// Bool values have no ordering, so a bool-typed validator never passes.
			if (this.DataType == PrimitiveType.Bool)
			{
				return false;
			}

			string rangeString = Convert.ToString(this.MultiRange, CultureInfo.InvariantCulture);

			if (string.IsNullOrEmpty(rangeString))
			{
				return false;
			}

			string[] ranges = rangeString.Split(new[] { ',' });

			foreach (string range in ranges)
			{
				// For "5..10" this gives ["5", "10"]; for "5..10..15" it gives three parts and the
				// entry throws instead of being skipped.
				string[] rangeValues = range.Split(RangeSeparator, StringSplitOptions.None);
				switch (rangeValues.Length)
				{
					case 1:
						validated = OperatorEvaluator.Evaluate(Operator.Equals, rangeValues[0], value, DataType);
						break;
					case 2:
						// Both bounds are passed as inclusive, so for "5..10" both 5 and 10 pass.
						validated = OperatorEvaluator.Between(value, rangeValues[0], rangeValues[1], DataType, false, true, true);
						break;
					default:
						throw Exceptions.InvalidFormat("Invalid Range Format.");
				}

				if (validated)
				{
					break;
				}
			}

			return validated;
		}

		private static readonly string[] RangeSeparator = new[] { ".." };
	}
}
