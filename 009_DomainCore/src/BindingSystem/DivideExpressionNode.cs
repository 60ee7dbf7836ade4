/*
 * Defines division as a binary operator node; apart from its two constructors, one from a syntax
 * node and one from saved data, it only supplies the / symbol.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class DivideExpressionNode : BinaryOperatorExpression
    {
        public DivideExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public DivideExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => "/";
    }
}
