/*
 * Less-than comparison node, constructed from a syntax node or a saved data dictionary; both paths
 * defer entirely to the binary operator base, and the class adds only the < symbol.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class LessThanExpressionNode : BinaryOperatorExpression
    {
        public LessThanExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public LessThanExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => "<";
    }
}
