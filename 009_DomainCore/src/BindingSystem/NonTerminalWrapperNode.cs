/*
 * Default for wrappers with children: both renderings are empty, so each operator wrapper
 * overrides them to place its children.
 */
namespace Domain.Core.BindingSystem
{
	internal class NonTerminalWrapperNode : ExpressionWrapperNode
	{
		public NonTerminalWrapperNode(ScriptNode scriptNode) : base(scriptNode)
		{
		}

		public override string ToExpressionString()
		{
			return string.Empty;
		}

		public override string ToString()
		{
			return string.Empty;
		}
	}
}
