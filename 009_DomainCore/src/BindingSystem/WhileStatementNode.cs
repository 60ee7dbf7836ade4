/*
 * Renders a while loop from two positional children: the condition, then the body. The Lua form
 * emits a "while ... do ... end" block, with the body indented one level deeper than the loop
 * line. The normalized and plain-text forms keep the C# layout, with the condition in parentheses.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     WhileStatementNode
    /// </summary>
    internal class WhileStatementNode : IntermediateNode
    {
        /// <summary>
        ///     WhileStatementNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public WhileStatementNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     WhileStatementNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public WhileStatementNode(IDictionary<string, object> data, IExpressionParser parser)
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
            // Children are read by position. First throws on an empty list, and ElementAt throws
            // ArgumentOutOfRangeException when there are fewer than two children.
            var condition = Children.First().As<ScriptNode>();
            var body = Children.ElementAt(1).As<ScriptNode>();

            // The condition is rendered at level 0 because it sits inline. The body's text goes
            // directly before the closing indentation, so "end" starts its own line only if the
            // body ends with a newline. For example, at tabCount 1 with condition "x", the output
            // is "\twhile x do\n", then the body at tabCount 2, then "\tend\n".
            return ScriptNode.Tabs(tabCount) + "while " + condition.ToLuaString(0) + " do\n" + body.ToLuaString(tabCount + 1) + ScriptNode.Tabs(tabCount) + "end\n";
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            var condition = Children.First().As<ScriptNode>();
            var body = Children.ElementAt(1).As<ScriptNode>();

            // For example, condition "x" and body "{ a(); }" give "while (x) { a(); }".
            return "while (" + condition.ToNormalizedString() + ") " + body.ToNormalizedString();
        }

        /// <summary>
        /// Converts the specified eval node to string.
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            var condition = Children.First().As<ScriptNode>();
            var body = Children.ElementAt(1).As<ScriptNode>();

            // This is the plain-text form, which converts both children through ToString.
            return "while (" + condition + ") " + body;
        }

        #endregion
    }
}
