/*
 * Checks that a non-empty value is one of a set of allowed values, given either as a
 * comma-separated string or as any ICollection. The constructor rejects null, empty or other
 * shapes up front, so a bad configuration fails when the validator is built. Each check then
 * passes the stored set and type to OperatorEvaluator's In operator.
 */
using System.Collections;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class InValidator : ValidatorBase
	{
		public object AllowedValues { get; }

		public PrimitiveType Type { get; }

		public InValidator(object allowedValues, PrimitiveType type, bool allowEmpty = false) : base(allowEmpty)
		{
			// A string such as "A,B,C" or a collection with at least one element is accepted.
			// Null, "", an empty list or an int each throw before any field is set.
			switch (allowedValues)
			{
				case null:
					throw Exceptions.ArgumentNull(nameof(allowedValues));
				case string str:
					if (str.Length == 0)
					{
						throw Exceptions.ArgumentCannotBeEmpty(nameof(allowedValues));
					}
					break;
				case ICollection collection:
					if (collection.Count == 0)
					{
						throw Exceptions.ArgumentCannotBeEmpty(nameof(allowedValues));
					}
					break;
				default:
					throw Exceptions.ArgumentInvalid(nameof(allowedValues), "Value for 'allowedValues' must be either a ICollection or string (comma separated).");
			}

			AllowedValues = allowedValues;
			Type = type;
		}

		protected override bool ValidateOverride(object value)
		{
			return OperatorEvaluator.Evaluate(Operator.In, value, AllowedValues, Type);
		}
	}
}
