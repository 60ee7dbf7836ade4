/*
 * Abstract base for the "++" and "--" nodes. Subclasses supply the operator kind and the Lua
 * operator name, either "Add" or "Sub". The default formula adds one to the operand, and the
 * decrement subclasses override it to subtract one.
 */
#nullable enable

using System.Collections.Generic;
using System.Globalization;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal abstract class IncrementDecrementExpressionNode : IntermediateNode
{
    protected IncrementDecrementExpressionNode(SyntaxNode node, IExpressionParser parser)
        : base(node, parser, true)
    {
    }

    protected IncrementDecrementExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(
        data, parser)
    {
    }

    public abstract IncrementDecrementOperator OperatorName { get; }

    protected virtual string FunctionName => "SetFieldAction";

    protected abstract string LuaOperator { get; }

    protected virtual string GetFormula(string left, string right)
    {
        // The left argument is ignored. For operand "count" this yields "count + 1".
        return string.Format(CultureInfo.InvariantCulture, "{0} + 1", right);
    }
}
