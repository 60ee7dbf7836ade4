using System;
using System.Xml;

namespace JaldeMex.SymbolSharing.TWDSFormat
{
	/// <summary>
	/// A type definition is the definition of the composition of sub symbols
	/// but also the sizing and location of the bytes in memory.
	/// </summary>
	class TypeDefinitionEntry
	{
		/// <summary>
		/// The name of the symbol. No other symbol should
		/// have the same name in the type system.
		/// </summary>
		public string Name;

		/// <summary>
		/// A node on the xml file containing the SymbolDefinition element bound by the
		/// Type identifier.
		/// </summary>
		public XmlNode SourceLocation;

		/// <summary>
		/// Set to true after the type system has been wired inside the
		/// guid,data type reference system.
		/// </summary>
		public bool Processed = false;

		/// <summary>
		/// Once the type has been processed, this is the remote data type
		/// for this symbol.
		/// </summary>
		public DataTypeBase DataTypeReference;
	}
}
