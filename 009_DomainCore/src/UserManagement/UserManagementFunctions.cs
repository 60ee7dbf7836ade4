/*
 * Provides a password check that is registered with the validation system through attributes. It
 * returns null for success and an error object for failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.UserManagement
{
	[CustomFunctionProvider(false)]
	public static class UserManagementFunctions
	{
		[Function(nameof(UserManagementFunctions), nameof(ValidatePassword))]
		public static async Task<object?> ValidatePassword(FunctionParameter props)
		{
			// When the flag says the password is already hashed, the complexity check is skipped.
			if (props.GetValueOrDefault("HasHashedPassword", false))
			{
				return null;
			}

			var globalProperties = await props.ValidationContext.Cache.GetGlobalPropertiesAsync(ObjectType.UserSetting).ConfigureAwait(false);
			var passwordComplexity = globalProperties.GetPropertyValueOrDefault(nameof(UserSettings.PasswordComplexity), 0);
			// The strict check applies only when the PasswordComplexity setting is exactly 1. Any
			// other value, including the default 0 for a missing setting, gives the lenient check.
			return ValidatorHelper.IsValidPassword(props.GetValueOrDefault(string.Empty), passwordComplexity == 1)
				? null
				: props.CreateError("ERROR_MESSAGE_PASSWORD_COMPLEXITY", ErrorLevel.Error);
		}
	}
}
