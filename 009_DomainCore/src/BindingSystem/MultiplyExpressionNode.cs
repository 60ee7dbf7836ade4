/*
 * Multiplication operator node built from either a syntax node or a saved data dictionary, both
 * passed straight to the base; its own contribution is the * symbol.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class MultiplyExpressionNode : BinaryOperatorExpression
    {
        public MultiplyExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public MultiplyExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => "*";
    }
}
