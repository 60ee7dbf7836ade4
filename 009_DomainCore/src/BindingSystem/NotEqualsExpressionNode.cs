/*
 * Inequality node that keeps separate tokens for general expression text and for Lua output.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class NotEqualsExpressionNode : BinaryOperatorExpression
    {
        public NotEqualsExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public NotEqualsExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        /// <summary>
        /// Lua writes inequality as ~= rather than !=, so Lua output needs its own token.
        /// </summary>
        protected override string LuaOperator => " ~= ";

        public override string Operator => "!=";
    }
}
