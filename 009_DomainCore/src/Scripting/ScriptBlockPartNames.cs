/*
 * Block part keys; the values match the same-named BlockProperties constants.
 */
namespace Domain.Core.Scripting
{
	public static class ScriptBlockPartNames
	{
		public const string IfActions = "IfActions";
		public const string ElseActions = "ElseActions";
		public const string Operation = "Operation";
	}
}
