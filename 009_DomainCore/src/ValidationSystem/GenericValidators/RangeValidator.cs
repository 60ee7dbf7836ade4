/*
 * Checks that a non-empty value lies between Min and Max, compared as the data type fixed at
 * construction, using RangeValidatorBase's inclusive flags.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class RangeValidator : RangeValidatorBase
	{
		public PrimitiveType DataType { get; }

		public RangeValidator(PrimitiveType dataType, object min, object max, bool allowEmpty = false) : base(min, max, allowEmpty)
		{
			this.DataType = dataType;
		}

		protected override bool ValidateOverride(object value)
		{
			return ValidateRange(value, DataType);
		}
	}
}
