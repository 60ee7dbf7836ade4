namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A data type already in the link before an update, and whether the update has kept it.
    /// </summary>
    public class ExistingDataType
    {
        public DataTypeBase TheDataType;
        public bool HasBeenUpdated;
    }
}
