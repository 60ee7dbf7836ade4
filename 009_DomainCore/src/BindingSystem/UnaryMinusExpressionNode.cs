/*
 * Implements the unary "-" node. The syntax constructor stores the source text as Expression, and
 * ToString output prefixes "-" to the operand.
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class UnaryMinusExpressionNode : IntermediateNode
{
    public UnaryMinusExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, true)
    {
        Expression = node.ToString();
    }

    public UnaryMinusExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data,
        parser)
    {
    }

    protected override string ToStringInternal()
    {
        Debug.Assert(Children is not null);

        // Operand "x" gives "-x". A first child that is not a ScriptNode yields just "-".
        return $"-{Children.First().As<ScriptNode>()?.ToString()}";
    }
}
