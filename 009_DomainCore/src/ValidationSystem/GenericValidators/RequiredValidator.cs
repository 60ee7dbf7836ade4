/*
 * Passes any value that PrimitiveValueConverter does not report as empty; it has no AllowEmpty
 * option.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class RequiredValidator : IGenericValidator
	{
		public bool Validate(object value)
		{
			return !PrimitiveValueConverter.IsEmpty(value);
		}
	}
}
