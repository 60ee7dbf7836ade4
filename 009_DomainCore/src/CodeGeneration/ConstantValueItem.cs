/*
 * Holds a constant's value text together with the name of its type.
 */
namespace Domain.Core.CodeGeneration
{
	internal class ConstantValueItem
	{
		public string Value { get; set; }
		public string ConstantType { get; set; }
	}
}
