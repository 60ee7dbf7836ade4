/*
 * Greater-than comparison node: both constructors pass their input, a syntax node or a saved data
 * dictionary, straight to the binary operator base, and the class adds only the > symbol.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class GreaterThanExpressionNode : BinaryOperatorExpression
    {
        public GreaterThanExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public GreaterThanExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => ">";
    }
}
