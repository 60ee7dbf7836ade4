/*
 * Helpers that validation functions call on a FunctionParameter to read values and build errors.
 * The first value reader works on the property under validation: it tries a direct type match,
 * then PrimitiveValueConverter, then the caller's default. The second reader looks up a named
 * value in PropertyValues. The error builders pass the property under validation to the validation
 * context, and they throw ArgumentException when that property is null.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public static class FunctionParameterExtensions
    {
        public static T GetValueOrDefault<T>(this FunctionParameter props, T defaultValue)
        {
            if (props == null)
                throw new ArgumentNullException(nameof(props));

            if (props.PropertyToBeValidated == null)
                throw new ArgumentException("Function invoked without a property to validate.", nameof(props));

            // For example, a boxed int read with T = int returns at once. A string read with T =
            // int falls through to the converter, and if conversion fails the default is returned.
            if (props.PropertyToBeValidated.Value is T propertyValue)
                return propertyValue;

            if (PrimitiveValueConverter.TryConvert(props.PropertyToBeValidated.Value, out T convertedValue))
                return convertedValue;

            return defaultValue;
        }

        public static T GetValueOrDefault<T>(
            this FunctionParameter props, 
            string propertyName, 
            T defaultValue = default)
        {
            if (props == null)
                throw new ArgumentNullException(nameof(props));
            // Unlike the other helpers, this one does not require PropertyToBeValidated.
            return props.PropertyValues.GetPropertyValueOrDefault(propertyName, defaultValue);
        }

        public static ErrorInfo CreateError(
            this FunctionParameter props,
            string messageKey,
            ErrorLevel errorLevel = ErrorLevel.Error,
            params object[] parameters)
        {
            if (props == null)
                throw new ArgumentNullException(nameof(props));

            if (props.PropertyToBeValidated == null)
                throw new ArgumentException("Function invoked without a property to validate.", nameof(props));

            return props.ValidationContext.CreateError(messageKey, errorLevel, props.PropertyToBeValidated, parameters);
        }

        public static ErrorInfo CreateErrorWithDefaultParams(
            this FunctionParameter props, 
            string messageKey,
            ErrorLevel errorLevel = ErrorLevel.Error)
        {
            if (props == null)
                throw new ArgumentNullException(nameof(props));

            if (props.PropertyToBeValidated == null)
                throw new ArgumentException("Function invoked without a property to validate.", nameof(props));
            
            // The property's full name fills the params array as its single formatting parameter.
            return props.CreateError(messageKey, errorLevel, props.PropertyToBeValidated.PropertyFullName);
        }
    }
}
