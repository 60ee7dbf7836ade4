namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Kinds of extended data types a shared symbol can carry, used when importing or exporting
    /// symbols.
    /// </summary>
    public enum ExtendedDataTypeKind
    {
        /// <summary>
        /// Plain data type with no array, structure or pointer indirection.
        /// </summary>
        StandardKind,
        /// <summary>
        /// Array type: strong typing of data type used for typing control channels like datatables.
        /// </summary>
        OnlineArrayDefinition,
        /// <summary>
        /// Structured type: strong typing of data type used for typing control channels like datatables.
        /// </summary>
        OnlineNamedBasicDefinition,
        /// <summary>
        /// A data pointer with memory indirection to Target (relative ADR like in PlcOpenXML format)
        /// </summary>
        Pointer
    }
}
