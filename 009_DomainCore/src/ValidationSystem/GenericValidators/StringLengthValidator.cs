/*
 * Checks a string's length against Min and Max; non-strings fail and a Max of zero or less means
 * no upper limit.
 */
namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class StringLengthValidator : ValidatorBase
	{
		public int Min { get; }

		public int Max { get; }

		/// <summary>
		/// A Min of zero or less lets empty values pass regardless of allowEmpty.
		/// </summary>
		public StringLengthValidator(int min, int max, bool allowEmpty = false) : base(allowEmpty || min <= 0)
		{
			Min = min;
			Max = max;
		}

		protected override bool ValidateOverride(object value)
		{
			int length = 0;
			if (value != null)
			{
				if (!(value is string str))
				{
					return false;
				}

				length = str.Length;
			}

			if (length < Min)
			{
				return false;
			}

			// With Min 2 and Max 5, "abcdef" (length 6) fails.
			return !(Max > 0 && Max < length);
		}
	}
}
