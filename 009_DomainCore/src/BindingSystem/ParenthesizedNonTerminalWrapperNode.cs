/*
 * Renders a parenthesized group in the wrapper tree as its first child inside parentheses; First
 * throws when there are no children.
 */
using System.Linq;

namespace Domain.Core.BindingSystem
{
	internal class ParenthesizedNonTerminalWrapperNode : NonTerminalWrapperNode
    {
	    public ParenthesizedNonTerminalWrapperNode(ScriptNode scriptNode) : base(scriptNode)
	    {
	    }

	    public override string ToExpressionString()
		{
			return "(" + Children.First().As<ExpressionWrapperNode>().ToExpressionString() + ")";
		}

		public override string ToString()
		{
			return "(" + Children.First().As<ExpressionWrapperNode>()?.ToString() + ")";
		}
    }
}
