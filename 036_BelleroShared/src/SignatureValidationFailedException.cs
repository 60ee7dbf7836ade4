/*
 * Exception type with the usual message, inner-exception and serialization constructors;
 * Exceptions.SignatureValidationFailedException creates it with no arguments.
 */
using System;
using System.Runtime.Serialization;

namespace Bellero.Shared
{
    [Serializable]
    public class SignatureValidationFailedException : Exception
    {
        public SignatureValidationFailedException()
        {
        }

        public SignatureValidationFailedException(string message) : base(message)
        {
        }

        public SignatureValidationFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the base exception state during deserialization; the class adds no fields of
        /// its own to restore.
        /// </summary>
        protected SignatureValidationFailedException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
        {
        }
    }
}
