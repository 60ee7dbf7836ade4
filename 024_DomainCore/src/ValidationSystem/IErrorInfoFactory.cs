using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Builds the ErrorInfo of a failed validation, with the message key and its parameters.
    /// </summary>
    internal interface IErrorInfoFactory
    {
        /// <summary>
        /// Uses the error level and message key of the validation rule.
        /// </summary>
        ErrorInfo CreateError(IGenericValidator validator, ValidationInfo validationInfo, PropertyInfo propertyInfo);

        /// <summary>
        /// An empty message key falls back to the message chosen from the validator type.
        /// </summary>
        ErrorInfo CreateError(IGenericValidator validator, ErrorLevel errorLevel, string errorMessageKey, PropertyInfo propertyInfo);

        ErrorInfo CreateError(string messageKey, ErrorLevel errorLevel, PropertyInfo propertyInfo, object[] parameters = null);
    }
}
