/*
 * Left-shift node that overrides neither ToExpressionString nor ToLuaString, unlike the bitwise OR
 * and XOR nodes, so both renderings come from the binary operator base; it supplies just the <<
 * symbol.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class LeftShiftExpressionNode : BinaryOperatorExpression
    {
        public LeftShiftExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public LeftShiftExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => "<<";
    }
}
