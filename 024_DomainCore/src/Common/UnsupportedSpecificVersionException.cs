/*
 * Exception recording the object type, type name and subtype that could not be handled.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
		[Serializable]
   public class UnsupportedSpecificVersionException : Exception
    {
        public ObjectType? ObjectType { get; }

        public string TypeName { get; }

        public string SubType { get; }

				public UnsupportedSpecificVersionException(ObjectType objectType, string typeName, string subtype)
        {
            // No message is passed to the base, so Message is the default text that Exception
            // supplies.
            this.ObjectType = objectType;
            this.TypeName = typeName;
            this.SubType = subtype;
        }                
		protected UnsupportedSpecificVersionException(SerializationInfo serializationInfo, StreamingContext streamingContext)
		{
		}
				
    }
}
