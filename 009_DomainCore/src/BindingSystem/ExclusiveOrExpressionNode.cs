/*
 * Models bitwise XOR of two child operands, spelled as a bxor function call instead of the ^
 * symbol in both expression text and Lua text.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    internal class ExclusiveOrExpressionNode : BinaryOperatorExpression
    {
        public ExclusiveOrExpressionNode(SyntaxNode node, IExpressionParser parser)
            : base(node, parser)
        { }

        public ExclusiveOrExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        { }

        public override string Operator => "^";

        public override string ToExpressionString()
        {
            // Needs two children: First() throws with none and Skip(1).First() throws with one; a
            // third child is never rendered.
            string first = Children.First().As<ScriptNode>().ToExpressionString();
            string second = Children.Skip(1).First().As<ScriptNode>().ToExpressionString();

            return $"bxor({first}, {second})";
        }

        public override string ToLuaString(int tabCount)
        {
            // tabCount goes unused and operands render at indent 0, so children x and y yield
            // bit.bxor(x, y).
            string first = Children.First().As<ScriptNode>().ToLuaString(0);
            string second = Children.Skip(1).First().As<ScriptNode>().ToLuaString(0);

            return $"bit.bxor({first}, {second})";
        }
    }
}
