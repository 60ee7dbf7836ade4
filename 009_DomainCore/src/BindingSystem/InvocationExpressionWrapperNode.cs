/*
 * Renders a call as the callee's text followed by the comma-separated argument texts in
 * parentheses, e.g. Sum(a,b); MathNode is the callee and the children are the arguments.
 */
using System.Linq;
using System.Text;

namespace Domain.Core.BindingSystem
{
	internal class InvocationExpressionWrapperNode : NonTerminalWrapperNode
    {
	    public InvocationExpressionWrapperNode(ScriptNode scriptNode, ScriptNode mathnode) : base(scriptNode)
	    {
		    MathNode = mathnode;
	    }

	    public ScriptNode MathNode { get; }

		public override string ToExpressionString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(MathNode.ToExpressionString());
			sb.Append("(");

			if (Children != null && Children.Count > 0)
			{
				sb.Append(Children.First().As<ExpressionWrapperNode>().ToExpressionString());

				for (int i = 1; i < Children.Count; i++)
				{
					sb.Append("," + Children[i].As<ExpressionWrapperNode>().ToExpressionString());
				}
			}

			sb.Append(")");
			IInvocationExpression res;

			// When ExpressionHelper does not recognise the callee's expression as an invocation,
			// [undefined] is put in front, giving [undefined]Foo(x); ToString never adds this
			// marker.
			if (!ExpressionHelper.TryGetInvocationExpression(MathNode?.Expression, out res))
			{
				sb.Insert(0, "[undefined]");
			}

			return sb.ToString();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Appending a null MathNode or a null argument adds nothing.
			sb.Append(MathNode);
			sb.Append("(");

			if (Children != null && Children.Count > 0)
			{
				sb.Append(Children.First().As<ExpressionWrapperNode>());

				for (int i = 1; i < Children.Count; i++)
				{
					sb.Append("," + Children[i].As<ExpressionWrapperNode>()?.ToString());
				}
			}

			sb.Append(")");
			return sb.ToString();
		}
    }
}
