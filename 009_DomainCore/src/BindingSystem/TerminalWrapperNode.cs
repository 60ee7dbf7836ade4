/*
 * Renders a leaf wrapper from its script node, except that a node whose expression text equals
 * ___FromData___, in any letter case, is shown as [FromData] in both forms.
 */
using System;
using Bellero.Shared.Helpers;

namespace Domain.Core.BindingSystem
{
	internal class TerminalWrapperNode : ExpressionWrapperNode
	{
		public TerminalWrapperNode(ScriptNode scriptNode) : base(scriptNode)
		{

		}

		public override string ToExpressionString()
		{
			if (Node.Expression.Equals("___FromData___",StringComparison.OrdinalIgnoreCase))
			{
				return "[FromData]";
			}
			return Node.ToExpressionString();
		}

		public override string ToString()
		{
			if (Node.Expression.Equals("___FromData___",StringComparison.OrdinalIgnoreCase))
			{
				return "[FromData]";
			}
			return Node.ToString();
		}
	}
}
