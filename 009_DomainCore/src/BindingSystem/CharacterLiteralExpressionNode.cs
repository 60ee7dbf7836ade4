using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     CharacterLiteralExpressionNode
    /// </summary>
    internal class CharacterLiteralExpressionNode : TerminalNode
    {
        /// <summary>
        ///     CharacterLiteralExpressionNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public CharacterLiteralExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        {
        }

        /// <summary>
        ///     CharacterLiteralExpressionNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public CharacterLiteralExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
        }

        /// <summary>
        /// ToExpressionString
        /// </summary>
        /// <returns></returns>
        public override string ToExpressionString()
        {
            // Returns the stored text unchanged, so any quotes the literal had in the source stay
            // in the output.
            return Expression;
        }

        /// <summary>
        ///     ToString
        /// </summary>
        public override string ToString()
        {
            return Expression;
        }

        /// <summary>
        ///     TrimStringLiteral
        /// </summary>
        /// <param name="expressionSourceDictionary"></param>
        public static void TrimStringLiteral(ref IDictionary<string, object> expressionSourceDictionary)
        {
            // extract constant value and trims out quotation marks.
            var constantValue = expressionSourceDictionary["ConstantValue"].ToString();
            // Strips double quotes only at the two ends of the value; a quote inside the value is
            // kept.
            if (constantValue.Contains("\"")) {
                constantValue = constantValue.Trim('"');
            }

            // Strips single quotes only at the two ends of the value, so a char literal such as
            // 'a' becomes a.
            if (constantValue.Contains("'")) {
                constantValue = constantValue.Trim('\'');
            }

            // Writes the trimmed value back under the same key; this is why the dictionary is
            // passed by ref.
            expressionSourceDictionary["ConstantValue"] = constantValue;
        }
    }
}
