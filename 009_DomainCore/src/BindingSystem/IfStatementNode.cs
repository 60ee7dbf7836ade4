/*
 * Renders an if statement as normalized or plain text. The first child is the condition, and every
 * further ScriptNode child is appended after it, each followed by a newline.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     IfStatementNode
    /// </summary>
    internal class IfStatementNode : IntermediateNode
    {
        /// <summary>
        ///     IfStatementNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public IfStatementNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     IfStatementNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public IfStatementNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }

        #region IExpressionToken Implementations

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            var condition = Children.First().As<ScriptNode>();
            // Children after the condition are joined with "\n" after each one, so the result
            // always ends with a newline when any follow. For example, condition "a" and children
            // "b();" and "else c();" give "if (a) b();\nelse c();\n".
            return "if (" + condition.ToNormalizedString() + ") " + Children.OfType<ScriptNode>().Skip(1).Aggregate(string.Empty, (acc, x) => acc += (x.ToNormalizedString()) + "\n");
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            var condition = Children.First().As<ScriptNode>();
            // This uses the same layout, with each child's ToString in place of
            // ToNormalizedString.
            return "if (" + condition + ") " + Children.OfType<ScriptNode>().Skip(1).Aggregate(string.Empty, (acc, x) => acc += x + "\n");
        }

        #endregion
    }
}
