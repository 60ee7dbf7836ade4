/*
 * A terminal script node that stands for an empty expression: its Lua, normalized and plain string
 * forms are all the empty string. CreateDefault builds one through the dictionary constructor, the
 * same path used when saved nodes are loaded.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem
{
    internal class EmptyExpressionNode : TerminalNode
    {
        #region .ctor

        public EmptyExpressionNode(SyntaxNode node, IExpressionParser factory)
            : base(node, factory)
        {
        }

        public EmptyExpressionNode(IDictionary<string, object> data, IExpressionParser factory)
            : base(data, factory)
        {
        }

        #endregion

        /// <summary>
        /// Seeds both Expression and Type with empty strings, so the base constructor reads a blank
        /// expression rather than missing keys.
        /// </summary>
        public static ScriptNode CreateDefault(IExpressionParser parser)
        {
            return new EmptyExpressionNode(
                new Dictionary<string, object>
                {
                    { "Expression", string.Empty },
                    { "Type", string.Empty }
                },
                parser);
        }

        public override string ToLuaString(int tabCount)
        {
            return string.Empty;
        }

        public override string ToNormalizedString()
        {
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
