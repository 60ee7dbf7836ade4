using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Tree node with parent and child links; changes to children are expected to keep both sides
    /// of each link.
    /// </summary>
    public interface ITreeNode<T> : IStringify
    {
        /// <summary>
        /// Child nodes of this node.
        /// </summary>
        IList<T> Children { get; set; }

        /// <summary>
        /// Parent node of this node.
        /// </summary>
        T Parent { get; set; }

        /// <summary>
        /// Adds a new child to the active children list.
        /// </summary>
        /// <param name="child">Node to add.</param>
        /// <returns>The added child.</returns>
        T AddChild(T child);

        /// <summary>
        /// Returns T, which suggests it returns the node itself so calls can be chained.
        /// </summary>
        T ClearChildren();

        /// <summary>
        /// Inserts new child to the active children list.
        /// </summary>
        /// <param name="index">Index to insert at.</param>
        /// <param name="child">Node to insert.</param>
        /// <returns>The added child.</returns>
        T InsertChild(int index, T child);

        /// <summary>
        /// Removes the child from the children list.
        /// </summary>
        /// <param name="child">Node to remove.</param>
        T RemoveChild(T child);

        /// <summary>
        /// Removes the node from its parent node.
        /// </summary>
        T RemoveOwn();

        /// <summary>
        /// Removes the child from the children list.
        /// </summary>
        /// <param name="child">Node to remove.</param>
        /// <returns><c>true</c> if the child is removed successfully; otherwise, <c>false</c>.</returns>
        bool TryRemoveChild(T child);
        
        /// <summary>
        /// Removes the node from its parent node.
        /// </summary>
        bool TryRemoveOwn();
    }
}
