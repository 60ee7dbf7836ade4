using System.Collections.Generic;

namespace MELSALIO.Swf.CommonControls.Tree
{
    /// <summary>
    /// One row of a TreeList, wrapping the item in Tag. A node made by the caller (no parent) is a
    /// root: it is never shown itself, and its children are top-level rows.
    /// </summary>
    public class TreeNode
    {
        public TreeNode(TreeList tree, object tag)
        {
            Tree = tree;
            Tag = tag;
        }

        /// <summary>
        /// The wrapped item; row templates bind to its members through Tag.
        /// </summary>
        public object Tag { get; }

        internal TreeList Tree { get; }

        internal TreeNode Parent { get; set; }

        /// <summary>
        /// Null until the tree creates the child nodes.
        /// </summary>
        internal List<TreeNode> Nodes { get; set; }

        internal bool IsExpanded { get; set; }
    }
}
