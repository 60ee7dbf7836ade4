/*
 * Exception for a type name that could not be found; the message includes the name, and TypeName
 * keeps it for callers.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class TypeNotFoundException : Exception
    {
        /// <summary>
        /// This serialization constructor does not set TypeName, so it is null on an instance built
        /// this way.
        /// </summary>
        protected TypeNotFoundException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
        {
        }

        public string TypeName { get; }

        public TypeNotFoundException(string typeName) : base($"Type name '{typeName}' is not found.")
        {
            TypeName = typeName;
        }
    }
}
