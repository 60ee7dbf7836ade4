using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     StringLiteralExpressionNode
    /// </summary>
    internal class StringLiteralExpressionNode : TerminalNode
    {
        /// <summary>
        ///     StringLiteralExpressionNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public StringLiteralExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        {
        }

        /// <summary>
        ///     StringLiteralExpressionNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public StringLiteralExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }

        #region IExpressionToken Implementations

        /// <summary>
        /// ToExpressionString
        /// </summary>
        /// <returns></returns>
        public override string ToExpressionString()
        {
            // The stored text still holds its surrounding quotes, so it can be emitted as a
            // literal directly.
            return Expression;
        }

        /// <summary>
        /// Converts the specified node to a lua string
        /// </summary>
        public override string ToLuaString(int tabCount)
        {
            // Emitted to Lua as is; this depends on the stored text also being a valid Lua string
            // literal.
            return Expression;
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        public override string ToNormalizedString()
        {
            // Normalizing leaves the string exactly as written, so its spacing and escapes are
            // kept.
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
