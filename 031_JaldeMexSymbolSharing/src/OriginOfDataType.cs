/*
 * Enumerates the possible sources of a data type's definition.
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
        // No origin given.
        Undefined
    }
}
