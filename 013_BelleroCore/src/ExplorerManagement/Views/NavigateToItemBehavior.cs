/*
 * Brings a TreeView item's container into view whenever the NavigateToItem property is set. The
 * jump runs from the property's coerce callback before the value is stored. The container is found
 * by asking each TreeViewItem already present in the visual tree whether the item is one of its
 * direct children.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using Bellero.UI.Shared.Helpers;

namespace Bellero.Core.ExplorerManagement.Views
{
    public class NavigateToItemBehavior : Behavior<TreeView>
    {
        #region Dependency Properties

        /// <summary>
        /// The third metadata argument is the coerce callback. Navigation therefore happens while
        /// the value is being set, with no property-changed handler involved.
        /// </summary>
        public static readonly DependencyProperty NavigateToItemProperty = DependencyProperty
            .Register("NavigateToItem", typeof(ExplorerItemBase), typeof(NavigateToItemBehavior), 
            new FrameworkPropertyMetadata(null, null, JumpToExplorerItem));

        public static readonly DependencyProperty ExplorerItemViewModelManagerProperty = DependencyProperty
            .Register("ExplorerItemViewModelManager", typeof(ExplorerItemViewModelManagerBase), typeof(NavigateToItemBehavior), 
            new FrameworkPropertyMetadata(null));

        #endregion

        #region Properties

        public ExplorerItemViewModelManagerBase ExplorerItemViewModelManager
        {
            get { return (ExplorerItemViewModelManagerBase)GetValue(ExplorerItemViewModelManagerProperty); }
            set { SetValue(ExplorerItemViewModelManagerProperty, value); }
        }

        public ExplorerItemBase NavigateToItem
        {
            get { return (ExplorerItemBase)GetValue(NavigateToItemProperty); }
            set { SetValue(NavigateToItemProperty, value); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The callback returns baseValue unchanged, so navigating never alters the stored value. A
        /// value that is not an ExplorerItemBase reaches JumpTo as null and is ignored.
        /// </summary>
        private static object JumpToExplorerItem(DependencyObject d, object baseValue)
        {
            (d as NavigateToItemBehavior)?.JumpTo(baseValue as ExplorerItemBase);
            return baseValue;
        }

        private void JumpTo(ExplorerItemBase item)
        {
            if (item == null )
                return;

            // If no container is found, for example because the item sits under a collapsed parent
            // that has generated no children, nothing is scrolled.
            var treeItem = GetTreeViewItem(item);
            treeItem?.BringIntoView(); 

        }

        private TreeViewItem GetTreeViewItem(ExplorerItemBase item)
        {
            var allVisibleTreeNodes = AssociatedObject.FindVisualChildren<TreeViewItem>();
            TreeViewItem treeViewItem = null;
            foreach (var treeNode in allVisibleTreeNodes)
            {
                // ContainerFromItem returns null when item is not among this node's generated
                // children, so the loop stops at the first node that owns it.
                treeViewItem = (TreeViewItem)treeNode.ItemContainerGenerator.ContainerFromItem(item);
                if (treeViewItem != null)
                {
                    break;
                }
            }

            return treeViewItem;
        }
        #endregion

    }
}
