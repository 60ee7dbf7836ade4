/*
 * Defines the kinds a Section can be tagged with, plus a delegate that takes one line of text and
 * returns nothing.
 */
namespace JaldeMex.SymbolSharing.L5KFormat
{
	internal delegate void FillSectionOperation(string WithLine);

	public enum SectionType
	{
		HEADER,
		CONTROLLER,
		DATATYPE,
		MODULE,
		ADD_ON_INSTRUCTION_DEFINITION,
		PARAMETERS,
		LOCAL_TAGS,
		ADD_ON_INSTRUCTION_END_PARAMETER,
		TAG,
		PROGRAM,
		ROUTINE,
		FBD_ROUTINE,
		SFC_ROUTINE,
		ST_ROUTINE,
		TASK,
		CONNECTION,
		ENCODED_DATA,
		IGNORE
	}
}
