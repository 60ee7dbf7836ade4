/*
 * Implements the "!" node, rendering it as Lua "not" in the array, expression and Lua outputs.
 */
#nullable enable

using System.Collections.Generic;
using System.Globalization;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class LogicalNotExpressionNode : UnaryOperatorExpression
{
    public LogicalNotExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
    {
    }

    public LogicalNotExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data, parser)
    {
    }

    public override string Operator => "!";

    protected override string LuaOperator => "not";

    protected override string GetFormula(string left, string right)
    {
        // Unlike the base format "{0} ({1})", this adds no parentheses. Operand "a" gives "not a",
        // while normalized and ToString output still use "!", as in "!a".
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", LuaOperator, right);
    }
}
