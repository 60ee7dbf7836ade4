/*
 * Assembly-internal exception type that carries a message and an optional inner exception, derived
 * from ApplicationException.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    internal class FileDescriptionFormatException : ApplicationException
    {
        public FileDescriptionFormatException(string Message) : base(Message)
        {
        }

        public FileDescriptionFormatException(string Message, Exception InnerException) : base(Message, InnerException)
        {
        }
    }
}
