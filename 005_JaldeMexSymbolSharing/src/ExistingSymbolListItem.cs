namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// An already existing symbol
    /// </summary>
    public class ExistingSymbolListItem
    {
        /// <summary>
        /// The existing symbol
        /// </summary>
        public Symbol TheSymbol;
        /// <summary>
        /// indicates whether the current symbol has been updated or not
        /// </summary>
        public bool HasBeenUpdated;
        /// <summary>
        /// Default constructor
        /// </summary>
        public ExistingSymbolListItem()
        {

        }
    }
}
