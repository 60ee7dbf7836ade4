/*
 * Renders a for loop as normalized or plain text from four positional children: declaration,
 * condition, incrementor and body, in that order. Only these two renderings are defined here. Both
 * build the same layout and differ only in how each child is turned into text.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     ForStatementNode
    /// </summary>
    internal class ForStatementNode : IntermediateNode
    {
        /// <summary>
        ///     ForStatementNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public ForStatementNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     ForStatementNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public ForStatementNode(IDictionary<string, object> data, IExpressionParser parser)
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
            // Children are read by position, so the node depends on exactly this order. First
            // throws InvalidOperationException on an empty list, and ElementAt throws
            // ArgumentOutOfRangeException when there are fewer than four children.
            var declaration = Children.First().As<ScriptNode>();
            var condition = Children.ElementAt(1).As<ScriptNode>();
            var incrementor = Children.ElementAt(2).As<ScriptNode>();
            var part = Children.ElementAt(3).As<ScriptNode>();

            // For example, children normalizing to "int i = 0", "i < 3", "i++" and "{ a(); }" give
            // "for (int i = 0; i < 3; i++) { a(); }".
            return "for (" + declaration.ToNormalizedString() + "; " + condition.ToNormalizedString() + "; " + incrementor.ToNormalizedString() + ") "
                   + part.ToNormalizedString();
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            var declaration = Children.First().As<ScriptNode>();
            var condition = Children.ElementAt(1).As<ScriptNode>();
            var incrementor = Children.ElementAt(2).As<ScriptNode>();
            var part = Children.ElementAt(3).As<ScriptNode>();

            // This uses the same layout, with each child converted through ToString by string
            // concatenation.
            return "for (" + declaration + "; " + condition + "; " + incrementor + ") " + part;
        }

        #endregion
    }
}
