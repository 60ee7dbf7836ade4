using System.Collections.Generic;
using Bellero.Shared.Extensions;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     NumericLiteralExpressionNode
    /// </summary>
    internal class NumericLiteralExpressionNode : TerminalNode
    {
        /// <summary>
        ///     NumericLiteralExpressionNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public NumericLiteralExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        {
        }

        /// <summary>
        ///     NumericLiteralExpressionNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public NumericLiteralExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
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
            // Text with no decimal point is treated as an integer and stored as Int64, for example
            // "42" gives 42L.
            if (!Expression.Contains(".")) {
                // The parse result is ignored, so text that fails to parse leaves intValue at its
                // default.
                Expression.TryParseToInt64(out var intValue);

                return new Dictionary<string, object> { { "ConstantValue", intValue } };
            }

            // Text with a point is stored as a double, for example "1.5" gives 1.5.
            Expression.TryParseToDouble(out var dblValue);

            return new Dictionary<string, object> { { "ConstantValue", dblValue } };
        }

        /// <summary>
        ///     ToExpressionString
        /// </summary>
        /// <returns></returns>
        public override string ToExpressionString()
        {
            // The literal text is kept as written, so suffixes or formatting from the source pass
            // through unchanged.
            return Expression;
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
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
