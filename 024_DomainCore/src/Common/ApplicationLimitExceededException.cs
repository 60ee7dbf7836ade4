/*
 * Serializable exception for an exceeded application limit, which can carry the limit's key and
 * its maximum count.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    [Serializable]
    public class ApplicationLimitExceededException : Exception
    {
        public string Key { get; }
        public readonly int MaxCount;

        public ApplicationLimitExceededException()
        {
        }

        public ApplicationLimitExceededException(string message) : base(message)
        {
        }

        /// <summary>
        /// Only this constructor sets Key and MaxCount. It passes no message, so Message is the
        /// base Exception default. The other constructors leave Key null and MaxCount zero.
        /// </summary>
        public ApplicationLimitExceededException(string key, int maxCount)
        {
            Key = key;
            MaxCount = maxCount;
        }

        public ApplicationLimitExceededException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ApplicationLimitExceededException(SerializationInfo info,
            StreamingContext streamingContext)
            : base(info, streamingContext)
        {
        }
    }
}
