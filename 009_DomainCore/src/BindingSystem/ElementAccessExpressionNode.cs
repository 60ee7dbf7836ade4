/*
 * Renders an element access, such as an indexed name, by joining its ScriptNode children with no
 * separator. When IsDefault is set, ToStringInternal replaces each BracketedArgumentListNode child
 * with its ToDefaultString form. A literal integer index then stays as written, while any other
 * index becomes a digit pattern.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.BindingSystem
{
    internal class ElementAccessExpressionNode : IntermediateNode, IElementAccessExpressionNode
    {
        public ElementAccessExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, isLineCommentAvailable: true)
        {
            // Keeps the full source text of the access, as written, in Expression.
            Expression = node.ToString();
        }

        public ElementAccessExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public bool IsDefault { get; set; }

        public override string ToExpressionString()
        {
            return Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToExpressionString());
        }

        protected override string ToStringInternal()
        {
            if (IsDefault)
            {
                return Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) =>
                {
                    // The test is on the concrete class, so any other IBracketedArgumentListNode
                    // type is printed with plain ToString.
                    if (x is BracketedArgumentListNode childBracketed)
                    {
                        return acc += childBracketed.ToDefaultString();
                    }

                    return acc += x.ToString();
                });
            }

            return Children.OfType<ScriptNode>().Aggregate(string.Empty, (acc, x) => acc += x.ToString());
        }
    }
}
