/*
 * Pairs expression text with a flag telling whether the operand is a string.
 */
namespace Domain.Core.CodeGeneration
{
	internal class ExpressionInfo
	{
		public string Expression { get; set; }
		public bool IsStringOperand { get; set; }	
	}
}
