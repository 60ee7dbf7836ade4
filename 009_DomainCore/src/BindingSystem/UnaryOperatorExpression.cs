/*
 * Base for single-operand operator nodes. The array, expression and Lua renderings each render the
 * first child in the same mode and pass it as the right argument to GetFormula, with left set to
 * null. By default GetFormula gives LuaOperator, a space and the operand in parentheses, and
 * LuaOperator defaults to Operator. Normalized and ToString forms instead join Operator and the
 * operand directly, as in "-x".
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal abstract class UnaryOperatorExpression : IntermediateNode
{
    protected UnaryOperatorExpression(SyntaxNode node, IExpressionParser parser)
        : base(node, parser, true)
    {
    }

    protected UnaryOperatorExpression(IDictionary<string, object?> data, IExpressionParser parser) : base(data,
        parser)
    {
    }

    public abstract string Operator { get; }

    protected virtual string LuaOperator => Operator;

    public override string ToArrayString()
    {
        Debug.Assert(Children is not null);

        // The left argument is always null here, and the overrides shown read only right.
        return GetFormula(null, Children.First().As<ScriptNode>()!.ToArrayString());
    }

    public override string ToExpressionString()
    {
        Debug.Assert(Children is not null);

        return GetFormula(null, Children.First().As<ScriptNode>()!.ToExpressionString());
    }

    public override string ToLuaString(int tabCount)
    {
        Debug.Assert(Children is not null);

        // tabCount is not used, and the operand is always rendered with zero tabs.
        return GetFormula(null, Children.First().As<ScriptNode>()!.ToLuaString(0));
    }

    public override string ToNormalizedString()
    {
        Debug.Assert(Children is not null);

        return $"{Operator}{Children.First().As<ScriptNode>()!.ToNormalizedString()}";
    }

    protected virtual string GetFormula(string left, string right)
    {
        // For Operator "-" and operand "x", this yields "- (x)".
        return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", LuaOperator, right);
    }

    protected override string ToStringInternal()
    {
        Debug.Assert(Children is not null);

        return $"{Operator}{Children.First().As<ScriptNode>()?.ToString()!}";
    }

    protected virtual string ToStringOfRightSide()
    {
        Debug.Assert(Children is not null);

        // Produces the same text as ToStringInternal.
        return $"{Operator}{Children.First().As<ScriptNode>()?.ToString()!}";
    }
}
