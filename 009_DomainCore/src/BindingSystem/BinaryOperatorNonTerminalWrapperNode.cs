/*
 * Renders a binary operation in the wrapper tree as the left operand, the operator of the wrapped
 * BinaryOperatorExpression and the right operand, joined without spaces, e.g. a+b.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
	internal class BinaryOperatorNonTerminalWrapperNode : NonTerminalWrapperNode
    {
	    public BinaryOperatorNonTerminalWrapperNode(ScriptNode scriptNode) : base(scriptNode)
	    {
	    }

		private BinaryOperatorExpression BinaryExpressionNode => Node as BinaryOperatorExpression;

		public override string ToExpressionString()
	    {
		    // Needs two children; if Node is not a BinaryOperatorExpression the operator is left
		    // out and the operands run together.
		    return Children[0].As<ExpressionWrapperNode>().ToExpressionString() + BinaryExpressionNode?.Operator + Children[1].As<ExpressionWrapperNode>().ToExpressionString();
		}

		public override string ToString()
		{
			return Children[0].As<ExpressionWrapperNode>()?.ToString() + BinaryExpressionNode?.Operator + Children[1].As<ExpressionWrapperNode>()?.ToString();
	    }
    }
}
