namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Values jump from 8 to 15, so 9 to 14 have no member. LastErrorCodeNotUsed is 24, one past
    /// UserCodeCausedException.
    /// </summary>
    public enum ErrorCodes
    {
        Undefined = 0,
        InvalidXmlModuleDescription = 1,
        ExtentionModuleMissing = 2,
        ExtentionModuleIncompatible = 3,
        InvalidFormat = 4,
        InternalMissUseOfModuleInterface = 5,
        InvalideModuleConnection = 6,
        NoModuleFound = 7,
        LinkDumpError = 8,
        InvalidSymbolFile = 15,
        SourceVersionNotSupported = 16,
        SourceDataNotSupported = 17,
        InvalidSymbolsContainer = 18,
        SymbolsContainerNotFound = 19,
        ReadExceptionInSymbolFile = 20,
        CantWriteSymbolFile = 21,
        SymbolSourceNotGrantedAccess = 22,
        UserCodeCausedException = 23,
        LastErrorCodeNotUsed = 24,
    }
}
