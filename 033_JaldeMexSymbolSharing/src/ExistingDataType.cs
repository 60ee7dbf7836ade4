namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Pairs a target project data type with whether this import changed it.
    /// </summary>
    internal class ExistingDataType
    {
        public DataTypeBase TheDataType; ///< Contain the DataType added to the target project
        public bool HasBeenUpdated; ///< Indicate if the data type encountered in the project has been updated because of source project.
    }
}
