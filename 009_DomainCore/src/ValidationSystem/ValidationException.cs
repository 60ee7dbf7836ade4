using System;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Thrown when a property's validation cannot be run, e.g. a validation without a type.
    /// </summary>
    public class ValidationException : Exception
    {
        /// <summary>
        /// Full name of the property whose validation failed to run.
        /// </summary>
        public string PropertyFullName { get; }

        public ValidationException(string propertyFullName, string message)
            : base(message)
        {
            PropertyFullName = propertyFullName;
        }

        public ValidationException(string propertyFullName, string message, Exception innerException)
            : base(message, innerException)
        {
            PropertyFullName = propertyFullName;
        }
    }
}
