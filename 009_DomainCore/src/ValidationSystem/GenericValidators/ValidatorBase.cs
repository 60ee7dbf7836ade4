/*
 * Routes every check through Validate: empty values return AllowEmpty, anything else goes to the
 * subclass's ValidateOverride, which therefore only sees non-empty input.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal abstract class ValidatorBase : IGenericValidator
	{
		public bool AllowEmpty { get; }

		protected ValidatorBase(bool allowEmpty)
		{
			AllowEmpty = allowEmpty;
		}

		public virtual bool Validate(object value)
		{
			return PrimitiveValueConverter.IsEmpty(value) ? AllowEmpty : ValidateOverride(value);
		}

		protected abstract bool ValidateOverride(object value);
	}
}
