/*
 * Renders a negation as a minus sign before the first child's text, e.g. -x; ToString gives just -
 * when As returns null for that child.
 */
namespace Domain.Core.BindingSystem
{
	internal class UnaryMinusNonTerminalWrapperNode : NonTerminalWrapperNode
    {
	    public UnaryMinusNonTerminalWrapperNode(ScriptNode scriptNode) : base(scriptNode)
	    {
	    }

	    public override string ToExpressionString()
	    {
		    return "-" + Children[0].As<ExpressionWrapperNode>().ToExpressionString();
	    }

	    public override string ToString()
		{
			return "-" + Children[0].As<ExpressionWrapperNode>()?.ToString();
	    }
    }
}
