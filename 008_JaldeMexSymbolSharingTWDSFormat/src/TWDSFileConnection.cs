using System;
using System.IO;

namespace JaldeMex.SymbolSharing.TWDSFormat
{
	/// <summary>
	/// Connection object for a TWDS symbol file.
	/// </summary>
	public class TWDSFileConnection :SimpleFileConnection
	{
		//Standards
		public TWDSFileConnection(SymbolsFormatAccess WhishedAccess)
			: base(WhishedAccess)
		{

		}

		/// <summary>
		/// Gets the name to give to the connection storing the symbols.
		/// It's the name of the file without its extension.
		/// </summary>
		public string ConnectionLinkName
		{
			get
			{
				// With no identifier there is no file name to derive from, so a fixed placeholder
				// name is used.
				if (String.IsNullOrEmpty(IdentifierName) == true)
				{
					return "Unknown";
				}
				else
				{
					// For example, a path ending in "Line1.twds" gives the name "Line1"; the
					// folder part is dropped too.
					return Path.GetFileNameWithoutExtension(IdentifierName);
				}
			}
		}
	}
}
