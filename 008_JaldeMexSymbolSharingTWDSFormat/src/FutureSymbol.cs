using System.Xml;

namespace JaldeMex.SymbolSharing.TWDSFormat
{
	/// <summary>
	/// Defines a record for a symbol which has not yet been imported because
	/// of lack of resources. For example, A symbol which type has not yet been
	/// processed, or another one which owner has not been processed.
	/// </summary>
	class FutureSymbol
	{
		public XmlNode		TheSymbolDefinition;
		/// <summary>
		/// The type or owner this record waits on, so it can be retried once that has been
		/// processed.
		/// </summary>
		public string		ResolvingKey;
		public string		SymbolName;
		public string		FutureOwnergroupID;
		public bool			LookForAccess;

	}
}
