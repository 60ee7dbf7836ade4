/*
 * Supplies data logging validation functions, exposed through the Function attribute.
 */
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;
using System.Threading.Tasks;

namespace Domain.Core.DataLoggingManagement
{
	/// <summary>
	/// Functions for data logging validations.
	/// </summary>
	[CustomFunctionProvider(false)]
	public static class LogFunctions
	{
		[Function]
		public static Task<object> ValidateUniqueness(FunctionParameter props)
		{
			return Task.FromResult<object>(null);
		}

		[Function]
		public static ErrorInfo ValidateVariableType(FunctionParameter props)
		{
			// A missing binding result or source type, or a String source, passes with no error;
			// any other primitive source type yields a type-mismatch error.
			if (props.BindingValidationResult?.SourceType is null || props.BindingValidationResult.SourceType == PrimitiveType.String)
			{
				return null;
			}

			return props.CreateErrorWithDefaultParams("ERROR_MESSAGE_TYPE_MISMATCH");
		}
	}
}
