/*
 * Serializable exception for an unsupported port, described by a key and an optional title rather
 * than by a message.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.SystemArchitecture
{
    [Serializable]
    public class InvalidPortNotSupportedException : Exception
    {

        public string Key { get; }
        public string Title { get; }

        /// <summary>
        /// No message is passed to the base, so the details are in Key and Title.
        /// </summary>
        public InvalidPortNotSupportedException(string key, string title = null)
        {
            Title = title;
            Key = key;
        }
        protected InvalidPortNotSupportedException(SerializationInfo info, StreamingContext streamingContext)
            : base(info, streamingContext)
        { }
    }
}
