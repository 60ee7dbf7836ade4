/*
 * Brings a TreeView item into view even when it is nested inside collapsed parents. It searches
 * generated containers depth first and expands each intermediate node that the caller's predicate
 * accepts. The abstract behavior does this on every SelectedItemChanged with a predicate that
 * accepts every node. The static BringToView lets other code run the same search with its own
 * predicate and delay. Delayed runs share one DelayedMethodInvoker stored on the tree in a private
 * attached property.
 */
using Bellero.UI.Shared.Helpers;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Bellero.UI.Shared.Behaviors
{
    public abstract class TreeViewSelectionExpansionBehavior : Behavior<TreeView>
    {
        /// <summary>
        /// Holds the invoker on the tree control, so repeated calls for the same tree reuse it.
        /// </summary>
        private static readonly DependencyProperty DelayedInvokerProperty =
            DependencyProperty.RegisterAttached("DelayedInvoker", typeof(DelayedMethodInvoker), typeof(TreeViewSelectionExpansionBehavior));

        public int Delay { get; set; } = 600;

        protected override void OnAttached()
        {
            this.AssociatedObject.SelectedItemChanged += OnSelectedItemChanged;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.SelectedItemChanged -= OnSelectedItemChanged;
            base.OnDetaching();
        }

        protected virtual void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(sender is TreeView tree))
            {
                return;
            }

            // Accepting every node means every generated child is expanded while the search runs.
            BringToViewCoreDelayed(tree, e.NewValue, _ => true, this.Delay);
        }

        public static Task BringToView(TreeView treeView, object item, Func<TreeViewItem, bool> isIntermediateParentNode, int delay = 600)
        {
            if (treeView is null)
            {
                throw new ArgumentNullException(nameof(treeView));
            }

            // A null item needs no search, so an already completed Task is returned.
            return item != null ? BringToViewCoreDelayed(treeView, item, isIntermediateParentNode, delay) : Task.CompletedTask;
        }

        protected static Task BringToViewCoreDelayed(ItemsControl parent, object item, Func<TreeViewItem, bool> isIntermediateParentNode, int delay)
        {
            if (delay <= 0)
            {
                BringToViewCore(parent, item, isIntermediateParentNode);
                return Task.CompletedTask;
            }

            if (!(parent.GetValue(DelayedInvokerProperty) is DelayedMethodInvoker invoker))
            {
                // The 600 given here is replaced by the requested delay on the next line.
                invoker = new DelayedMethodInvoker(600, DispatcherPriority.ContextIdle);
                parent.SetValue(DelayedInvokerProperty, invoker);
            }

            invoker.Delay = delay;
            // The returned Task comes from the invoker; immediate runs instead return a completed
            // Task.
            return invoker.InvokeDelayed(() => BringToViewCore(parent, item, isIntermediateParentNode));
        }

        /// <summary>
        /// Returns true once the item's container is found and scrolled to. Example: for an item
        /// under A, then B, it expands A, finds no container, expands B, and finds it there.
        /// </summary>
        private static bool BringToViewCore(ItemsControl parent, object item, Func<TreeViewItem, bool> isIntermediateParentNode)
        {
            if (item is null)
            {
                return false;
            }

            // The item is a direct child of this node and already has a container.
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeNode)
            {
                BringTreeViewItemInToView(treeNode);
                return true;
            }

            foreach (var child in EnumerateChildren(parent))
            {
                if (!isIntermediateParentNode(child))
                {
                    continue;
                }

                // Expansion is not undone, so branches searched without success stay expanded.
                child.IsExpanded = true;
                // Forces a layout pass so the child's item containers exist before the recursive
                // lookup.
                child.UpdateLayout();

                if (BringToViewCore(child, item, isIntermediateParentNode))
                {
                    return true;
                }
            }

            return false;
        }

        private static void BringTreeViewItemInToView(TreeViewItem childTreeNode)
        {
            // Scrolling to the header afterwards targets the node's own row rather than the whole
            // expanded subtree.
            childTreeNode.BringIntoView();

            var headerElement = GetHeaderElement(childTreeNode);

            if (headerElement != null)
            {
                headerElement.BringIntoView();
            }
            else
            {
                // With no header found, as when the template is not applied yet, the scroll is
                // retried at Loaded priority.
                childTreeNode.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => GetHeaderElement(childTreeNode)?.BringIntoView()));
            }
        }

        private static FrameworkElement GetHeaderElement(TreeViewItem childTreeNode)
        {
            return childTreeNode.Template?.FindName("PART_HeaderText", childTreeNode) as FrameworkElement;
        }

        private static IEnumerable<TreeViewItem> EnumerateChildren(ItemsControl parent)
        {
            // Only items that already have a TreeViewItem container are searched; others are
            // skipped.
            return from object item in parent.Items
                   let container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem
                   where container != null
                   select container;
        }
    }
}
