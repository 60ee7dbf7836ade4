/*
 * Exception that carries either a message key with optional message arguments, or a compatibility
 * error code with named parameter values. Each constructor fills only its own group of properties
 * and leaves the others null or default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Domain.Core.Common
{
    [Serializable]
    public class CompatibilityException : Exception
    {
        public CompatibilityErrorCodes ErrorCode { get; }

        public IDictionary<string, object> ParameterValues { get; }

        public IList<object> MessageParams { get; }

        public CompatibilityException(string errorMessageKey)
            : base(errorMessageKey)
        {
            // A null, empty or whitespace key is rejected, even though the base constructor has
            // already received it as the message.
            if (string.IsNullOrWhiteSpace(errorMessageKey))
            {
                throw new ArgumentNullException(nameof(errorMessageKey));
            }
        }

        public CompatibilityException(string errorMessageKey, IList<object> args)
            : base(errorMessageKey)
        {
            if (string.IsNullOrWhiteSpace(errorMessageKey))
            {
                throw new ArgumentNullException(nameof(errorMessageKey));
            }

            this.MessageParams = args;
        }

        /// <summary>
        /// No message is passed to the base type here, so Message is the default exception text and
        /// callers read ErrorCode and ParameterValues instead.
        /// </summary>
        public CompatibilityException(CompatibilityErrorCodes errorCode, IDictionary<string, object> parameterValues = null)
        {
            this.ErrorCode = errorCode;
            this.ParameterValues = parameterValues;
        }

        protected CompatibilityException(SerializationInfo info, StreamingContext streamingContext)
            : base(info, streamingContext)
        {
        }
    }
}
