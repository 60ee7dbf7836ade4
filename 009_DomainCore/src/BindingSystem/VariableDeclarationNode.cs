/*
 * Renders a variable declaration from two positional children: the first child is the type text
 * and the second is the declarator. The Lua form drops the first child and prefixes the declarator
 * with "local". The normalized and plain-text forms join both children with a single space.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     VariableDeclarationNode
    /// </summary>
    internal class VariableDeclarationNode : IntermediateNode
    {
        /// <summary>
        ///     VariableDeclarationNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public VariableDeclarationNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     VariableDeclarationNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public VariableDeclarationNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }

        #region IExpressionToken Implementations

        /// <summary>
        /// ToLuaString
        /// </summary>
        /// <param name="tabCount"></param>
        /// <returns></returns>
        public override string ToLuaString(int tabCount)
        {
            // Only the child at index 1 is rendered, and children after it are not read. ElementAt
            // throws when there are fewer than two children.
            var last = Children.ElementAt(1).As<ScriptNode>();

            // For example, a declarator whose Lua text is "x=20" becomes "local x=20".
            // LocalDeclarationStatementNode then adds the indentation and the trailing newline.
            return "local " + last.ToLuaString(0);
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            var firstChild = Children.First().As<ScriptNode>();
            var lastChild = Children.ElementAt(1).As<ScriptNode>();

            // For example, "int" and "x = 20" give "int x = 20".
            return firstChild.ToNormalizedString() + " " + lastChild.ToNormalizedString();
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            var firstChild = Children.First().As<ScriptNode>();
            var last = Children.ElementAt(1).As<ScriptNode>();

            // This mirrors the normalized layout, using ToString on both children.
            return firstChild + " " + last;
        }

        #endregion
    }
}
