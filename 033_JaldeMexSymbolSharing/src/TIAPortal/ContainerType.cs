/*
 * Enumerates three container selections: all content, PLC and non-PLC.
 */
namespace JaldeMex.SymbolSharing.TIAPortal
{
	public enum ContainerType
	{
        AllContent = 0,
		PLC = 1,
		NonPLC = 2
	}
}
