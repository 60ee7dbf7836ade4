/*
 * Adds a type-filtering cast for tree nodes and a pre-order flattening of a node and all its
 * descendants.
 */
#nullable enable

using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

public static class TreeNodeBaseExtensions
{
    public static T? As<T>(this TreeNodeBase<T> node) where T : class
    {
        if(node is not T resultNode)
        {
            // A node that is not a T yields null, so callers must handle a null result.
            return default;
        }

        return resultNode;
    }

    public static IEnumerable<T?> Flatten<T>(this TreeNodeBase<T>? node) where T : class
    {
        // Yields the node first, then each child's subtree in order. A null node yields a single
        // null and stops, and non-T nodes appear as null entries.
        yield return node!.As<T>();

        if(node?.Children is null)
        {
            yield break;
        }

        foreach(TreeNodeBase<T> child in node.Children)
        {
            foreach(T? descendantOrOwn in child.Flatten<T>())
            {
                yield return descendantOrOwn;
            }
        }
    }
}
