namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Internal used class 
    /// list all existing datatypes and know if they have already been updated
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("DataType = {TheDataType} , Done :{HasBeenUpdated}")]
    public class ExistingDataType
    {
        /// <summary>
        /// One entry per existing data type; the flag records that it has already been updated
        /// during this import.
        /// </summary>
        public DataTypeBase TheDataType;
        public bool HasBeenUpdated;
    }
}
