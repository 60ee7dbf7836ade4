/*
 * Exception type for binding errors, with the usual constructor set: none, a message, a message
 * with an inner exception, and the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.BindingSystem;

[Serializable]
public class BindingException : Exception
{
    public BindingException()
    {
    }

    public BindingException(string message)
        : base(message)
    {
    }

    public BindingException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected BindingException(SerializationInfo info, StreamingContext streamingContext)
        : base(info, streamingContext)
    {
    }
}
