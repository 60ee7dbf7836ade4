/*
 * Checks a non-empty value for equality with one fixed operand, compared as the configured
 * primitive type; empty values pass or fail through ValidatorBase's AllowEmpty rule.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class EqualsValidator : ValidatorBase
	{
		public PrimitiveType DataType { get; }

		public object Operand { get; }

		public EqualsValidator(PrimitiveType dataType, object operand, bool allowEmpty = false) : base(allowEmpty)
		{
			DataType = dataType;
			Operand = operand;
		}

		protected override bool ValidateOverride(object value)
		{
			// The operand and type are fixed at construction, so each call compares against the
			// same value.
			return OperatorEvaluator.Evaluate(Operator.Equals, value, Operand, DataType);
		}
	}
}
