namespace JaldeMex.SymbolSharing.SUSJSON
{
	/// <summary>SUSJSON Symbol Sharing File Connection</summary>
	public class SUSJSONFileConnection : SimpleFileConnection
	{
		/// <summary>Class builder</summary>
		public SUSJSONFileConnection(SymbolsFormatAccess WhishedAccess, ModuleCommonBase TheModule) : base(WhishedAccess)
		{
			//Create the indentation parameter
			var IndParam = new IndentationParameter(TheModule.GetLabel("Encoding"));
			// Registered first so FileIndentation can read it as Parameters[0]; adding another
			// parameter before it would shift that index.
			Parameters.Add(IndParam);
		}

		/// <summary>Get the name of the link, that could be displayed in the GUI to identify the link</summary>
		/// <remarks>The file may be empty if the user modify the string in the Advanced tab. So protect the method to provide a value in any case</remarks>
		public string ConnectionLinkName
		{
			get
			{
				string LinkDesc;

				//Set the link name to the file name without extension
				if (string.IsNullOrEmpty(IdentifierName)) LinkDesc = "Unknown";
				else LinkDesc = System.IO.Path.GetFileNameWithoutExtension(IdentifierName);

				// Never null: an empty or missing file name yields "Unknown", otherwise e.g.
				// "C:\Data\Pump.json" gives "Pump".
				return LinkDesc;
			}
		}

		/// <summary>Get the file indentation parameter</summary>
		public bool FileIndentation
		{
			// Case-sensitive match, so only the exact "Yes" turns indentation on; any other value
			// means no indentation.
			get { if (Parameters[0].Value == "Yes") return true; else return false; }
		}
	}
}
