namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// The origin of data type.
    /// </summary>
    public enum OriginOfDataType
    {
        /// <summary>
        /// The built-in structure data types. (DATE_AND_TIME, STRING)
        /// </summary>
        PreDefinedStructure,

        /// <summary>
        /// The built-in array data types. (ARRAY[,] OF INT, ARRAY[,] OF STRING, ARRAY[,] OF DATE_AND_TIME, ARRAY[,] OF BOOL)
        /// </summary>
        PreDefinedArray,

        /// <summary>
        /// The user defined data type.
        /// </summary>
        UserDefined,

        /// <summary>
        /// The data type defined in module.
        /// </summary>
        ModuleDefined,

        /// <summary>
        /// The data type defined in Add-On instruction.
        /// </summary>
        AddOnInstructionDefined,
    }
}
