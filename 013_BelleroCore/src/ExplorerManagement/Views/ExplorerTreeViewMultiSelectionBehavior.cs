/*
 * Fits the generic multi-selection behavior to explorer items. The manager bound through
 * ExplorerItemViewModelManager decides whether each item may be selected, and multi-selection
 * notices are forwarded to it. Ctrl+A selects every selectable sibling of the first selected item
 * and then sends that notice. The manager must be bound before any click or key reaches the
 * behavior, because CanSelect and OnMultipleItemSelected call it directly.
 */
using Bellero.Shared.Extensions;
using System.Windows;
using System.Windows.Input;

namespace Bellero.Core.ExplorerManagement.Views
{
    public class ExplorerTreeViewMultiSelectionBehavior : TreeViewMultiSelectionBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty ExplorerItemViewModelManagerProperty = DependencyProperty.Register(
            "ExplorerItemViewModelManager", typeof(ExplorerItemViewModelManagerBase), typeof(ExplorerTreeViewMultiSelectionBehavior), new FrameworkPropertyMetadata(null));

        public ExplorerItemViewModelManagerBase ExplorerItemViewModelManager
        {
            get { return (ExplorerItemViewModelManagerBase)GetValue(ExplorerItemViewModelManagerProperty); }
            set { SetValue(ExplorerItemViewModelManagerProperty, value); }
        }

        #endregion

        #region Protected Methods

        protected override bool CanSelect(System.Windows.Controls.TreeViewItem treeViewItem, bool isMultiSelectMode)
        {
            var item = treeViewItem?.DataContext as ExplorerItemBase;
            if (item == null)
                return false;
            // Items that are not explorer items are never selectable. The base passes
            // isMultiSelectMode as false for plain clicks and as true for Ctrl and Shift clicks.
            return ExplorerItemViewModelManager.CanSelect(item, isMultiSelectMode);
        }

        protected override void OnTreeViewItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
                return;

            var treeView = sender as System.Windows.Controls.TreeView;
            if (treeView != null && Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                // Only the first SelectedItems entry decides which sibling group Ctrl+A covers. An
                // empty or unbound list makes the key do nothing.
                var selectedItems = GetSelectedItems(treeView);
                if (selectedItems?.Count > 0)
                {
                    if (selectedItems[0] is ExplorerItemBase exItem)
                    {
                        // The parent is either another explorer item or the view model root, and
                        // the two branches do the same work on each one's Children. A parent of
                        // any other type selects nothing, but the notice below is still sent.
                        if (exItem.Parent is ExplorerItemBase parentAsExplorerItem)
                        {
                            parentAsExplorerItem.Children.ForEach(item => 
                            {
                                // IsSelected is set on the data items themselves, and nothing is
                                // deselected first, so selections already made elsewhere are kept.
                                if (ExplorerItemViewModelManager.CanSelect(item, true))
                                    item.IsSelected = true;
                            });
                        }
                        else if (exItem.Parent is ExplorerItemViewModelBase parentAsExplorerViewModelBase)
                        {
                            parentAsExplorerViewModelBase.Children.ForEach(item => 
                            {
                                if (ExplorerItemViewModelManager.CanSelect(item, true))
                                    item.IsSelected = true;
                            });
                        }
                        OnMultipleItemSelected();
                    }
                }
            }
        }

        /// <summary>
        /// Reached after Ctrl and Shift clicks in the base behavior and after Ctrl+A above.
        /// </summary>
        protected override void OnMultipleItemSelected()
        {
            ExplorerItemViewModelManager.OnMultipleItemSelected();
        }

        #endregion
    }
}
