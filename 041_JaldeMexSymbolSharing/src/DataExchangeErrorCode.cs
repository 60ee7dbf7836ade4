namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// SourceFormatError is 0, so a default value reads as that error. There is no member meaning
    /// success.
    /// </summary>
    public enum DataExchangeErrorCode
    {
        SourceFormatError = 0,
        SourceAccessError = 1,
        ContainerNotFound = 2,
        DataTypeNotFound = 3,
        DataTypeGroupeDefinitionError = 4,
        DataTypeDefinitionError = 5,
        SymbolGroupDefinitionError = 6,
        SymbolDefinitionError = 7,
        UnitScalingError = 8,
        BitDefinitionError = 9,
        NoSymbolFound = 10,
        DuplicateSymbolInSource = 11,
        DuplicateDataTypeInSource = 12,
        DefinitionNotSupported = 13,
        ExcpetionInUserCode = 14,
        ExternalOperationFailed = 15,
    }
}
