/*
 * Exception for connection-level failures, such as writing a read-only or locked
 * ConnectionParameter. Its constructors pass a fixed or given message, optionally wrapping the
 * original exception.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    [Serializable()]
    public class ConnectionException : SymbolsSharingException
    {
        public ConnectionException() :
                base("IConnectionTo Operation Exception")
        {

        }

        public ConnectionException(Exception TheOriginalException) :
            base("IConnectionTo Operation Exception", TheOriginalException)
        {

        }

        public ConnectionException(string message) : base(message) { }
    }
}
