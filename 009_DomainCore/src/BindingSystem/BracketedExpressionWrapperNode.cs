/*
 * Renders an indexer argument list as square brackets around its children's texts separated by
 * commas, e.g. [i,j], which ArrayIndirectWrapperNode splices into a path.
 */
using System.Linq;
using System.Text;
using Bellero.Shared.Helpers;

namespace Domain.Core.BindingSystem
{
	[CoverageExclude]
	internal class BracketedExpressionWrapperNode : TerminalWrapperNode
	{
		public BracketedExpressionWrapperNode(ScriptNode scriptNode) : base(scriptNode)
		{
		}

		public override string ToExpressionString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("[");

			// With no children ToExpressionString yields [].
			if (Children.Any())
			{
				sb.Append(Children.First().As<ExpressionWrapperNode>().ToExpressionString());
			}

			for (int i = 1; i < Children.Count; i++)
			{
				sb.Append("," + Children[i].As<ExpressionWrapperNode>().ToExpressionString());
			}

			sb.Append("]");
			return sb.ToString();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("[");
			// ToString needs at least one child, since First throws on an empty list; a null from
			// As appends nothing.
			sb.Append(Children.First().As<ExpressionWrapperNode>());

			for (int i = 1; i < Children.Count; i++)
			{
				sb.Append("," + Children[i].As<ExpressionWrapperNode>()?.ToString());
			}

			sb.Append("]");
			return sb.ToString();
		}
	}
}
