/*
 * A string-keyed dictionary of objects that holds generated property output, marked serializable.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Domain.Core.CodeGeneration
{
    [System.Serializable]
    public class PropertyOutput : Dictionary<string, object>
    {
        public PropertyOutput()
        { }

        /// <summary>
        /// Deserialization constructor that passes the serialization data to the Dictionary base
        /// class.
        /// </summary>
        protected PropertyOutput(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
        { }
    }
}
