/*
 * Wraps a statement made of one expression and delegates all its work to its first child. Source
 * dictionaries pass through unchanged, so the statement adds nothing of its own for dictionary
 * consumers. The text renderings add statement-level decoration: indentation and a newline in Lua,
 * and a trailing semicolon in the normalized and plain-text forms.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents an ExpressionStatementSyntax. Contains 1 <see cref="InvocationExpressionNode"/>
    /// </summary>
    internal class ExpressionStatementNode : IntermediateNode
    {
        /// <summary>
        ///     ExpressionStatement
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public ExpressionStatementNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     ExpressionStatementNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public ExpressionStatementNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }

        #region IExpressionToken Implementations

        /// <summary>
        ///     GetSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetSourceDictionary()
        {
            // The child's dictionary is returned without wrapping, so a BlockNode's "Operations"
            // entries hold the expressions' dictionaries directly.
            return Children.First().As<ScriptNode>().GetSourceDictionary();
        }

        /// <summary>
        /// GetArrayIndirectSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            // This is the same pass-through for the array-indirect form. First throws when there
            // are no children.
            return Children.First().As<ScriptNode>().GetArrayIndirectSourceDictionary();
        }

        /// <summary>
        ///     ToLuaString
        /// </summary>
        /// <param name="tabCount"></param>
        /// <returns></returns>
        public override string ToLuaString(int tabCount)
        {
            // The child gets the same tabCount the line is indented by. With tabCount 2, the line
            // starts with two tabs and ends with "\n", so consecutive statements in a block land
            // on separate lines.
            return ScriptNode.Tabs(tabCount) + Children.First().As<ScriptNode>().ToLuaString(tabCount) + "\n";
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            // For example, a child that normalizes to "Do(1)" becomes "Do(1);".
            return Children.First().As<ScriptNode>().ToNormalizedString() + ";";
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            // If As yields null, the result is just ";".
            return Children.First().As<ScriptNode>()?.ToString() + ";";
        }

        #endregion
    }
}
