/*
 * Implements the postfix "--" node. Its text forms put "--" after the operand, and its formula
 * subtracts one from the operand.
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class PostDecrementExpressionNode : IncrementDecrementExpressionNode
{
    public PostDecrementExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
    {
    }

    public PostDecrementExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data,
        parser)
    {
    }

    public override IncrementDecrementOperator OperatorName => IncrementDecrementOperator.PostDecrement;

    protected override string LuaOperator => "Sub";

    public override string ToNormalizedString()
    {
        Debug.Assert(Children is not null);

        // Only the first child is rendered, and First throws if there are no children. Operand "i"
        // gives "i--".
        return $"{Children.First().As<ScriptNode>()!.ToNormalizedString()}--";
    }

    protected override string GetFormula(string left, string right)
    {
        // Overrides the base "+ 1" formula. Operand "i" yields "i - 1", and left is ignored.
        return string.Format(CultureInfo.InvariantCulture, "{0} - 1", right);
    }

    protected override string ToStringInternal()
    {
        Debug.Assert(Children is not null);

        // If the first child is not a ScriptNode, the null operand interpolates as empty and the
        // result is just "--".
        return $"{Children.First().As<ScriptNode>()?.ToString()!}--";
    }
}
