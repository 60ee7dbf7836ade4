/*
 * Unsigned right-shift node whose only member besides its two pass-through constructors is the >>>
 * operator symbol; rendering to expression or Lua text is inherited.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class UnsignedRightShiftExpressionNode : BinaryOperatorExpression
    {
        public UnsignedRightShiftExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public UnsignedRightShiftExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public override string Operator => ">>>";
    }
}
