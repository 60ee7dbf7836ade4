/*
 * Wraps a single argument and forwards every source-dictionary and rendering call to its first
 * child, viewed as a ScriptNode, so the argument adds no text or data of its own.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.BindingSystem
{
    internal class ArgumentNode : IntermediateNode
    {
        public ArgumentNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, isLineCommentAvailable: true)
        {
        }

        public ArgumentNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public override IDictionary<string, object> GetSourceDictionary()
        {
            // First() throws InvalidOperationException when the node has no children, and every
            // method here ignores any children after the first.
            return Children.First().As<ScriptNode>().GetSourceDictionary();
        }

        public override IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            return Children.First().As<ScriptNode>().GetArrayIndirectSourceDictionary();
        }

        public override string ToArrayString()
        {
            return Children.First().As<ScriptNode>().ToArrayString();
        }

        public override string ToExpressionString()
        {
            return Children.First().As<ScriptNode>().ToExpressionString();
        }

        public override string ToIndirectString()
        {
            return Children.First().As<ScriptNode>().ToIndirectString();
        }

        public override string ToLuaString(int tabCount)
        {
            // The Lua rendering drops tabCount and passes 0, so an argument is rendered without
            // indentation at whatever depth the caller asks for.
            return Children.First().As<ScriptNode>().ToLuaString(0);
        }

        public override string ToNormalizedString()
        {
            return Children.First().As<ScriptNode>().ToNormalizedString();
        }

        protected override string ToStringInternal()
        {
            return Children.First().As<ScriptNode>().ToString();
        }
    }
}
