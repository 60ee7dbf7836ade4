/*
 * Base for editor items that hold child items. It owns a child collection created with this item
 * as its owner, reports expandability from the child count, and passes collection change notices
 * to a virtual hook that does nothing by default.
 */
using System;
using System.Collections.Specialized;

namespace Bellero.Core.PropertyInspector
{
    public abstract class PropertyEditorItemWithChildren : PropertyEditorItem
    {
        protected PropertyEditorItemWithChildren(PropertyEditorItemContext editorContext) : base(editorContext)
        {
            Children = new PropertyEditorItemCollection(this);
        }

        public PropertyEditorItemCollection Children { get; }

        /// <summary>
        /// An item with no children shows no expander.
        /// </summary>
        public override bool CanExpand => Children.Count > 0;

        public void NotifyChildrenChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The arguments are checked here, so subclasses overriding the hook can rely on a
            // non-null value.
            OnChildrenCollectionChanged(e);
        }

        protected virtual void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        }
    }
}
