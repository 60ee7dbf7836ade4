using System;

namespace JaldeMex.SymbolSharing
{
	// -----------------------------------------------------------------------------
	// class ReferencedErrors
	// 
	// Purpose : Contains all the references errors messages used by the class
	//		     
	// -----------------------------------------------------------------------------
	static class ReferencedErrors
	{
		//----------------------------------------------------------------------
		// -- GetErrorMessage
		// Get the the error message corresponding to the error code
		// Syntax : ReferencedErrors.GetErrorMessage(ErrorCode )
		//
		// Parameter(s): 
		//		In -> ErrorCode = [ErrorCodes] Error code
		// Return Value:	
		//		Out-> [string] Error message
		//----------------------------------------------------------------------
		public static string GetErrorMessage(ErrorCodes ErrorCode)
		{
			// The cast value is used straight as an index; a code with no entry in the table
			// throws IndexOutOfRangeException.
			return _ErrorMessage[(UInt32)ErrorCode];
		}

		// Define tables containing the list of error codes and error messages
		private static string[] _ErrorMessage =
		{
			"Undefined error.",
			"The XML file module descriptor is invalid.",
			"The extension Module is missing.",
			"Extension Module is NOT compatible with this version",	
			"Internal Miss Use Of Module Interface",				
			"The given connection is not of the module connection object type",
			"The module was not found",
			"Can't Save/Restore Project content",						
			"-",						
			"-",						
			"-",						
			"-",						
			"-",						
			"-",						
			"-",						
			"The symbol file is invalid.",
			"The source version is in a not supported.",
			"Some data in the source file are not understood or not supported, some new implementation might be required",
			"The selected symbols container is invalide.",
			"When reading file, the selected symbols container has not been found.",
			"Reading exeption in the symbole file.",
			"Can't write new symbol file",
			"Access to source not granted",
			"User Code Error",
			"-",					
		};

	}
}
