/*
 * Implements the prefix "--" node. Its text forms put "--" before the operand, and its formula
 * subtracts one from the operand.
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class PreDecrementExpressionNode : IncrementDecrementExpressionNode
{
    public PreDecrementExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
    {
    }

    public PreDecrementExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data,
        parser)
    {
    }

    public override IncrementDecrementOperator OperatorName => IncrementDecrementOperator.PreDecrement;

    protected override string LuaOperator => "Sub";

    public override string ToNormalizedString()
    {
        Debug.Assert(Children is not null);

        // Operand "i" gives "--i". Only the first child is used, and First throws when there are
        // no children.
        return $"--{Children.First().As<ScriptNode>()!.ToNormalizedString()}";
    }

    protected override string GetFormula(string left, string right)
    {
        // Replaces the base "+ 1" formula. Operand "i" yields "i - 1", and left is ignored.
        return string.Format(CultureInfo.InvariantCulture, "{0} - 1", right);
    }

    protected override string ToStringInternal()
    {
        Debug.Assert(Children is not null);

        // When the first child is not a ScriptNode, the null operand interpolates as empty and the
        // result is "--".
        return $"--{Children.First().As<ScriptNode>()?.ToString()}";
    }
}
