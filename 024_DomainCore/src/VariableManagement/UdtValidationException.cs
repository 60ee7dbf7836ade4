/*
 * Three serializable exception types for cyclic references, type deletion and user-defined type
 * mismatches. Each passes only a message to Exception and adds no data of its own. Each also has a
 * protected constructor for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.VariableManagement
{
    [Serializable()]
    public class CyclicReferenceException : Exception
    {
        public CyclicReferenceException(string message) : base(message)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; the message comes back through the base
        /// class.
        /// </summary>
        protected CyclicReferenceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable()]
    public class VariableTypeDeleteException : Exception
    {
        public VariableTypeDeleteException(string message) : base(message)
        {
        }

        protected VariableTypeDeleteException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable()]
    public class UdtTypeMismatchException : Exception
    {
        public UdtTypeMismatchException(string message) : base(message)
        {
        }

        protected UdtTypeMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
