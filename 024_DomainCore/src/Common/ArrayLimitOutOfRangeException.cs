/*
 * Serializable exception for an array limit that is out of range, offering the standard empty,
 * message, inner-exception and serialization constructors and no extra data.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    [Serializable]
    public class ArrayLimitOutOfRangeException : Exception
    {
        public ArrayLimitOutOfRangeException(){}

		public ArrayLimitOutOfRangeException(string message) : base(message)
		{
		}

		public ArrayLimitOutOfRangeException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected ArrayLimitOutOfRangeException(SerializationInfo info,
			StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}
    }
}
