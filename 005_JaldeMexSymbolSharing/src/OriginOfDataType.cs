/*
 * Lists the possible origins of a data type, with Unknown as a fallback.
 */
namespace JaldeMex.SymbolSharing
{
	public enum OriginOfDataType
	{
		PreDefinedStructure,
		PreDefinedArray,
		UserDefined,
		ModuleDefined,
		AddOnInstructionDefined,
		Unknown
	}
}
