/*
 * Lists the kinds of script block; the first five have fixed values 0 to 4, and the rest continue
 * implicitly from Action at 5.
 */
namespace Domain.Core.Common
{
	/// <summary>
	/// Define the Block Type:
	/// </summary>
	public enum ScriptBlockType
	{
		Trigger = 0,
		Operation = 1,
		Value = 2,
		Logic = 3,
		Expression = 4,
		Action,
		Awake,
		BindingBlock,
		Condition,
		ControlFlow,
		ExpressionBlock,
		FunctionBlock,
		IfElseBlock,
		LogicBlock,
		Object,
		OperatorBlock,
		Property,
		Statement,
		UIEvent,
		ValueBlock,
		VariableBlock
	}
}
