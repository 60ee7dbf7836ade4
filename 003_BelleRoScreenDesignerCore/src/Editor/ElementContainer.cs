/*
 * Hosts the screen's elements: its visual children are the visuals of the ElementCollection it
 * owns, drawn over the owning ScreenCanvas's ScreenBackground. It accepts drags that carry
 * IDragDropData as copies. It passes collection changes to the owner through IElementHost.
 */
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class ElementContainer : FrameworkElement, IElementContainer
    {
        private readonly ScreenCanvas _owner;

        public ElementCollection Children { get; }

        static ElementContainer()
        {
            AllowDropProperty.OverrideMetadata(typeof(ElementContainer), new FrameworkPropertyMetadata(true));
            // Clipping is off by default, so GetLayoutClip returns null and elements may draw
            // outside the container's bounds.
            ClipToBoundsProperty.OverrideMetadata(typeof(ElementContainer), new FrameworkPropertyMetadata(false));
        }

        public ElementContainer(ScreenCanvas owner)
        {
            _owner = owner ?? throw new System.ArgumentNullException(nameof(owner));
            Children = new ElementCollection(this);
        }

        protected override int VisualChildrenCount => Children.Count;

        /// <summary>
        /// Visual child order follows the order of Children.
        /// </summary>
        protected override Visual GetVisualChild(int index) => Children[index].ToVisual();

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Data without IDragDropData is refused.
            e.Effects = e.Data.GetDataPresent(typeof(IDragDropData)) ? DragDropEffects.Copy : DragDropEffects.None;
            base.OnDragEnter(e);
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (!ClipToBounds) return null;
            return new RectangleGeometry(new Rect(RenderSize));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var renderRect = new Rect(new Point(), RenderSize);
            // Nothing is drawn when either dimension is under 2 units.
            if (renderRect.Width < 2 || renderRect.Height < 2) return;

            DrawScreenBackground(drawingContext, renderRect);
            base.OnRender(drawingContext);
        }

        private void DrawScreenBackground(DrawingContext drawingContext, Rect rect)
        {
            var brush = _owner.ScreenBackground;
            if (brush == null) return;
            drawingContext.DrawRectangle(brush, null, rect);
        }

        void IElementContainer.AddVisualChild(Visual visual)
        {
            AddVisualChild(visual);
        }

        void IElementContainer.RemoveVisualChild(Visual visual)
        {
            // When the removed visual is the owner's root element, the owner's reference is
            // cleared before the visual is detached.
            if ((object) _owner.RootElement == visual) _owner.RootElement = null;
            RemoveVisualChild(visual);
        }

        public void NotifyHost(ElementCollectionChangedEventArgs e)
        {
            ((IElementHost) _owner).NotifyElementsCollectionChanged(e);
        }
    }
}
