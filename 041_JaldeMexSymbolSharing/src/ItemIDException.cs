/*
 * Exception type for item ID errors in the SymbolsSharingException family. Its constructors supply
 * a default or given message, optionally wrap an inner exception, and support serialization
 * through the protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.SymbolSharing
{
    [Serializable()]
    public class ItemIDException : SymbolsSharingException
    {
        public ItemIDException() :
                base("Item ID Operation Exception")
        {

        }

        public ItemIDException(Exception TheOriginalException) :
            base("Item ID Exception", TheOriginalException)
        {

        }

        public ItemIDException(string message) : base(message) { }
        public ItemIDException(string message, Exception inner) : base(message, inner) { }
        protected ItemIDException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
