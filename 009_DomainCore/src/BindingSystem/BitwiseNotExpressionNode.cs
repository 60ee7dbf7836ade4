/*
 * Implements the "~" node, which renders its operand as a library function call instead of an
 * inline operator.
 */
#nullable enable

using System.Collections.Generic;
using System.Globalization;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class BitwiseNotExpressionNode : UnaryOperatorExpression
{
    public BitwiseNotExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
    {
    }

    public BitwiseNotExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data, parser)
    {
    }

    public override string Operator => "~";

    protected override string GetFormula(string left, string right)
    {
        // The left argument is ignored. For operand "x" this gives "ExpLib.bnot(x)", and the
        // array, expression and Lua renderings of the base all take this form.
        return string.Format(CultureInfo.InvariantCulture, "{0}({1})", "ExpLib.bnot", right);
    }
}
