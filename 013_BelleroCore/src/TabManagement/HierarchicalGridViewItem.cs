/*
 * Grid row for a two-level tree: subclasses supply the parent id and whether children exist, Level
 * is 0 without a parent and 1 otherwise, and IsExpanded notifies on change.
 */
using Domain.Core.PropertySystem;
using System;

namespace Bellero.Core.TabManagement
{
    public abstract class HierarchicalGridViewItem<T> : GridViewItem<T>, IHierarchicalGridViewItem where T : PropertyObject
    {
        private bool _isExpanded;

        protected HierarchicalGridViewItem(T propertyObject) : base(propertyObject)
        {
        }

        public new abstract Guid? ParentId { get; }

        public int Level => ParentId == null ? 0 : 1;

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public abstract bool HasItems { get; }
    }
}
