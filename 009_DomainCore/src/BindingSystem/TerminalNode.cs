#nullable enable

using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem;

/// <summary>Defines the base class for all terminal nodes.</summary>
public abstract class TerminalNode : ScriptNode
{
    /// <summary>Initializes a new instance of the <see cref="TerminalNode"/> class.</summary>
    /// <param name="node">Specifies the <see cref="SyntaxNode"/> that represents the tree.</param>
    /// <param name="parser">Specifies the <see cref="IExpressionParser"/> instance to handle the parsing.</param>
    protected TerminalNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
    {
        // Keeps the raw source text of the syntax node so it can be saved and restored without
        // reparsing.
        Expression = node.ToString();
    }

    /// <summary>Initializes a new instance of the <see cref="TerminalNode"/> class.</summary>
    /// <param name="data">Specifies the <see cref="IDictionary{String, Object}"/> from a cache item.</param>
    /// <param name="parser">Specifies the <see cref="IExpressionParser"/> instance to handle the parsing.</param>
    protected TerminalNode(IDictionary<string, object?> data, IExpressionParser parser) : base(data, parser)
    {
        // Cached data without an "Expression" key leaves Expression as the base set it.
        if(data.ContainsKey("Expression") is false)
        {
            return;
        }

        // A non-string value becomes null instead of throwing.
        Expression = data["Expression"] as string;
    }

    protected override IDictionary<string, object?> GetSaveDictionaryInternal(IDictionary<string, object?> data)
    {
        // Writes the same key the data constructor reads, so a save and reload round-trips
        // Expression.
        data["Expression"] = Expression;

        return data;
    }
}
