/*
 * Factory helpers that build, but do not throw, framework and shared exception types with standard
 * messages made from the argument or property name; callers write throw
 * Exceptions.ArgumentNull(...), which keeps the message wording in one place.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Bellero.Shared
{
    public static class Exceptions
    {
        public static Exception ArgumentNull(string argumentName)
        {
            return new ArgumentNullException(argumentName);
        }

        public static Exception ArgumentNull(string argumentName, string message)
        {
            return new ArgumentNullException(argumentName, message);
        }

        /// <summary>
        /// property, when given, is the name shown in the message while argumentName still becomes
        /// ParamName; ("options", "Timeout") gives the message Value for 'Timeout' cannot be empty.
        /// </summary>
        public static Exception ArgumentCannotBeEmpty(string argumentName, string property = null)
        {
            return new ArgumentException($"Value for '{property ?? argumentName}' cannot be empty.", argumentName);
        }

        public static Exception ArgumentOutOfRange(string argumentName, string property = null)
        {
            // This overload passes the argument name first, so ParamName is the argument name,
            // matching the framework constructor's parameter order.
            return new ArgumentOutOfRangeException(argumentName,
                  $"Value for '{property ?? argumentName}' is out of range.");
        }

        /// <summary>
        /// min and max are formatted with their ToString, so ("count", 1, 10) gives Value for
        /// 'count' must be between 1 and 10.
        /// </summary>
        public static Exception ArgumentOutOfRange(string argumentName, object min, object max, string property = null)
        {
            return new ArgumentOutOfRangeException(
                  argumentName, $"Value for '{property ?? argumentName}' must be between {min} and {max}.");
        }

        /// <summary>
        /// Keeps the offending value in ActualValue and uses the caller's message unchanged.
        /// </summary>
        public static Exception ArgumentOutOfRange(string argumentName, object actualValue, string message)
        {
            return new ArgumentOutOfRangeException(argumentName, actualValue, message);
        }

        public static Exception ArgumentInvalid(string argumentName, string message)
        {
            return new ArgumentException(message, argumentName);
        }

        /// <summary>
        /// Using the one-argument constructor when there is no inner exception leaves
        /// InnerException null, just as a plain new would.
        /// </summary>
        public static Exception NotSupported(string message, Exception innerException = null)
        {
            return innerException == null ? new NotSupportedException(message) : new NotSupportedException(message, innerException);
        }

        public static Exception InvalidOperation(string message, Exception innerException = null)
        {
            return innerException == null ? new InvalidOperationException(message) : new InvalidOperationException(message, innerException);
        }

        public static Exception InvalidFormat(string message, Exception innerException = null)
        {
            return innerException == null ? new FormatException(message) : new FormatException(message, innerException);
        }

        public static Exception ApplicationLimitExceeded(string message, Exception innerException = null)
        {
            return innerException == null ? new ApplicationLimitExceededException(message) : new ApplicationLimitExceededException(message, innerException);
        }

        public static Exception ApplicationLimitExceeded(string message, int maxCount)
        {
            return new ApplicationLimitExceededException(message, maxCount);
        }

        /// <summary>
        /// The key is inserted into the message as is; a null key produces empty quotes.
        /// </summary>
        public static Exception KeyNotFoundException(string key)
        {
            return new KeyNotFoundException("Key '" + key + "'  not  found.");
        }

        /// <summary>
        /// Takes no arguments, so the result carries the default exception message.
        /// </summary>
        public static Exception SignatureValidationFailedException()
        {
            return new SignatureValidationFailedException();
        }
    }
}
