/*
 * Property keys used on script blocks; Operation, IfActions and ElseActions repeat the
 * ScriptBlockPartNames values.
 */
namespace Domain.Core.Scripting
{
	public static class BlockProperties
    {
		public const string Actions = "Actions";
		public const string HasTriggerAndOperation = "HasTriggerAndOperation";
		public const string Operation = "Operation";
		public const string IfActions = "IfActions";
		public const string ElseActions = "ElseActions";
		public const string Left = "Left";
		public const string Top = "Top";
    }
}
