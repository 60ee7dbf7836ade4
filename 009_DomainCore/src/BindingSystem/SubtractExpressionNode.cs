/*
 * Subtraction operator node; its constructors pass saved data or a syntax node to the base
 * unchanged, and it overrides only Operator, returning the - symbol.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class SubtractExpressionNode : BinaryOperatorExpression
    {
        public SubtractExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public SubtractExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public override string Operator => "-";
    }
}
