/*
 * Reports an operator that expressions may not use. The operator text goes into the message and
 * into Operator, which is written to serialization data and read back under the key "Operator".
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.BindingSystem
{
    [Serializable]
    internal class OperatorNotSupportedException : ExpressionParseException
    {
        public string Operator { get; }

        public OperatorNotSupportedException(int startErrorPosition, int endErrorPosition, string operatorValue) :
            base(startErrorPosition, endErrorPosition, $"'{operatorValue}' Operator is not supported")
        {
            Operator = operatorValue;
        }

        protected OperatorNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // This runs after the base constructor has restored the positions and message from the
            // same info.
            Operator = info.GetString("Operator");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Operator", Operator);
            base.GetObjectData(info, context);
        }
    }
}
