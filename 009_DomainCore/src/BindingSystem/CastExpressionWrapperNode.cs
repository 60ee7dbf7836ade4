/*
 * Renders a cast as the type text of the wrapped CastExpressionNode in parentheses followed by its
 * single operand, e.g. (int)x; if Node is of another type the parentheses come out empty.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Domain.Core.BindingSystem
{
	internal class CastExpressionWrapperNode : NonTerminalWrapperNode
	{
		public CastExpressionWrapperNode(ScriptNode scriptNode) : base(scriptNode)
		{
		}

		public override string ToExpressionString()
		{
			return "(" + (Node as CastExpressionNode)?.CastExpression + ")" + Children[0].As<ExpressionWrapperNode>().ToExpressionString();
		}

		public override string ToString()
		{
			return "(" + (Node as CastExpressionNode)?.CastExpression + ")" + Children[0].As<ExpressionWrapperNode>()?.ToString();
		}
	}
}
