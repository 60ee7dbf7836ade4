/*
 * Models bitwise OR of two child operands, written as a function call rather than the | symbol in
 * both expression text and Lua text.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class BitwiseOrExpressionNode : BinaryOperatorExpression
    {
        public BitwiseOrExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public BitwiseOrExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => "|";

        public override string ToExpressionString()
        {
            // First() throws when there are no children and Skip(1).First() throws when there is
            // only one; children past the second are ignored.
            string first = Children.First().As<ScriptNode>().ToExpressionString();
            string second = Children.Skip(1).First().As<ScriptNode>().ToExpressionString();

            return $"bor({first}, {second})";
        }

        public override string ToLuaString(int tabCount)
        {
            // Operands render at indent 0 whatever tabCount is, so children a and b give
            // bit.bor(a, b).
            string first = Children.First().As<ScriptNode>().ToLuaString(0);
            string second = Children.Skip(1).First().As<ScriptNode>().ToLuaString(0);

            return $"bit.bor({first}, {second})";
        }
    }
}
