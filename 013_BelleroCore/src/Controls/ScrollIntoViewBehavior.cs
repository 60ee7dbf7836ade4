/*
 * Keeps the most recently added item of a list box in view. It listens to the list box's item
 * collection, and on each Add takes the last new item and asks the list box to scroll to it. The
 * scroll runs through a delayed invoker built with the value 600 and context-idle priority instead
 * of inside the change notification.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Bellero.UI.Shared.Helpers;
using Caliburn.Micro;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core.Controls
{
    public class ScrollIntoViewBehavior : Behavior<ListBox>
    {
        readonly DelayedMethodInvoker _delayedMethodInvoker = new DelayedMethodInvoker(600, DispatcherPriority.ContextIdle);

        protected override void OnAttached()
        {
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged += OnListBox_CollectionChanged;
        }

        protected override void OnDetaching()
        {
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged -= OnListBox_CollectionChanged;
        }

        private void OnListBox_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var listBox = AssociatedObject;

            // Removes, resets, moves and replaces are ignored, as is an Add that carries no items.
            if (NotifyCollectionChangedAction.Add != e.Action || e.NewItems is null || e.NewItems.Count < 1)
                return;

            // When several items arrive in one notification, only the last of them is scrolled to.
            object itemToSelect = e.NewItems[e.NewItems.Count - 1];

            _delayedMethodInvoker.InvokeDelayed(() => listBox.ScrollIntoView(itemToSelect));
        }
    }
}
