/*
 * Serves as the base for designer elements that hold other elements. Children wraps the base
 * class's child collection in an ElementCollection whose ElementContainer leaves visual-child
 * bookkeeping to the base class and only forwards collection changes to the nearest IElementHost.
 * OnVisualChildrenChanged rejects any visual child that is not an IElement. The drag, positioning
 * and undo/redo members return false or null, or do nothing, and only some of them are virtual for
 * subclasses to override.
 */
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public abstract class ContainerElementBase : ElementBase, IContainerElement
    {
        private ElementCollection _children = null;
        public ElementCollection Children
        {
            get
            {
                this.Dispatcher.VerifyAccess();
                // VerifyAccess throws when called off the element's dispatcher thread, so the
                // wrapper is created lazily, once, on that thread.
                return _children ?? (_children = new ElementCollection(base.Children, new ElementContainer(this)));
            }
        }

        public class ElementContainer : IElementContainer
        {
            private readonly Visual _owner;

            public ElementContainer(Visual owner)
            {
                _owner = owner;
            }
            public void RemoveVisualChild(Visual visual)
            {
                // Base class is responsible for this, do nothing 
            }

            public void AddVisualChild(Visual visual)
            {
                // Base class is responsible for this, do nothing
            }

            public void NotifyHost(ElementCollectionChangedEventArgs e)
            {
                // The search starts at the owning element itself; if no IElementHost is found, the
                // change notification is dropped.
                var host = _owner.FindSelfOrAncestor<IElementHost>();
                host?.NotifyElementsCollectionChanged(e);
            }
        }

        public virtual bool IsGroupObject => false;
        public virtual bool IsElementPositioningAbsolute => true;
        
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (visualAdded is Visual visual && !(visual is IElement))
            {
                // The offending child is detached before throwing, so the rejected visual does not
                // stay in the tree.
                RemoveVisualChild(visual);
                throw new System.InvalidOperationException("Child must be an IElement.");
            }
            
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        public virtual bool SetElementPosition(IElement element, Point position) => false;
        
        public virtual UndoRedoDataCollection PrepareUndoRedoDataForElementDrag(DragInfo dragInfo, System.Collections.Generic.IList<IElement> elements) =>
            null;

        public PreviewDragResult PreviewMoveElementTo(PreviewDragArgs args) => null;

        public virtual PreviewDragResult PreviewMoveElementTo(IElement element, Point position) => null;

        public void BeginDrag()
        {
        }

        public void EndDrag()
        {
        }

        public virtual void MoveElementTo(IElement element, PreviewDragResult previewMoveResult)
        {
        }
        public PreviewDragResult PreviewMoveElementResizeHandleTo(PreviewDragArgs args) => null;

        public void MoveElementResizeHandleTo(IElement element, PreviewDragResult previewMoveResult)
        {
        }

        public virtual void NotifyElementDragStateChange(DraggingState draggingState)
        {
            
        }

        public void ArrangeChild(IElement child)
        {
            // Default implementation - do nothing
        }

        public UndoRedoDataCollection PrepareUndoRedoDataForElementPositionalPropertyChange(System.Collections.Generic.IList<IElement> elements) => 
            null;
    }
}
