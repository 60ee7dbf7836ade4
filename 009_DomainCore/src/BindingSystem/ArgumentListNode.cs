/*
 * Renders an argument list by turning every ScriptNode child into text with the chosen conversion
 * and joining the pieces with ", ". Each of the four renderers folds the children from left to
 * right and appends a separator after each piece, then trims the tail. Children of other types are
 * skipped, and a list with no ScriptNode children yields an empty string.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared.Extensions;

namespace Domain.Core.BindingSystem
{
    internal class ArgumentListNode : IntermediateNode
    {
        public ArgumentListNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, isLineCommentAvailable: true)
        {
        }

        public ArgumentListNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public override string ToExpressionString()
        {
            // Expression and Lua output pass each piece through RemoveIfEndsWith with
            // ".Properties", ignoring case, before the separator is added.
            var argumentsString = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToExpressionString().RemoveIfEndsWith(".Properties", StringComparison.OrdinalIgnoreCase) + ", ");
            // TrimEnd removes any run of trailing comma and space characters, not just the last
            // separator, so "a, b, " becomes "a, b".
            return argumentsString.TrimEnd(", ".ToCharArray());
        }

        public override string ToLuaString(int tabCount)
        {
            var argumentsString = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToLuaString(0).RemoveIfEndsWith(".Properties", StringComparison.OrdinalIgnoreCase) + ", ");
            return argumentsString.TrimEnd(", ".ToCharArray());
        }

        public override string ToNormalizedString()
        {
            return Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToNormalizedString() + ", ").TrimEnd(", ".ToCharArray());
        }

        protected override string ToStringInternal()
        {
            return Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x + ", ").TrimEnd(", ".ToCharArray());
        }
    }
}
