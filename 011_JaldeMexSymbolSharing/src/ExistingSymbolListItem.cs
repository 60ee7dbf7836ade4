namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A symbol or symbols group already in the link before an update, and whether the update has kept it.
    /// </summary>
    public class ExistingSymbolListItem
    {
        public SymbolsListItem TheSymbol;
        public bool HasBeenUpdated;
    }
}
