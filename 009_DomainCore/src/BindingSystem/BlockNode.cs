/*
 * Renders a block of statements as Lua, normalized text and plain text, and exposes the
 * statements' source dictionaries under one "Operations" key. Each rendering walks Children in
 * order and joins each child's own rendering, so the block adds only the wrapper around them. The
 * Lua form wraps the children in a SequentialAction table whose fn returns them, and it passes its
 * own tabCount to every child.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     BlockNode
    /// </summary>
    internal class BlockNode : IntermediateNode
    {
        /// <summary>
        ///     BlockNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public BlockNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, false)
        {
        }

        /// <summary>
        ///     BlockNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public BlockNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }

        #region IExpressionToken Implementations

        /// <summary>
        /// GetSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetSourceDictionary()
        {
            // Only children that are ScriptNode instances are included. The array keeps child
            // order, and an empty block still has the "Operations" key, holding an empty array.
            return new Dictionary<string, object> { { "Operations", Children.OfType<ScriptNode>().Select(x => x.GetSourceDictionary()).ToArray() } };
        }

        /// <summary>
        /// GetArrayIndirectSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            // This has the same shape as GetSourceDictionary, but each child contributes its
            // array-indirect dictionary, so consumers read "Operations" the same way in both
            // forms.
            return new Dictionary<string, object> { { "Operations", Children.OfType<ScriptNode>().Select(x => x.GetArrayIndirectSourceDictionary()).ToArray() } };
        }

        /// <summary>
        /// ToLuaString
        /// </summary>
        /// <param name="tabCount"></param>
        /// <returns></returns>
        public override string ToLuaString(int tabCount)
        {
            var sb = new StringBuilder();
            sb.Append(ScriptNode.Tabs(tabCount));
            // The children's Lua text is appended between this opening and the closing "} end },"
            // below.
            sb.Append("SequentialAction { fn = function() return { \n");

            foreach (var child in Children) {
                // Each child is rendered with the block's own tabCount. Unlike the body in
                // WhileStatementNode, no extra indent level is added here.
                sb.Append(child.As<ScriptNode>().ToLuaString(tabCount));
            }

            sb.Append(ScriptNode.Tabs(tabCount));
            // The comma after the closing brace separates this SequentialAction from whatever
            // follows it in an enclosing Lua table.
            sb.Append("} end },\n");
            return sb.ToString();
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            // Children are joined with no separator of their own. For example, two
            // ExpressionStatementNode children whose expressions render as a() and b() give "{
            // a();b(); }", because each statement supplies its own semicolon.
            return "{ " + GetBlockNormalizedStringInside() + " }";
        }

        /// <summary>
        /// ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            // This is the plain-text counterpart, which takes children through ToString rather
            // than ToNormalizedString.
            return "{ " + GetBlockStringInside() + " }";
        }

        private string GetBlockNormalizedStringInside()
        {
            var sb = new StringBuilder();

            foreach (var child in Children) {
                sb.Append(child.As<ScriptNode>().ToNormalizedString());
            }

            return sb.ToString();
        }

        private string GetBlockStringInside()
        {
            var sb = new StringBuilder();

            foreach (var child in Children) {
                // Appending the node object goes through its ToString, which yields the plain-text
                // form.
                sb.Append(child.As<ScriptNode>());
            }

            return sb.ToString();
        }

        #endregion
    }
}
