/*
 * Exception that carries a MessageKey alongside its message and writes that key into serialized
 * exception data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    [Serializable]
    public class SystemUnexpectedBehaviorException : Exception
    {
        /// <summary>
        /// When only a key is given, the key also becomes the exception's Message.
        /// </summary>
        public SystemUnexpectedBehaviorException(string messageKey):base(messageKey)
        {
            MessageKey = messageKey;
        }

        /// <summary>
        /// Key and message are kept apart; a null message makes Exception supply its default text.
        /// </summary>
        public SystemUnexpectedBehaviorException(string messageKey, string? message) : base(message)
        {
            MessageKey = messageKey;
        }

        public SystemUnexpectedBehaviorException(string messageKey, string? message, Exception innerException) : base(message, innerException)
        {
            MessageKey = messageKey;
        }

        [ExcludeFromCodeCoverage]
        protected SystemUnexpectedBehaviorException(string messageKey, SerializationInfo info, StreamingContext context) : base(info, context) => MessageKey = messageKey;

        protected SystemUnexpectedBehaviorException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext) { }

        public string MessageKey
        {
            get;
        }

        [ExcludeFromCodeCoverage]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            if (info is null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Stores the key under the name "MessageKey" so it travels with the other serialized
            // exception fields.
            info.AddValue(nameof(MessageKey), this.MessageKey);
        }
    }
}
