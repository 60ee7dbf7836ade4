using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	/// <summary>
	/// Inverts EqualsValidator's comparison for non-empty values; empty values still get AllowEmpty
	/// unchanged, since ValidatorBase decides them before this override.
	/// </summary>
	internal class NotEqualsValidator : EqualsValidator
	{
		public NotEqualsValidator(PrimitiveType dataType, object operand, bool allowEmpty = false) : base(dataType, operand, allowEmpty)
		{
		}

		protected override bool ValidateOverride(object value)
		{
			return !base.ValidateOverride(value);
		}
	}
}
