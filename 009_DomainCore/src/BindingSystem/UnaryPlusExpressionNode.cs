/*
 * Implements the unary "+" node directly on IntermediateNode. It passes array indirect source
 * lookups through to its operand and emits the bare operand in Lua. Its normalized and ToString
 * forms keep the "+" prefix.
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

internal class UnaryPlusExpressionNode : IntermediateNode
{
    public UnaryPlusExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, true)
    {
        Expression = node.ToString();
    }

    public UnaryPlusExpressionNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data,
        parser)
    {
    }

    public override IDictionary<string, object?>? GetArrayIndirectSourceDictionary()
    {
        Debug.Assert(Children is not null);

        // A "+" wrapper does not change the source, so this returns whatever the first child
        // returns, including null.
        return Children.First().As<ScriptNode>()!.GetArrayIndirectSourceDictionary();
    }

    public override string ToLuaString(int tabCount)
    {
        Debug.Assert(Children is not null);

        // Lua has no unary plus, so the operand is emitted as is, e.g. "x".
        return Children.First().As<ScriptNode>()!.ToLuaString(0);
    }

    public override string ToNormalizedString()
    {
        Debug.Assert(Children is not null);

        // Operand "x" gives "+x". First throws if there are no children.
        return $"+{Children.First().As<ScriptNode>()!.ToNormalizedString()}";
    }

    protected override string ToStringInternal()
    {
        Debug.Assert(Children is not null);

        // If the first child is not a ScriptNode, the operand renders empty and the result is just
        // "+".
        return $"+{Children.First().As<ScriptNode>()?.ToString()!}";
    }
}
