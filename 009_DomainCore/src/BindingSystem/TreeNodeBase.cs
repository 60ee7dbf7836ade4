#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

/// <summary>Specifies the base class to handle the tree nodes.</summary>
/// <typeparam name="T">Specifies the type of the child nodes.</typeparam>
public abstract class TreeNodeBase<T> : ITreeNode<TreeNodeBase<T>>, IStringify
    where T : class
{
    /// <summary>Gets or sets the list of all children nodes.</summary>
    /// <value>Returns the list of all children nodes.</value>
    public virtual IList<TreeNodeBase<T>> Children
    {
        // Created lazily on first read, so Children is never null unless a setter assigned null.
        get => _children ??= new List<TreeNodeBase<T>>();
        set => _children = value;
    }

    /// <summary>Gets or sets the parent node.</summary>
    /// <value>Returns the parent node.</value>
    public virtual TreeNodeBase<T>? Parent { get; set; }

    /// <summary>Adds the specified child to the children nodes.</summary>
    /// <param name="child">Specifies the child to add.</param>
    /// <returns>Returns this instance.</returns>
    public virtual TreeNodeBase<T> AddChild(TreeNodeBase<T> child)
    {
        if(child is null)
        {
            throw new ArgumentNullException(nameof(child));
        }

        Children.Add(child);
        // Parent is set after the add so the child always points to the list that holds it; the
        // child is not removed from any previous parent.
        child.Parent = this;

        return this;
    }

    /// <summary>Clears all children nodes.</summary>
    /// <returns>Returns this instance.</returns>
    public virtual TreeNodeBase<T> ClearChildren()
    {
        Children.Clear();

        return this;
    }

    /// <summary>Inserts the specified child to the specified index within the children.</summary>
    /// <param name="index">Specifies the index where the child is inserted to.</param>
    /// <param name="child">Specifies the child to insert.</param>
    /// <returns>Returns this instance.</returns>
    public virtual TreeNodeBase<T> InsertChild(int index, TreeNodeBase<T> child)
    {
        if(child is null)
        {
            throw new ArgumentNullException(nameof(child));
        }

        // An index outside 0..Count throws from the list before Parent is changed.
        Children.Insert(index, child);
        child.Parent = this;

        return this;
    }

    /// <summary>Moves all children of this instance to the specified target parent instance.</summary>
    /// <param name="targetParent">Specifies the target parent.</param>
    /// <returns>Returns the target parent instance, to allow better readability of the code.</returns>
    public virtual TreeNodeBase<T> MoveChildren(TreeNodeBase<T> targetParent)
    {
        if(targetParent is null)
        {
            throw new ArgumentNullException(nameof(targetParent));
        }

        // Detaches this node from its own parent first; Parent must be non-null or RemoveChild is
        // called on null. Children are added to the target and then cleared from this node's list.
        RemoveOwn();

        foreach(TreeNodeBase<T> child in Children)
        {
            targetParent.AddChild(child);
        }

        ClearChildren();

        return targetParent;
    }

    /// <summary>Moves the children range of this instance's children to the targetParent.</summary>
    /// <param name="targetParent">Specifies the target parent.</param>
    /// <param name="startIndex">Specifies the start index to be included.</param>
    /// <param name="count">Specifies the number of items to be moved.</param>
    /// <returns>Returns the target parent instance, to allow better readability of the code.</returns>
    /// <remarks>Primary use of this method is to create new paths from a given subpath of this instance.</remarks>
    public virtual TreeNodeBase<T> MoveChildren(TreeNodeBase<T> targetParent, int startIndex, int count)
    {
        if(targetParent is null)
        {
            throw new ArgumentNullException(nameof(targetParent));
        }

        // For startIndex 2 and count 3 the range is indices 2..4; a count of 0 moves nothing.
        int endIndex = startIndex + count - 1;

        List<TreeNodeBase<T>> children = new();

        // Removing from the highest index down keeps lower indices valid while the list shrinks.
        for(int index = endIndex; index >= startIndex; index--)
        {
            children.Add(Children[index]);
            Children.RemoveAt(index);
        }

        //// Attaching nodes in proper order to the new parent.
        foreach(TreeNodeBase<T> child in children.AsEnumerable().Reverse())
        {
            targetParent.AddChild(child);
        }

        return targetParent;
    }

    /// <summary>Moves all children of this instance to the specified target parent's children,
    /// preserving relative order of each child.</summary>
    /// <param name="targetParent">Specifies the target parent.</param>
    /// <param name="startParentIndex">Specifies the index of the target parent children's list,
    /// which becomes the first child node index  in the targetParent after this method has been performed.</param>
    /// <returns>Returns the target parent instance, to allow better readability of the code.</returns>
    public virtual TreeNodeBase<T> MoveChildren(TreeNodeBase<T> targetParent, int startParentIndex)
    {
        if(targetParent is null)
        {
            throw new ArgumentNullException(nameof(targetParent));
        }

        // As with the other overload, this node must have a parent and is detached from it first.
        RemoveOwn();

        int childrenCount = Children.Count;

        for(int count = 0; count < childrenCount; count++)
        {
            // The first child is always taken because each pass removes it, so the loop runs
            // exactly the original count.
            TreeNodeBase<T> child = Children[0];

            // Incrementing the insert index keeps the moved children in their original relative
            // order in the target.
            targetParent.InsertChild(startParentIndex++, child);
            RemoveChild(Children[0]);
        }

        return targetParent;
    }

    /// <summary>Removes the child from the children. Does not clear the Parent property.</summary>
    /// <param name="child">Specifies the child to remove.</param>
    /// <returns>Returns this instance.</returns>
    /// <remarks>This method removes the specific child instance from this instance.</remarks>
    public virtual TreeNodeBase<T> RemoveChild(TreeNodeBase<T> child)
    {
        // Parent is left pointing here; removing a missing child is a no-op.
        Children.Remove(child);

        return this;
    }

    /// <summary>Removes this instance from the parent's <see cref="Children"/>.</summary>
    /// <returns>Returns the parent of this instance.</returns>
    /// <remarks>Use this method to get rid of this node, like one would do with an ordinary double-linked list node.</remarks>
    public virtual TreeNodeBase<T> RemoveOwn()
    {
        // The assert only fires in debug builds; in release a null Parent throws on the next line.
        Debug.Assert(Parent is not null);

        TreeNodeBase<T> parent = Parent;

        parent.RemoveChild(this);

        return parent;
    }

    /// <summary>Tries to remove the child from the children. Does not clear the Parent property.</summary>
    /// <param name="child">Specifies the child to remove.</param>
    /// <returns>Returns true if successful, false otherwise.</returns>
    public virtual bool TryRemoveChild(TreeNodeBase<T> child)
    {
        return Children.Remove(child);
    }

    /// <summary>Tries to remove this instance from the parent's <see cref="Children"/>.</summary>
    /// <returns>Returns true if successful, false otherwise.</returns>
    public virtual bool TryRemoveOwn()
    {
        // A null Parent in release builds throws here instead of returning false.
        Debug.Assert(Parent is not null);

        return Parent.TryRemoveChild(this);
    }

    private IList<TreeNodeBase<T>>? _children;
}
