using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     FalseLiteralExpressionNode
    /// </summary>
    internal class FalseLiteralExpressionNode : TerminalNode
    {
        /// <summary>
        /// FalseLiteralExpressionNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        public FalseLiteralExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        {
        }

        /// <summary>
        /// FalseLiteralExpressionNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        public FalseLiteralExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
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
            // Stores the boolean false, not the text, so readers of this dictionary get a typed
            // value.
            return new Dictionary<string, object> {{"ConstantValue", false}};
        }

        /// <summary>
        /// GetArrayIndirectSourceDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            // Same value as the source dictionary; the false literal has no separate indirect
            // form.
            return new Dictionary<string, object> { { "ConstantValue", false } };
        }

        /// <summary>
        ///     ToExpressionString
        /// </summary>
        /// <returns></returns>
        public override string ToExpressionString()
        {
            // Fixed lowercase text, since C# and Lua both spell the literal the same way.
            return "false";
        }

        /// <summary>
        /// Converts the specified @this node to a lua string
        /// </summary>
        public override string ToLuaString(int tabCount)
        {
            // Lua's false keyword matches C#, so no translation or indentation is needed for a
            // leaf value.
            return "false";
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public override string ToNormalizedString()
        {
            // Returns the stored source text, which can differ from the fixed "false" returned by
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
