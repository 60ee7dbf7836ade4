using System;
using System.Collections.Generic;
using System.Globalization;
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
                // Hex and suffixed integers give their value (for example "0x1F" or "10L"), other
                // text is read as a double (for example "1e5"), and text that parses as neither is
                // rejected.
                var digits = Expression.TrimEnd('u', 'U', 'l', 'L');
                var isHex = digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
                if (!(isHex ? long.TryParse(digits.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var intValue)
                            : digits.TryParseToInt64(out intValue))) {
                    if (double.TryParse(Expression, NumberStyles.Float, CultureInfo.InvariantCulture, out var expValue))
                        return new Dictionary<string, object> { { "ConstantValue", expValue } };

                    throw new FormatException("Unsupported numeric literal: " + Expression);
                }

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
