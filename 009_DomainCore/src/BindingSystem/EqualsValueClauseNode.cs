/*
 * Renders the "= value" part of an initializer from its first child. The Lua form has no spaces
 * around "=" and renders the value at tab level 0. The normalized and plain-text forms put one
 * space on each side.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     EqualsValueClauseNode
    /// </summary>
    internal class EqualsValueClauseNode : IntermediateNode
    {
        /// <summary>
        ///     EqualsValueClauseNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public EqualsValueClauseNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     EqualsValueClauseNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public EqualsValueClauseNode(IDictionary<string, object> data, IExpressionParser parser)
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
            // tabCount is ignored because the value is written inline after the declarator name. A
            // value whose Lua text is 20 yields "=20", so VariableDeclaratorNode produces "x=20"
            // and VariableDeclarationNode produces "local x=20".
            return "=" + Children.First().As<ScriptNode>().ToLuaString(0);
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            // The leading space lets the clause follow a name directly, as in "x" + " = 20".
            return " = " + Children.First().As<ScriptNode>().ToNormalizedString();
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            // If As yields null, "?." makes the child text null, and the concatenation gives just
            // " = ".
            return " = " + Children.First().As<ScriptNode>()?.ToString();
        }

        #endregion
    }
}
