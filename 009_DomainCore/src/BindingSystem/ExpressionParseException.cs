/*
 * Base exception for expression parsing errors. It records the start and end positions of the
 * faulty input and carries them through binary serialization under fixed keys.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.BindingSystem
{
    [Serializable]
    public class ExpressionParseException : Exception
    {
        /// <summary>
        /// Gets the string position in the input that caused this exception.
        /// </summary>
        public int StartErrorPosition { get; }

        /// <summary>
        /// End of the span that caused the error; the parameterless and inner-exception
        /// constructors leave both positions at 0.
        /// </summary>
        public int EndErrorPosition { get; }

        public ExpressionParseException()
        {
        }

        public ExpressionParseException(int startErrorPosition, int endErrorPosition, string message) : base(message)
        {
            StartErrorPosition = startErrorPosition;
            EndErrorPosition = endErrorPosition;
        }

        public ExpressionParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ExpressionParseException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // These keys must match the names written in GetObjectData, or GetInt32 throws during
            // deserialization because the value is missing.
            StartErrorPosition = info.GetInt32("StartErrorPosition");
            EndErrorPosition = info.GetInt32("EndErrorPosition");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            info.AddValue("StartErrorPosition", StartErrorPosition);
            info.AddValue("EndErrorPosition", EndErrorPosition);

            // Derived exceptions add their own values and then call this method, so one
            // SerializationInfo carries their fields, the positions and the base exception data.
            base.GetObjectData(info, context);
        }
    }
}
