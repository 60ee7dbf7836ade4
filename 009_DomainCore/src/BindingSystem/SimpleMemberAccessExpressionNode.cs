/*
 * Member-access node that uses the dot as its operator and also records the access expression
 * text, either given by the caller or read from the syntax node.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class SimpleMemberAccessExpressionNode : BinaryOperatorExpression, ISimpleMemberAccessExpressionNode
    {
        public SimpleMemberAccessExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        protected SimpleMemberAccessExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        {
            // Roslyn's ToString() yields the node's source text without its surrounding trivia.
            Expression = node.ToString();
        }

        public SimpleMemberAccessExpressionNode(SyntaxNode node, IExpressionParser parser, string expression)
            : base(node, parser)
        {
            Expression = expression;
        }

        public override string Operator => ".";

        public override string ToExpressionString()
        {
            List<IdentifierNameNode> leftNodes = this.Flatten().OfType<IdentifierNameNode>().ToList();

            // Base rendering is used unless an IdentifierNameNode is found and the node has
            // exactly one child; in that case the single child's text stands for the whole access.
            if (leftNodes.FirstOrDefault() == default)
                return base.ToExpressionString();

            if (Children.Count == 1)
                return Children.First().As<ScriptNode>().ToExpressionString();
            return base.ToExpressionString();
        }
    }
}
