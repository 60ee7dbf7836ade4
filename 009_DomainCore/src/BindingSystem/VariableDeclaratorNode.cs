/*
 * Renders one declared variable: its name, followed by the first child's text when a child exists.
 * The name is read once, either from the syntax node's first token or from the "LocalVariableName"
 * entry when the node is rebuilt from a dictionary. GetSaveDictionaryInternal writes the name back
 * under that same key, so a save followed by a reload keeps it. Without a child, every rendering
 * is just the name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     VariableDeclaratorNode
    /// </summary>
    internal class VariableDeclaratorNode : IntermediateNode
    {
        /// <summary>
        ///     Local variable name.
        /// </summary>
        private readonly string _localVarName = null;

        /// <summary>
        ///     VariableDeclaratorNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public VariableDeclaratorNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
            // In a Roslyn declarator, the first child token is the identifier. FirstOrDefault
            // yields a default token when there are no tokens.
            var tempLocalVarName = node.ChildTokens().FirstOrDefault();
            // The name is stored as text, so rendering no longer needs the syntax node.
            _localVarName = tempLocalVarName.ToString();
        }

        /// <summary>
        ///     VariableDeclaratorNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public VariableDeclaratorNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
            // Without this key, the name stays null. The renderings then yield only the child
            // text, because concatenating null adds nothing.
            if (data.TryGetValue("LocalVariableName", out var rawLocalVarName)) {
                // A key that is present but holds a null value makes this ToString call throw
                // NullReferenceException.
                _localVarName = rawLocalVarName.ToString();
            }
        }

        #region IExpressionToken Implementations

        /// <summary>
        /// ToLuaString
        /// </summary>
        /// <param name="tabCount"></param>
        /// <returns></returns>
        public override string ToLuaString(int tabCount)
        {
            // Only the first child is read, and it supplies the text that follows the name.
            var node = Children.FirstOrDefault();
            var varValue = string.Empty;

            if (node != null) {
                // The child is rendered at tab level 0 and appended with no space. With
                // EqualsValueClauseNode's "=20" output, this gives "x=20".
                varValue = node.As<ScriptNode>().ToLuaString(0);
            }

            return _localVarName + varValue;
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            var node = Children.FirstOrDefault();
            var varValue = string.Empty;

            if (node != null) {
                // The normalized form inserts a space between the name and the child's text, which
                // the Lua form does not.
                varValue = " " + node.As<ScriptNode>().ToNormalizedString();
            }

            return _localVarName + varValue;
        }

        /// <summary>
        /// GetSaveDictionaryInternal
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override IDictionary<string, object> GetSaveDictionaryInternal(IDictionary<string, object> data)
        {
            // The base call's return value is not used. This method adds its key to data and
            // returns data itself.
            base.GetSaveDictionaryInternal(data);
            // This key must match the one the dictionary constructor reads, or the name is lost on
            // reload.
            data["LocalVariableName"] = _localVarName;
            return data;
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            var node = Children.FirstOrDefault();
            var varValue = string.Empty;

            if (node != null) {
                // If As yields null, "?." makes the child text empty, which leaves the name
                // followed by a single space.
                varValue = " " + node.As<ScriptNode>()?.ToString();
            }

            return _localVarName + varValue;
        }
        #endregion
    }
}
