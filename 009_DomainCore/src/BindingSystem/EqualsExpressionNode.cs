/*
 * Equality binary operator node, constructed from a syntax node or from saved data.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class EqualsExpressionNode : BinaryOperatorExpression
    {
        public EqualsExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public EqualsExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        /// <summary>
        /// This symbol carries its own surrounding spaces, which pass into any text built from
        /// Operator.
        /// </summary>
        public override string Operator => " == ";
    }
}
