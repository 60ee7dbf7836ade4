/*
 * Supplies the explorer tree's drag and drop rules by reading each TreeViewItem's DataContext as
 * an ExplorerItemBase and asking that item's Root. The base behavior calls CanDrag while a drag
 * starts, CanDrop on hover and again on drop, and Drop last.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bellero.Core.ExplorerManagement.Views
{
    public class ExplorerTreeViewDragDropBehavior: TreeViewDragDropBehavior
    {
        protected override bool CanDrop(TreeViewItem sourceItem, TreeViewItem targetItem, int dropIndex = -1)
        {
            var sourceExItem = sourceItem?.DataContext as ExplorerItemBase;
            var targetExItem = targetItem?.DataContext as ExplorerItemBase;
            // A drop index of -1 is refused here. The base returns -1 when no TreeViewItem is hit
            // or when the target is not a child of the hit item.
            if (sourceExItem == null || targetExItem?.Root == null || dropIndex == -1)
                return false;

            return targetExItem.Root.CanDrop(sourceExItem, targetExItem);
        }

        protected override bool CanDrag(TreeViewItem treeViewItem)
        {
            var exItem = treeViewItem?.DataContext as ExplorerItemBase;
            // Both the item and its Root must allow the drag; a null Root refuses it.
            return exItem != null && exItem.CanDrag() && exItem.Root != null && exItem.Root.CanDrag(exItem);
        }

        protected override void Drop(TreeViewItem sourceNode, TreeViewItem targetNode, int dropIndex = -1)
        {
            var targetExItem = targetNode?.DataContext as ExplorerItemBase;
            // If either DataContext is not an ExplorerItemBase, the source is passed to Root.Drop
            // as null. A target without a Root does nothing.
            targetExItem?.Root?.Drop(sourceNode?.DataContext as ExplorerItemBase, targetExItem, dropIndex);
        }
    }
}
