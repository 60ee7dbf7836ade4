/*
 * An EventedList of SymbolsContainerIdentifier items that adds only a parameterless constructor.
 */
namespace JaldeMex.SymbolSharing
{
    public class NetworkFilteringList : EventedList<SymbolsContainerIdentifier>
    {
        public NetworkFilteringList()
        { }
    }
}
