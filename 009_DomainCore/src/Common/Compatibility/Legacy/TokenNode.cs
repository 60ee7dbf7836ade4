/*
 * Builds a tree of script-block nodes, where each node knows its parent, its children and a list
 * of name pairs, and makes binding identifiers from that tree. GetBindingID climbs Parent links to
 * the root, counts every node in the whole tree with Flatten and adds a count the caller supplies,
 * so the result changes as nodes are added or removed.
 */
using Domain.Core.Scripting;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domain.Core.Common.Compatibility.Legacy
{
    internal class TokenNode
    {
        public TokenTypes Type { get; }
        public TokenNode Parent { get; }
        public int SectionIndex { get; }

        public TokenNode(TokenTypes type, TokenNode parent, int sectionIndex)
        {
            Type = type;
            Parent = parent;
            SectionIndex = sectionIndex;
            Children = new List<TokenNode>();
            Connections = new List<(string, string)>();
        }

        public ScriptBlock Token { get; set; }

        public IList<(string ea, string eo)> Connections { get; set; }
        public IList<TokenNode> Children { get; set; }

        public void AddChild(TokenNode child)
        {
            Children.Add(child);
        }

        public void RemoveChild(TokenNode child)
        {
            Children.Remove(child);
        }

        private TokenNode GetRootNode()
        {
            TokenNode node = this;
            while (node.Parent != null)
            {
                node = node.Parent;
            }
            return node;
        }

        public string GetBindingID(int triggerNodeCount)
        {
            // Counts the whole tree, not just this node's subtree. For example, a root with two
            // children and triggerNodeCount 2 gives 5, so a Type that prints as X with
            // SectionIndex 1 yields "X_1_5".
            var nodeCount = Flatten(GetRootNode()).Count() + triggerNodeCount;
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", Type, SectionIndex, nodeCount);
        }

        /// <summary>
        /// Yields nodes depth-first in pre-order: the node first, then each child's full subtree in
        /// list order. A null Children list ends the walk at that node.
        /// </summary>
        public static IEnumerable<TokenNode> Flatten(TokenNode node)
        {
            yield return node;

            if (node.Children != null)
            {
                foreach (var child in node.Children.SelectMany(Flatten))
                {
                    yield return child;
                }
            }
        }
    }
}
