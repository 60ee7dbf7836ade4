/*
 * Greater-than-or-equal comparison node whose only behaviour of its own is reporting >= as its
 * operator; construction from syntax or from saved data is left entirely to the binary operator
 * base.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class GreaterThanOrEqualExpressionNode : BinaryOperatorExpression
    {
        public GreaterThanOrEqualExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public GreaterThanOrEqualExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => ">=";
    }
}
