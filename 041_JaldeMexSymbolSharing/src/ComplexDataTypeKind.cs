namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Values 25 to 29 equal the matching DataTypeKind members, so casting between the two enums
    /// keeps the meaning.
    /// </summary>
    public enum ComplexDataTypeKind
    {
        NamedBasicType = 25,
        Enumeration = 26,
        Array = 27,
        Structure = 28,
        FunctionBlock = 29,
    }
}
