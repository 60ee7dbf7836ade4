/*
 * Signals that an expression is not a valid math expression. It keeps the offending text in
 * Expression, and the base exception holds the position span and a message quoting that text.
 */
using System.Runtime.Serialization;

namespace Domain.Core.BindingSystem
{
    [System.Serializable]
    internal class InvalidInvocationNodeException : ExpressionParseException
    {
        public string Expression { get; }

        public InvalidInvocationNodeException(int startErrorPosition, int endErrorPosition, string expression) :
            base(startErrorPosition, endErrorPosition, $"Invalid expression. '{expression}' is not a valid Math Expression")
        {
            Expression = expression;
        }

        protected InvalidInvocationNodeException(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }
    }
}
