using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Contains a <see cref="VariableDeclarationNode"/>.
    /// Consider Example:
    ///     int x = 20;
    /// </summary>
    internal class LocalDeclarationStatementNode : IntermediateNode
    {
        /// <summary>
        ///     LocalDeclarationStatementNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public LocalDeclarationStatementNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser, true)
        {
        }

        /// <summary>
        ///     LocalDeclarationStatementNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public LocalDeclarationStatementNode(IDictionary<string, object> data, IExpressionParser parser)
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
            // Indent and line break are added here; the declaration itself is rendered with no
            // indentation.
            return ScriptNode.Tabs(tabCount) + Children.First().As<ScriptNode>().ToLuaString(0) + "\n";
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            // The declaration has no terminator of its own, so ";" is added here.
            return Children.First().As<ScriptNode>().ToNormalizedString() + ";";
        }

        /// <summary>
        ///     ToStringInternal
        /// </summary>
        /// <returns></returns>
        protected override string ToStringInternal()
        {
            return Children.First().As<ScriptNode>()?.ToString() + ";";
        }

        #endregion
    }
}
