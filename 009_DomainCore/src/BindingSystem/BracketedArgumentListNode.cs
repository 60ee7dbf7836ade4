/*
 * Renders a bracketed argument list, such as the index part of an element access, from its
 * ScriptNode children. The source-dictionary methods collect each child's dictionary into a list
 * stored under the single key "BracketedArgs". The string methods join the children's renderings
 * with "," and wrap them in square brackets, except ToArrayString, which leaves the brackets off.
 * ToDefaultString builds a pattern form of the list, which ElementAccessExpressionNode uses when
 * its IsDefault flag is set.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared.Extensions;

namespace Domain.Core.BindingSystem
{
    internal class BracketedArgumentListNode : IntermediateNode, IBracketedArgumentListNode
    {
        public BracketedArgumentListNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, isLineCommentAvailable: true)
        {
        }

        public BracketedArgumentListNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public override IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            var bracketed = Children.OfType<ScriptNode>().Select(x => x.GetArrayIndirectSourceDictionary()).ToList();
            return new Dictionary<string, object> { { "BracketedArgs", bracketed } };
        }

        public override IDictionary<string, object> GetSourceDictionary()
        {
            var bracketed = Children.OfType<ScriptNode>().Select(x => x.GetSourceDictionary()).ToList();
            return new Dictionary<string, object> { { "BracketedArgs", bracketed } };
        }

        public override string ToArrayString()
        {
            var arguments = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToArrayString() + ",");
            // Trailing commas are trimmed, so a list with no children gives an empty string and
            // children rendering as a and b give "a,b".
            return arguments.TrimEnd(",".ToCharArray());
        }

        public string ToDefaultString()
        {
            // Unlike the other renderers, this one joins with ", " and works on each child's
            // ToString output, so children "3" and "i" give "[3, -?\d+]".
            var arguments = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += GetDefaultString(x.ToString()) + ", ");
            return $"[{arguments.TrimEnd(", ".ToCharArray())}]";
        }

        public override string ToExpressionString()
        {
            var arguments = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToExpressionString() + ",");
            return $"[{arguments.TrimEnd(",".ToCharArray())}]";
        }

        public override string ToLuaString(int tabCount)
        {
            var arguments = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToLuaString(0) + ",");
            return $"[{arguments.TrimEnd(",".ToCharArray())}]";
        }

        public override string ToNormalizedString()
        {
            var arguments = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToNormalizedString() + ",");
            return $"[{arguments.TrimEnd(",".ToCharArray())}]";
        }

        protected override string ToStringInternal()
        {
            var arguments = Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x + ",");
            return $"[{arguments.TrimEnd(",".ToCharArray())}]";
        }

        private string GetDefaultString(string target)
        {
            // Text that TryParseToInt32 accepts is kept literally, and anything else becomes a
            // regular-expression fragment matching an optional minus sign followed by digits.
            if (target.TryParseToInt32(out _))
            {
                return target;
            }

            return @"-?\d+";
        }
    }
}
