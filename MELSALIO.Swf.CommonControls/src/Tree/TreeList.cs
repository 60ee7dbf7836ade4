using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;

namespace MELSALIO.Swf.CommonControls.Tree
{
    /// <summary>
    /// A list view showing a tree as rows: each expanded node's children follow it. The children of
    /// a newly created root go in at the top, above the rows already there.
    /// </summary>
    public class TreeList : ListView
    {
        public TreeList()
        {
            Rows = new ObservableCollection<TreeNode>();
            ItemsSource = Rows;
        }

        /// <summary>
        /// The shown rows in display order.
        /// </summary>
        public ObservableCollection<TreeNode> Rows { get; }

        /// <summary>
        /// Makes the nodes of the item's children, once per node, and follows later additions to
        /// them. A root counts as expanded, so its children are shown at once.
        /// </summary>
        public void CreateChildrenNodes(TreeNode node)
        {
            if (node.Nodes != null)
            {
                return;
            }

            node.Nodes = new List<TreeNode>();
            if (node.Parent == null)
            {
                node.IsExpanded = true;
            }

            if (node.Tag is ITreeModel model)
            {
                foreach (var child in model.Children)
                {
                    AddNode(node, child, node.Nodes.Count);
                }

                model.Children.CollectionChanged += (sender, e) => OnChildrenChanged(node, e);
            }
        }

        /// <summary>
        /// Expanding opens the node and all nodes beneath it; collapsing hides its descendants.
        /// </summary>
        public void SetIsExpanded(TreeNode node, bool value = true)
        {
            CreateChildrenNodes(node);
            if (value)
            {
                if (!node.IsExpanded)
                {
                    node.IsExpanded = true;
                    if (IsShown(node))
                    {
                        foreach (var child in node.Nodes)
                        {
                            InsertRow(child);
                        }
                    }
                }

                foreach (var child in node.Nodes.ToList())
                {
                    SetIsExpanded(child, true);
                }
            }
            else if (node.IsExpanded && node.Parent != null)
            {
                foreach (var child in node.Nodes)
                {
                    RemoveRow(child);
                }
                node.IsExpanded = false;
            }
        }

        private void OnChildrenChanged(TreeNode node, NotifyCollectionChangedEventArgs e)
        {
            // The callers only add children after the nodes exist.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var index = e.NewStartingIndex;
                foreach (var item in e.NewItems)
                {
                    AddNode(node, item, index++);
                }
            }
        }

        private void AddNode(TreeNode parent, object item, int index)
        {
            var child = new TreeNode(parent.Tree, item) { Parent = parent };
            parent.Nodes.Insert(index, child);
            if (parent.IsExpanded && IsShown(parent))
            {
                InsertRow(child);
            }
        }

        /// <summary>
        /// A root is shown through its children; any other node when it is a row.
        /// </summary>
        private bool IsShown(TreeNode node)
        {
            return node.Parent == null || Rows.Contains(node);
        }

        private void InsertRow(TreeNode node)
        {
            var parent = node.Parent;
            var index = parent.Parent == null ? 0 : Rows.IndexOf(parent) + 1;
            foreach (var sibling in parent.Nodes.TakeWhile(n => n != node))
            {
                index += CountRows(sibling);
            }

            Rows.Insert(index, node);
            if (node.IsExpanded && node.Nodes != null)
            {
                foreach (var child in node.Nodes)
                {
                    InsertRow(child);
                }
            }
        }

        private void RemoveRow(TreeNode node)
        {
            if (node.IsExpanded && node.Nodes != null)
            {
                foreach (var child in node.Nodes)
                {
                    RemoveRow(child);
                }
            }
            Rows.Remove(node);
        }

        /// <summary>
        /// The node's own row plus the rows of its shown descendants.
        /// </summary>
        private int CountRows(TreeNode node)
        {
            var count = Rows.Contains(node) ? 1 : 0;
            if (node.IsExpanded && node.Nodes != null)
            {
                count += node.Nodes.Sum(CountRows);
            }
            return count;
        }
    }
}
