
namespace JaldeMex.SymbolSharing.TWDSFormat
{
	/// <summary>
	/// Defines a record for an existing symbol. Apart from the fact it contains
	/// the symbol itself, it also has a bit to handle a removal process. The idea
	/// is to find out wich symbol has been removed by the import process by
	/// tagging every symbol as unused. A symbol is re-tagged as used every time
	/// it's being imported. After import, all symbol which are still unused may
	/// considered removed.
	/// </summary>
	class ExistingSymbol
	{
		/// <summary>
		/// The symbol record itself, together with the group that owned it before the import
		/// started.
		/// </summary>
		public Symbol			TheSymbol;
		/// <summary>
		/// Cleared for every symbol before import and set again when the symbol is imported; still
		/// false afterwards means removed.
		/// </summary>
		public bool				HasBeenUpdated;
		public SymbolsGroup		Owner;
	}
}
