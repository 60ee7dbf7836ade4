namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Invalid is 0, so an unassigned kind is invalid. Values 25 to 29 must stay equal to the
    /// ComplexDataTypeKind members.
    /// </summary>
    public enum DataTypeKind
    {
        Invalid = 0,
        Bit = 1,
        BitField = 2,
        BitString = 3,
        Char = 4,
        SInt8 = 5,
        SInt16 = 6,
        SInt32 = 7,
        SInt64 = 8,
        UInt8 = 9,
        UInt16 = 10,
        UInt32 = 11,
        UInt64 = 12,
        Float16 = 13,
        Float32 = 14,
        Float64 = 15,
        String = 16,
        String16 = 17,
        String32 = 18,
        UnicodeString = 19,
        IECDate = 20,
        IECTime = 21,
        IECTimeOfDay = 22,
        IECDateAndTime = 23,
        NotDefined = 24,
        NamedBasicType = 25,
        Enumeration = 26,
        Array = 27,
        Structure = 28,
        FunctionBlock = 29,
    }
}
