/*
 * An adorner that shows one ContentPresenter over its adorned element. The property-changed
 * callbacks copy Content and ContentTemplate into that presenter. The arrange pass places the
 * presenter by Placement: stretched across the bottom edge for BottomFilled, or at its desired
 * size in the top-left corner for any other value. The adorner also handles the Close command from
 * its content. If a PopupAdornerBehavior is attached to the adorned element, it closes by clearing
 * that behavior's IsOpen; otherwise it removes itself from the adorner layer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace Bellero.UI.Shared.Behaviors
{
    public class PopupAdorner : Adorner
    {
        public static readonly DependencyProperty ContentProperty =
            ContentPresenter.ContentProperty.AddOwner(typeof(PopupAdorner), new FrameworkPropertyMetadata(OnContentChanged));

        public static readonly DependencyProperty ContentTemplateProperty =
            ContentPresenter.ContentTemplateProperty.AddOwner(typeof(PopupAdorner), new FrameworkPropertyMetadata(OnContentTemplateChanged));

        /// <summary>
        /// Shares the behavior's Placement property identifier, so the behavior and the adorner use
        /// one property and one value type.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty = PopupAdornerBehavior.PlacementProperty.AddOwner(typeof(PopupAdorner));

        /// <summary>
        /// The only child of the adorner; the Content and ContentTemplate callbacks write into it.
        /// </summary>
        private readonly ContentPresenter _contentPresenter;

        public object Content
        {
            get => this.GetValue(ContentProperty);
            set => this.SetValue(ContentProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)this.GetValue(ContentTemplateProperty);
            set => this.SetValue(ContentTemplateProperty, value);
        }

        public PopupAdornerPlacement Placement
        {
            get => (PopupAdornerPlacement)this.GetValue(PlacementProperty);
            set => this.SetValue(PlacementProperty, value);
        }

        /// <summary>
        /// Must match GetVisualChild, which serves index 0 only.
        /// </summary>
        protected override int VisualChildrenCount => 1;

        public PopupAdorner(FrameworkElement adornedElement)
            : base(adornedElement)
        {
            this._contentPresenter = new ContentPresenter();
            // Registered as a visual child so it is measured, arranged and rendered with the
            // adorner.
            this.AddVisualChild(this._contentPresenter);
            this.AddLogicalChild(this._contentPresenter);

            // A Close command raised from inside the popup content routes up to this binding.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.Close));
        }

        private void Close(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the first PopupAdornerBehavior attached to the adorned element is used.
            var behavior = Interaction.GetBehaviors(this.AdornedElement)
                .OfType<PopupAdornerBehavior>()
                .FirstOrDefault();

            if (behavior is not null)
            {
                // Closing through the behavior keeps its IsOpen in step, and its callback removes
                // this adorner, so returning here avoids a second removal.
                behavior.IsOpen = false;
                return;
            }

            // Fallback when no behavior owns this adorner; if no layer is found there is nothing
            // to remove.
            AdornerLayer.GetAdornerLayer(this.AdornedElement)?.Remove(this);
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PopupAdorner)d)._contentPresenter.Content = e.NewValue;
        }

        /// <summary>
        /// A value that is not a DataTemplate clears the presenter's template.
        /// </summary>
        private static void OnContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PopupAdorner)d)._contentPresenter.ContentTemplate = e.NewValue as DataTemplate;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return this._contentPresenter;
            }

            // Any index other than 0 is out of range because there is exactly one child.
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Example: finalSize 400x300 and a presenter wanting 400x50 gives, for BottomFilled,
            // the rect (0, 250, 400, 50).
            var placement = this.Placement switch
            {
                PopupAdornerPlacement.BottomFilled => this.GetBottomFilledPlacementRect(finalSize),
                _ => new Rect(default, this._contentPresenter.DesiredSize),
            };

            this._contentPresenter.Arrange(placement);

            // The adorner itself takes the whole final size, whatever rect the presenter got.
            return finalSize;
        }

        private Rect GetBottomFilledPlacementRect(Size finalSize)
        {
            // The presenter keeps its desired height, is widened to the full width, and is pushed
            // down so its bottom meets the bottom edge.
            return new(new Point(0, finalSize.Height - this._contentPresenter.DesiredSize.Height), new Size(finalSize.Width, this._contentPresenter.DesiredSize.Height));
        }
    }
}
