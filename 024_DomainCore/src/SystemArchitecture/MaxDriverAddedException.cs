/*
 * Serializable exception for exceeding the allowed number of drivers, carrying a message key and
 * its format parameters.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.SystemArchitecture
{
    [Serializable]
    public class MaxDriverAddedException : Exception
    {
        protected MaxDriverAddedException(SerializationInfo info, StreamingContext streamingContext)
            : base(info, streamingContext)
        { }

        public string Key { get; }
        public object[] Parameters { get; }

        public MaxDriverAddedException(string msgKey, params object[] parameters)
        {
            Key = msgKey;
            // A null params array is replaced with an empty one here.
            Parameters = parameters ?? Array.Empty<object>();
        }
    }
}
