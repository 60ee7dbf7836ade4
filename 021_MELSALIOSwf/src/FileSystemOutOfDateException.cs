/*
 * Exception derived from ToolCollaborationException with the standard four constructors, each
 * forwarding to the base; the protected one lets serialization rebuild it from SerializationInfo
 * and StreamingContext.
 */
using System;
using System.Runtime.Serialization;

namespace MELSALIO.Swf
{
    [Serializable]
    public class FileSystemOutOfDateException : ToolCollaborationException
    {
        public FileSystemOutOfDateException()
        { }

        public FileSystemOutOfDateException(String message) : base(message)
        { }

        public FileSystemOutOfDateException(String message, Exception inner) : base(message, inner)
        { }

        protected FileSystemOutOfDateException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }
}
