namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Internal used class 
    /// list all existing symbolsdatatypes and know if they have already been updated
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ID = {TheSymbol.ID}, Name :{TheSymbol.Name} , UpDate :{HasBeenUpdated}")]
    public class ExistingSymbolListItem
    {
        /// <summary>
        /// Pairs an existing symbol with a flag recording that it has already been updated.
        /// </summary>
        public SymbolsListItem TheSymbol;
        public bool HasBeenUpdated;
    }
}
