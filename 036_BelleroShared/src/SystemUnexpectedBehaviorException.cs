/*
 * Exception that carries a MessageKey next to its message and writes that key into the
 * serialization data in GetObjectData.
 */
using System;
using System.Runtime.Serialization;

namespace Bellero.Shared
{
    [Serializable]
    public class SystemUnexpectedBehaviorException : Exception
    {
        /// <summary>
        /// Restores only the base exception state; MessageKey is not read from info, so it stays
        /// null after this constructor.
        /// </summary>
        protected SystemUnexpectedBehaviorException(
                SerializationInfo info,
                StreamingContext streamingContext
              )
              : base(info, streamingContext)
        {
        }

        /// <summary>
        /// With only a key given, the key also becomes Message.
        /// </summary>
        public SystemUnexpectedBehaviorException(string messageKey) : base(messageKey)
        {
            MessageKey = messageKey;
        }

        public SystemUnexpectedBehaviorException(string messageKey, string message)
              : base(message)
        {
            MessageKey = messageKey;
        }

        public SystemUnexpectedBehaviorException(string messageKey, string message, Exception innerException)
              : base(message, innerException)
        {
            MessageKey = messageKey;
        }

        /// <summary>
        /// The key comes from the caller here rather than from info.
        /// </summary>
        protected SystemUnexpectedBehaviorException(
                  string messageKey,
                  SerializationInfo info,
                  StreamingContext context
              ): base(info, context)
        {
            MessageKey = messageKey;
        }

        public string MessageKey { get; }

        #region ISerializable Members

        public override void GetObjectData(
                SerializationInfo info,
                StreamingContext context
              )
        {
            // Base data is written first, then the key is added under the name "MessageKey".
            base.GetObjectData(info, context);

            if (info == null)
                throw new ArgumentNullException(nameof(info));

            info.AddValue("MessageKey", MessageKey);
        }

        #endregion
    }
}
