using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     TrueLiteralExpressionNode
    /// </summary>
    internal class TrueLiteralExpressionNode : TerminalNode
    {
        /// <summary>
        /// TrueLiteralExpressionNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public TrueLiteralExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        {
        }

        /// <summary>
        /// TrueLiteralExpressionNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public TrueLiteralExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }
        #region IExpressionToken Implementations

        /// <summary>
        /// GetArrayIndirectSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            // Uses the same dictionary as the direct form, so the two cannot drift apart.
            return GetSourceDictionary();
        }

        /// <summary>
        ///     ToExpressionString
        /// </summary>
        /// <returns></returns>
        public override string ToExpressionString()
        {
            // Fixed lowercase text, whatever Expression holds.
            return "true";
        }

        /// <summary>
        /// Converts the specified node to a lua string
        /// </summary>
        public override string ToLuaString(int tabCount)
        {
            // Lua's true keyword matches C#, so no indentation or translation is needed.
            return "true";
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            // Returns the stored source text, which can differ from the fixed "true" returned by
            // ToExpressionString.
            return Expression;
        }

        /// <summary>
        ///     ToString
        /// </summary>
        public override string ToString()
        {
            return Expression;
        }

        #endregion
    }
}
