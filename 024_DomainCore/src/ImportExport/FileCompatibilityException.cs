/*
 * Serializable exception for an incompatible file, offering the standard empty, message,
 * inner-exception and serialization constructors and carrying no data of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.ImportExport
{
    [Serializable]
    public class FileCompatibilityException : Exception
    {
        public FileCompatibilityException()
        {
        }

        public FileCompatibilityException(string message) : base(message)
        {
        }

        public FileCompatibilityException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected FileCompatibilityException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
