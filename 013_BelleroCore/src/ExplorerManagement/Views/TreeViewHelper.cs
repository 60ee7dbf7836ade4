/*
 * Visual-tree helpers that find the TreeViewItem under a clicked element and tell whether the
 * click hit an item's template expander, which ends the search with null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Bellero.Core.ExplorerManagement.Views
{
	public static class TreeViewHelper
	{
		public static bool IsExpanderClicked(object sender)
		{
			return sender is ToggleButton tb && tb.Name == "PART_Expander" &&
				   tb.TemplatedParent is TreeViewItem;
		}

		public static TreeViewItem TraverseTillTreeViewItem(DependencyObject source)
		{
			while (source != null && !IsExpanderClicked(source) && !(source is TreeViewItem))
			{
				source = VisualTreeHelper.GetParent(source);
			}

			return source as TreeViewItem;
		}
	}
}
