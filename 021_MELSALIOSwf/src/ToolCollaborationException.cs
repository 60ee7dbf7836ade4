/*
 * Serializable base exception for the connection, file-system and system-location exceptions, so
 * callers can catch them as one type; each constructor forwards its arguments unchanged to
 * System.Exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MELSALIO.Swf
{
    [SerializableAttribute()]
    public class ToolCollaborationException : Exception
    {
        public ToolCollaborationException()
        { }

        public ToolCollaborationException(String message) : base(message)
        { }

        public ToolCollaborationException(String message, Exception inner) : base(message, inner)
        { }

        protected ToolCollaborationException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }
}
