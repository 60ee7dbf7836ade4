/*
 * Renders an else clause from its first child, the statement or block that follows else. In Lua it
 * is a keyed field written one tab level below the caller's tabCount. The key is OnFail when the
 * parent's first ScriptNode child is an invocation whose text begins with "Success(", and Else
 * otherwise. Source dictionaries are forwarded from the first ScriptNode child, or are empty when
 * there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     ElseClauseNode
    /// </summary>
    internal class ElseClauseNode : IntermediateNode
    {
        /// <summary>
        ///     ElseClauseNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public ElseClauseNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     ElseClauseNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public ElseClauseNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }

        #region IExpressionToken Implementations

        /// <summary>
        ///     ToLuaString
        /// </summary>
        /// <param name="tabCount"></param>
        /// <returns></returns>
        public override string ToLuaString(int tabCount)
        {
            // Only the first child is rendered, and First throws InvalidOperationException when
            // there are no children.
            var child = Children.First().As<ScriptNode>();

            // is the parent's first child node an async action.
            var castResult = Parent.As<ScriptNode>().Children.OfType<ScriptNode>().First();
            // For an IfStatementNode parent, this first ScriptNode child is the condition, so the
            // key depends on what the if tested.
            if (IsAsyncAction(castResult)) {
                // Tabs(tabCount - 1) places the key one level left of the child's text. A tabCount
                // of 0 passes -1 to Enumerable.Repeat, which throws ArgumentOutOfRangeException.
                return ScriptNode.Tabs(tabCount - 1) + "OnFail = " + child.ToLuaString(tabCount);
            }

            return ScriptNode.Tabs(tabCount - 1) + "Else = " + child.ToLuaString(tabCount);
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            var child = Children.First().As<ScriptNode>();
            // For example, a child that normalizes to "{ x(); }" gives "else { x(); }".
            return "else " + child.ToNormalizedString();
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            var child = Children.First().As<ScriptNode>();
            return "else " + child;
        }

        /// <summary>
        /// IsAsyncAction
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static bool IsAsyncAction(ScriptNode node)
        {
            // Only invocation nodes can count as async actions. Any other node type, and null,
            // return false.
            if (!(node is InvocationExpressionNode castResult)) {
                return false;
            }

            // For example, "success(a)" matches because case is ignored. "IsSuccess(a)" does not
            // match, because the prefix must start the text.
            return castResult.ToString().StartsWith("Success(", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// GetSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetSourceDictionary()
        {
            // The null-conditional chain returns an empty dictionary when Children is null, when
            // it holds no ScriptNode, or when the child returns null.
            return Children?.OfType<ScriptNode>()?.FirstOrDefault()?.GetSourceDictionary() ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// GetArrayIndirectSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            return Children?.OfType<ScriptNode>()?.FirstOrDefault()?.GetArrayIndirectSourceDictionary() ?? new Dictionary<string, object>();
        }
        #endregion
    }
}
