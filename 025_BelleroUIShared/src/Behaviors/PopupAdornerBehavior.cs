/*
 * Attaches to a FrameworkElement and shows a PopupAdorner over it while IsOpen is true, hiding it
 * when IsOpen is false. The adorner is created on the first show from the behavior's Placement,
 * Content and ContentTemplate, then reused; later Content and ContentTemplate changes are pushed
 * into it. Visibility is re-checked on attach, on every IsOpen change and on the element's Loaded
 * event, since no adorner layer may be found before the element is loaded. When Timeout is
 * positive, each show asks a DelayedMethodInvoker to set IsOpen back to false.
 */
using Bellero.UI.Shared.Helpers;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Bellero.UI.Shared.Behaviors
{
    public enum PopupAdornerPlacement
    {
        /// <summary>
        /// The only value and, being 0, the default for Placement.
        /// </summary>
        BottomFilled,
    }

    public class PopupAdornerBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Reuses Popup's IsOpen identifier with this type's own change callback.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            Popup.IsOpenProperty.AddOwner(typeof(PopupAdornerBehavior), new FrameworkPropertyMetadata(OnIsOpenChanged));

        public static readonly DependencyProperty ContentProperty =
            ContentPresenter.ContentProperty.AddOwner(typeof(PopupAdornerBehavior), new FrameworkPropertyMetadata(OnContentChanged));

        public static readonly DependencyProperty ContentTemplateProperty =
            ContentPresenter.ContentTemplateProperty.AddOwner(typeof(PopupAdornerBehavior), new FrameworkPropertyMetadata(OnContentTemplateChanged));

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register(nameof(Placement), typeof(PopupAdornerPlacement), typeof(PopupAdornerBehavior), new FrameworkPropertyMetadata(OnPlacementChanged));

        /// <summary>
        /// Defaults to 10 seconds; zero or negative disables the automatic close.
        /// </summary>
        public static readonly DependencyProperty TimeoutProperty =
            DependencyProperty.Register(nameof(Timeout), typeof(TimeSpan), typeof(PopupAdornerBehavior), new FrameworkPropertyMetadata(TimeSpan.FromSeconds(10)));

        /// <summary>
        /// Created once by GetOrCreateAdorner and never reset, so hiding and showing reuse the same
        /// instance.
        /// </summary>
        private PopupAdorner _adorner;
        /// <summary>
        /// Created on the first timed show; its delay is fixed from Timeout at that moment.
        /// </summary>
        private DelayedMethodInvoker _delayedMethodInvoker;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public PopupAdornerPlacement Placement
        {
            get => (PopupAdornerPlacement)GetValue(PlacementProperty);
            set => SetValue(PlacementProperty, value);
        }

        public TimeSpan Timeout
        {
            get => (TimeSpan)GetValue(TimeoutProperty);
            set => SetValue(TimeoutProperty, value);
        }

        protected override void OnAttached()
        {
            // Covers IsOpen already being true when the behavior is attached.
            UpdateAdornerVisibility();
            // Retries once the element is loaded, when an adorner layer can be found.
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
            base.OnAttached();
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAdornerVisibility();
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PopupAdornerBehavior)d).UpdateAdornerVisibility();
        }

        private void UpdateAdornerVisibility()
        {
            // IsOpen can change before attachment, when there is no element to adorn.
            if (this.AssociatedObject is null)
            {
                return;
            }

            if (this.IsOpen)
            {
                this.ShowAdorner();
            }
            else
            {
                this.HideAdorner();
            }
        }

        private void HideAdorner()
        {
            if (this._adorner is null)
            {
                return;
            }

            // The adorner is removed but kept in _adorner for the next show.
            AdornerLayer.GetAdornerLayer(this.AssociatedObject)?.Remove(this._adorner);
        }

        private void ShowAdorner()
        {
            var layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);

            // Without a layer nothing is shown, yet IsOpen stays true; the Loaded handler tries
            // again.
            if (layer is null)
            {
                return;
            }

            var adorner = this.GetOrCreateAdorner();

            // Removing before adding keeps the adorner in the layer once, even when ShowAdorner
            // runs again while it is already open, such as on Loaded after attach.
            layer.Remove(adorner);
            layer.Add(adorner);

            // Fractions count: a 0.5 s Timeout has TotalSeconds 0.5 and still schedules a close.
            if (this.Timeout.TotalSeconds > 0)
            {
                this.HideDelayed();
            }
        }

        private void HideDelayed()
        {
            if (this._delayedMethodInvoker is null)
            {
                // The default 10 s Timeout becomes a delay of 10000 ms.
                this._delayedMethodInvoker = new DelayedMethodInvoker((int)this.Timeout.TotalMilliseconds, DispatcherPriority.ContextIdle);
            }

            // Going through the IsOpen property runs OnIsOpenChanged, which hides the adorner, and
            // lets bindings on IsOpen see the close.
            this._delayedMethodInvoker.InvokeDelayed(() => this.IsOpen = false);
        }

        private PopupAdorner GetOrCreateAdorner()
        {
            // Placement, Content and ContentTemplate are copied only when the adorner is first
            // built.
            return this._adorner ??= new PopupAdorner(this.AssociatedObject)
            {
                Placement = this.Placement,
                Content = this.Content,
                ContentTemplate = this.ContentTemplate,
            };
        }

        /// <summary>
        /// Only asks the existing adorner to arrange again; with no adorner there is nothing to do.
        /// </summary>
        private static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PopupAdornerBehavior)d)._adorner?.InvalidateArrange();
        }

        private static void OnContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = ((PopupAdornerBehavior)d)._adorner;

            // Before the first show there is no adorner; the new value is copied when
            // GetOrCreateAdorner builds it.
            if (adorner is not null)
            {
                adorner.ContentTemplate = e.NewValue as DataTemplate;
            }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = ((PopupAdornerBehavior)d)._adorner;

            if (adorner is not null)
            {
                adorner.Content = e.NewValue;
            }
        }
    }
}
