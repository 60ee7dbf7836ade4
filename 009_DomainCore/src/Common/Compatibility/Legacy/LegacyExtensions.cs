/*
 * Provides tree-walking and name-trimming extensions. Descendants and DescendantsAndSelf check the
 * origin at call time and then defer to DescendantsCore, an iterator that walks the tree without
 * recursion, using an explicit stack of IndexedStackElement values held in a RefStack. The
 * getChildren delegate is called repeatedly for the same node, once to count its children and
 * again to fetch each child by index, so it must return the same sequence on every call.
 * ToStringExcludingNameSpace trims a leading qualifier from marked node text.
 */
namespace Domain.Core.Common.Compatibility.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Domain.Core.BindingSystem;

    internal static class LegacyExtensions
    {
        public static IEnumerable<T> Descendants<T>(this T origin, Func<T, IEnumerable<T>> getChildren)
            where T : class
        {
            // The null check runs when the method is called because this method is not itself an
            // iterator; inside DescendantsCore, the throw would wait until the first MoveNext.
            return origin == null 
                ? throw new ArgumentNullException(nameof(origin))
                : DescendantsCore(origin, getChildren, false);
        }

        public static IEnumerable<T> DescendantsAndSelf<T>(this T origin, Func<T, IEnumerable<T>> getChildren)
            where T : class
        {
            return origin == null
                ? throw new ArgumentNullException(nameof(origin))
                : DescendantsCore(origin, getChildren, true);
        }

        private static IEnumerable<T> DescendantsCore<T>(T origin, Func<T, IEnumerable<T>> getChildren, bool withSelf)
            where T : class
        {
            if (withSelf)
            {
                // The origin comes first, and the rest follow in post-order, each child before its
                // parent: for R with children A (which has child A1) and B, DescendantsAndSelf
                // yields R, A1, A, B.
                yield return origin;
            }

            // Each entry pairs a node with the index of its next child to visit; the loop never
            // yields the origin, because the stack is empty by the time the origin's index reaches
            // its count, and the loop ends.
            RefStack<IndexedStackElement<T>> stack = new RefStack<IndexedStackElement<T>>(10);
            IndexedStackElement<T> indexedElement = new IndexedStackElement<T>(origin, 0, getChildren);

            while (stack.Size > 0 || LessThanCount(ref indexedElement))
            {
                while (LessThanCount(ref indexedElement))
                {
                    // The parent is pushed with its current index, then the walk descends into
                    // child number Index until it reaches a node with no remaining children.
                    stack.Push(ref indexedElement);

                    IEnumerable<T> children = getChildren.Invoke(indexedElement.Element);
                    T value;

                    // Indexed access is used when the sequence supports it; otherwise ElementAt
                    // walks the sequence from its start on every step.
                    if (children is IList<T> list)
                    {
                        value = list[indexedElement.Index];
                    }
                    else if (children is IReadOnlyList<T> readOnlyList)
                    {
                        value = readOnlyList[indexedElement.Index];
                    }
                    else
                    {
                        value = children.ElementAt(indexedElement.Index);
                    }

                    indexedElement = new IndexedStackElement<T>(value, 0, getChildren);
                }

                // A node is yielded only after all of its children have been yielded.
                yield return indexedElement.Element;

                // Increments Index inside the array slot, not in a copy, because
                // IndexedStackElement is a struct; the updated parent then becomes current, so the
                // outer loop either descends into its next child or yields it.
                stack.Array[--stack.Size].Index++;

                indexedElement = stack.Array[stack.Size];
            }
        }

        private static bool LessThanCount<T>(ref IndexedStackElement<T> indexedElement)
        {
            return indexedElement.Index < indexedElement.Count;
        }

        /// <summary>
        /// Converts the node to a string value, removing any namespace it contains.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>A string.</returns>
        public static string ToStringExcludingNameSpace(this ScriptNode node)
        {
            string inputString = node?.ToString();

            // Only text that starts with @ or $ and has a dot after position 0 is trimmed through
            // the first dot: @Ns.Var gives Var, $A.B.C gives B.C, while Ns.Var and @Var stay
            // unchanged; a null node gives null.
            return string.IsNullOrEmpty(inputString)
                ? inputString
                : inputString.IndexOfAny(new[] { '@', '$' }) == 0
                    ? inputString.IndexOf('.') > 0
                        ? inputString.Substring(inputString.IndexOf('.') + 1)
                        : inputString
                    : inputString;
        }

        /// <summary>
        /// Fields are public so that DescendantsCore can change entries in place through Array and
        /// Size.
        /// </summary>
        private sealed class RefStack<T>
        {
            public T[] Array;
            public int Size;

            public RefStack(int initialDepth)
            {
                this.Array = new T[initialDepth];
            }

            public void Push(ref T refObj)
            {
                if (this.Size == this.Array.Length)
                {
                    // Capacity doubles when the stack is full, for example from 10 to 20.
                    System.Array.Resize(ref this.Array, this.Array.Length * 2);
                }

                this.Array[this.Size++] = refObj;
            }
        }

        private struct IndexedStackElement<T>
        {
            public readonly T Element;
            public int Index;
            public readonly int Count;

            /// <summary>
            /// Count is fixed when the element is built; a null child sequence counts as zero
            /// children, and the collection interfaces give the count without enumerating.
            /// </summary>
            public IndexedStackElement(T element, int index, Func<T, IEnumerable<T>> getChildren)
            {
                this.Element = element;
                this.Index = index;

                IEnumerable<T> children = getChildren(element);

                if (children == null)
                {
                    this.Count = 0;
                }
                else if (children is ICollection<T> collection)
                {
                    this.Count = collection.Count;
                }
                else if (children is IReadOnlyCollection<T> readonlyCollection)
                {
                    this.Count = readonlyCollection.Count;
                }
                else
                {
                    Count = children.Count();
                }
            }
        }
    }
}
