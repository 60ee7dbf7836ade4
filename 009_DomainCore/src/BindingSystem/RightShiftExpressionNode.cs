/*
 * Right-shift operator node; rendering and construction come wholly from the binary operator base,
 * which receives either a syntax node or saved data, and the class supplies >>.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class RightShiftExpressionNode : BinaryOperatorExpression
    {
        public RightShiftExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public RightShiftExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => ">>";
    }
}
