/*
 * Renders a plain identifier by handing both forms to the wrapped script node; these overrides
 * bypass the FromData check in TerminalWrapperNode.
 */
using Bellero.Shared.Helpers;

namespace Domain.Core.BindingSystem
{
	internal class IdentifierWrapperNode : TerminalWrapperNode
	{
		public IdentifierWrapperNode(ScriptNode scriptNode) : base(scriptNode)
		{

		}

		public override string ToExpressionString()
		{
			return Node.ToExpressionString();
		}

		public override string ToString()
		{
			return Node.ToString();
		}
	}
}
