/*
 * Walks the tree of design elements below a container: one method flattens every nested child in
 * depth-first order, the other climbs parents to the outermost group in an unbroken chain of
 * groups.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using System.Collections.Generic;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public static class ContainerExtensions
    {
        public static IEnumerable<IElement> EnumerateAllNestedChildren(this IContainerElement containerElement)
        {
            foreach (IElement child in containerElement.Children)
            {
                // Each child is yielded before its own descendants, so for children B (holding C)
                // and D the order is B, C, D.
                yield return child;
                if (child is IContainerElement containerChild)
                {
                    foreach (IElement t in EnumerateAllNestedChildren(containerChild))
                    {
                        yield return t;
                    }
                }
            }
        }

        public static IContainerElement GetRootGroupContainer(this IContainerElement group)
        {
            while (true)
            {
                IContainerElement parentContainer = group.GetParent();
                if (parentContainer == null || !parentContainer.IsGroupObject)
                {
                    return group;
                }

                group = parentContainer;
            }
        }
    }
}
