/*
 * Exception derived from ToolCollaborationException, so a catch of that base type also catches it;
 * every constructor passes its message, inner exception or serialization data unchanged to the
 * base.
 */
using System;

namespace MELSALIO.Swf
{
    [Serializable]
    public class ConnectionNotAvailableException : ToolCollaborationException
    {
        public ConnectionNotAvailableException()
        { }

        public ConnectionNotAvailableException(string message) : base(message)
        { }

        public ConnectionNotAvailableException(string message, Exception inner) : base(message, inner)
        { }

        protected ConnectionNotAvailableException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
