/*
 * Scrolls a Selector so that a newly selected item comes into view, either after Delay
 * milliseconds or at once when Delay is zero or less. Only the first added item of each
 * SelectionChanged is used. Delayed runs go through one DelayedMethodInvoker per control, kept in
 * a private attached property on that control.
 */
using Bellero.UI.Shared.Helpers;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Bellero.UI.Shared.Behaviors
{
    public class SelectionBringToViewBehavior : Behavior<Selector>
    {
        /// <summary>
        /// Stores the invoker on the control itself, so each control keeps a single invoker across
        /// selections.
        /// </summary>
        private static readonly DependencyProperty DelayedInvokerProperty =
            DependencyProperty.RegisterAttached("DelayedInvoker", typeof(DelayedMethodInvoker), typeof(SelectionBringToViewBehavior));

        public int Delay { get; set; } = 600;

        protected override void OnAttached()
        {
            this.AssociatedObject.SelectionChanged += OnSelectionChanged;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.SelectionChanged -= OnSelectionChanged;
            base.OnDetaching();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null or empty AddedItems, as when a selection is only cleared, gives no item; with
            // several added items only the first is used.
            var item = (e.AddedItems?.Count ?? 0) > 0
                ? e.AddedItems[0]
                : null;

            if (item != null)
            {
                BringToViewCoreDelayed(item);
            }
        }

        private void BringToViewCoreDelayed(object item)
        {
            if (this.Delay <= 0)
            {
                BringToViewCore(item);
                return;
            }

            if (this.AssociatedObject.GetValue(DelayedInvokerProperty) is not DelayedMethodInvoker invoker)
            {
                // The 600 passed here is replaced on the next line by the current Delay on every
                // call.
                invoker = new DelayedMethodInvoker(600, DispatcherPriority.ContextIdle);
                this.AssociatedObject.SetValue(DelayedInvokerProperty, invoker);
            }

            invoker.Delay = this.Delay;
            invoker.InvokeDelayed(() => BringToViewCore(item));
        }

        private void BringToViewCore(object item)
        {
            // If no container has been generated for the item, as with virtualized rows, nothing
            // is scrolled.
            if (this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement element)
            {
                element.BringIntoView();
            }
        }
    }
}
