/*
 * Exception raised when a symbols link refuses access, such as a read-only link or a dispose
 * attempted outside the manager. It forwards messages, inner exceptions and serialization data to
 * SymbolsSharingException.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.SymbolSharing
{
    [Serializable()]
    public class LinkAccessException : SymbolsSharingException
    {
        public LinkAccessException() :
                base("ISymbolsLink Access Exception")
        {

        }
        /// <summary>
        /// Builds the message from the link's ID, so ForLink must not be null.
        /// </summary>
        public LinkAccessException(ISymbolsLink ForLink) :
            base("Link " + ForLink.ID + " is ReadOnly. Access denied.")
        {

        }

        public LinkAccessException(Exception TheOriginalException) :
            base("ISymbolsLink Access Exception", TheOriginalException)
        {

        }

        public LinkAccessException(string message) : base(message) { }
        public LinkAccessException(string message, Exception inner) : base(message, inner) { }
        protected LinkAccessException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
