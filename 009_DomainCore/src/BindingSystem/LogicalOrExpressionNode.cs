/*
 * Logical OR node with a separate Lua token alongside its general operator symbol.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class LogicalOrExpressionNode : BinaryOperatorExpression
    {
        public LogicalOrExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public LogicalOrExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        /// <summary>
        /// Lua's keyword or needs the surrounding spaces so it does not run into the neighbouring
        /// operand text.
        /// </summary>
        protected override string LuaOperator => " or ";

        public override string Operator => "||";
    }
}
