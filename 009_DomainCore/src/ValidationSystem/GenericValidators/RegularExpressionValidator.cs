/*
 * Passes a non-empty value when its string form matches the pattern; the constructor rejects a
 * null or empty pattern so a validator always holds one.
 */
using System.Text.RegularExpressions;
using Domain.Core.Common;
using Bellero.Shared;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class RegularExpressionValidator : ValidatorBase
	{
		public string Pattern { get; }

		public RegularExpressionValidator(string pattern, bool allowEmpty = false) : base(allowEmpty)
		{
			if (pattern == null)
			{
				throw Exceptions.ArgumentNull(nameof(pattern));
			}

			if (pattern.Length == 0)
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(pattern));
			}

			Pattern = pattern;
		}

		protected override bool ValidateOverride(object value)
		{
			// Regex.IsMatch succeeds on a match anywhere in the text unless the pattern itself
			// anchors with ^ and $.
			return Regex.IsMatch(value.ToString(), Pattern);
		}
	}
}
