/*
 * Logical AND node holding two tokens, one for general expression text and one for Lua output.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class LogicalAndExpressionNode : BinaryOperatorExpression
    {
        public LogicalAndExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public LogicalAndExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        /// <summary>
        /// Lua uses the keyword and; the spaces keep it apart from the operand text.
        /// </summary>
        protected override string LuaOperator => " and ";

        public override string Operator => "&&";
    }
}
