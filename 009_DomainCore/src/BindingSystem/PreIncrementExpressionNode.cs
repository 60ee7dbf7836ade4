/*
 * Implements the prefix "++" node. It keeps the base "+ 1" formula, and its text forms put "++"
 * before the operand.
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class PreIncrementExpressionNode : IncrementDecrementExpressionNode
{
    public PreIncrementExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
    {
    }

    public PreIncrementExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data,
        parser)
    {
    }

    public override IncrementDecrementOperator OperatorName => IncrementDecrementOperator.PreIncrement;

    protected override string LuaOperator => "Add";

    public override string ToNormalizedString()
    {
        Debug.Assert(Children is not null);

        // Renders the first child only, so operand "i" gives "++i". First throws if there are no
        // children.
        return $"++{Children.First().As<ScriptNode>()!.ToNormalizedString()}";
    }

    protected override string ToStringInternal()
    {
        Debug.Assert(Children is not null);

        // If the first child is not a ScriptNode, the operand renders empty, giving just "++".
        return $"++{Children.First().As<ScriptNode>()?.ToString()}";
    }
}
