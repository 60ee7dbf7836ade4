/*
 * Defines the error raised when a clone operation fails. It derives from SymbolsSharingException,
 * so callers can catch it together with the library's other errors, and each constructor only
 * forwards a message, an inner exception or serialization data to the base.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.SymbolSharing
{
    [Serializable()]
    public class CloneOperationException : SymbolsSharingException
    {
        public CloneOperationException() :
                base("Clone Operation Exception")
        {

        }

        public CloneOperationException(Exception TheOriginalException) :
            base("ISymbolsLink Access Exception", TheOriginalException)
        {

        }

        public CloneOperationException(string message) : base(message) { }
        public CloneOperationException(string message, Exception inner) : base(message, inner) { }
        protected CloneOperationException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
