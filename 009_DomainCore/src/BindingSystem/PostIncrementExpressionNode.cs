/*
 * Implements the postfix "++" node. It keeps the base formula, so operand "i" gives "i + 1", and
 * its text forms put "++" after the operand.
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class PostIncrementExpressionNode : IncrementDecrementExpressionNode
{
    public PostIncrementExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
    {
    }

    public PostIncrementExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data,
        parser)
    {
    }

    public override IncrementDecrementOperator OperatorName => IncrementDecrementOperator.PostIncrement;

    protected override string LuaOperator => "Add";

    public override string ToNormalizedString()
    {
        Debug.Assert(Children is not null);

        // Renders only the first child, so operand "i" gives "i++". First throws if there are no
        // children.
        return $"{Children.First().As<ScriptNode>()!.ToNormalizedString()}++";
    }

    protected override string ToStringInternal()
    {
        Debug.Assert(Children is not null);

        // A first child that is not a ScriptNode makes the operand empty, leaving only "++".
        return $"{Children.First().As<ScriptNode>()?.ToString()!}++";
    }
}
