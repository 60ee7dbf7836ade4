/*
 * Provides string helpers for script names. One drops the leading "@"-prefixed segment of a dotted
 * name, and another deletes every "@Variable." occurrence.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Domain.Core.BindingSystem;

public static class TokenNodeHelper
{
    public static string GetNameWithoutNamespace(this ScriptNode? node)
    {
        if(node is not null)
        {
            // Works on the node's ToString text, and a null node gives an empty string.
            return GetNameWithoutNamespace(node.ToString());
        }

        return string.Empty;
    }

    [return: NotNullIfNotNull("name")]
    public static string? GetNameWithoutNamespace(string? name)
    {
        if(name is not null
            && name.StartsWith("@", StringComparison.OrdinalIgnoreCase) is true)
        {
            // Drops the first dot-separated segment. "@Variable.Speed.Max" becomes "Speed.Max",
            // and "@Speed" with no dot becomes empty. Names not starting with "@" are returned
            // unchanged.
            List<string> names = name.Split('.')
                                     .ToList();

            names.RemoveAt(0);

            name = string.Join(".", names.ToArray());
        }

        return name ?? string.Empty;
    }

    [return: NotNullIfNotNull("name")]
    public static string? RemoveVariablePrefix(string? name)
    {
        // Replace removes every occurrence, not only a leading one. "a+@Variable.x" becomes "a+x",
        // and null stays null.
        return name?.Replace("@Variable.", string.Empty);
    }
}
