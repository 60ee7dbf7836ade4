/*
 * Remainder operator node that keeps the base's rendering and construction and supplies only the %
 * symbol, with one constructor for syntax input and one for saved data.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class ModuloExpressionNode : BinaryOperatorExpression
    {
        public ModuloExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public ModuloExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => "%";
    }
}
