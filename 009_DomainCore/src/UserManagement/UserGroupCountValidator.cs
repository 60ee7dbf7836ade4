/*
 * Sets up the shared count validator base for user groups by passing ObjectType.UserGroup to it
 * and overriding the maximum with TargetLimits.UserGroup and the message key.
 */
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.UserManagement
{
	internal class UserGroupCountValidator : ObjectCountValidatorBase
	{
		internal UserGroupCountValidator(IValidationContext validationContext, ITargetLimits targetLimits)
			: base(ObjectType.UserGroup, validationContext, targetLimits)
		{
		}

		protected override int GetMaxLimit()
		{
			return TargetLimits.UserGroup;
		}

		protected override string ErrorMessageKey => "ERROR_MAX_USERGROUPCOUNT";
	}
}
