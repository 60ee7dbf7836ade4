/*
 * Renders a prefix unary operation as the operator of the wrapped UnaryOperatorExpression followed
 * by the first child, e.g. !flag; if Node is of another type, only the operand is written.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Domain.Core.BindingSystem
{
	internal class UnaryOperatorNonTerminalWrapperNode : NonTerminalWrapperNode
    {
	    public UnaryOperatorNonTerminalWrapperNode(ScriptNode scriptNode) : base(scriptNode)
	    {
	    }

		private UnaryOperatorExpression UnaryExpressionNode => Node as UnaryOperatorExpression;

		public override string ToExpressionString()
		{
			return UnaryExpressionNode?.Operator + Children[0].As<ExpressionWrapperNode>().ToExpressionString();
	    }

		public override string ToString()
		{
			return UnaryExpressionNode?.Operator + Children[0].As<ExpressionWrapperNode>()?.ToString();
	    }
    }
}
