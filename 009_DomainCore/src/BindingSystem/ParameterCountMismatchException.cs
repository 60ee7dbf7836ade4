/*
 * Reports a call made with the wrong number of arguments. It keeps the expression text, the
 * expected count and the count actually used, and writes all three to serialization data alongside
 * the base positions.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.BindingSystem
{
    [Serializable]
    internal class ParameterCountMismatchException : ExpressionParseException
    {
        public int CorrectParameterCount { get; }
        public string Expression { get; }
        public int WrongParameterCount { get; }

        /// <summary>
        /// Mind the argument order: parameterCount is the expected count and wrongParameterCount is
        /// the one used, and the message prints the used count first, so expected 2 with 3 passed
        /// gives "invoked with '3' arguments instead of '2'".
        /// </summary>
        public ParameterCountMismatchException(int startErrorPosition, int endErrorPosition, string expression, int parameterCount, int wrongParameterCount) :
            base(startErrorPosition, endErrorPosition, string.Format("Incorrect number of arguments. Expression '{0}' is invoked with '{1}' arguments instead of '{2}'", expression, wrongParameterCount, parameterCount))
        {
            Expression = expression;
            CorrectParameterCount = parameterCount;
            WrongParameterCount = wrongParameterCount;
        }

        protected ParameterCountMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            CorrectParameterCount = info.GetInt32("CorrectParameterCount");
            Expression = info.GetString("Expression");
            WrongParameterCount = info.GetInt32("WrongParameterCount");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CorrectParameterCount", CorrectParameterCount);
            info.AddValue("Expression", Expression);
            info.AddValue("WrongParameterCount", WrongParameterCount);
            base.GetObjectData(info, context);
        }
    }
}
