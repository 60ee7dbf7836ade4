/*
 * Lists the engine's error codes for modules, symbol files and links, with the format modules' own
 * names folded onto them as aliases. Undefined is 0, so a default reads as undefined; module,
 * connection and operation faults sit at 1 to 11, symbol-file and source faults at 15 to 23. Equal
 * values compare equal whatever name set them, and formatting may print any alias of a value.
 */
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Values jump from 11 to 15, so 12 to 14 have no member. LastErrorCodeNotUsed is 24, one past
    /// UserCodeCausedException.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Unknown shares this zero.
        /// </summary>
        Undefined = 0,
        InvalidXmlModuleDescription = 1,
        ExtentionModuleMissing = 2,
        ExtentionModuleIncompatible = 3,
        InvalidFormat = 4,
        InternalMissUseOfModuleInterface = 5,
        /// <summary>
        /// Every connection and parameter alias, BrickSystemInvalidParameter and
        /// InvalidParameterValue included, equals 6, so a bad parameter and a failed connection
        /// look alike by value.
        /// </summary>
        InvalideModuleConnection = 6,
        NoModuleFound = 7,
        /// <summary>
        /// Dump and serialisation errors share 8.
        /// </summary>
        LinkDumpError = 8,
        /// <summary>
        /// BadFileFormat and the other file-format aliases compare equal to 15.
        /// </summary>
        InvalidSymbolFile = 15,
        SourceVersionNotSupported = 16,
        /// <summary>
        /// Data, load, mapping and naming problems in a source all give 17.
        /// </summary>
        SourceDataNotSupported = 17,
        InvalidSymbolsContainer = 18,
        SymbolsContainerNotFound = 19,
        ReadExceptionInSymbolFile = 20,
        CantWriteSymbolFile = 21,
        SymbolSourceNotGrantedAccess = 22,
        UserCodeCausedException = 23,
        /// <summary>
        /// As an exclusive upper bound it covers 0 to 23, and a range check on it still accepts 12
        /// to 14.
        /// </summary>
        LastErrorCodeNotUsed = 24,
        // Names the format modules use for these values (one value where two names mean one thing).
        Unknown = Undefined,
        InvalidConnection = InvalideModuleConnection, InvalidConnectionObject = InvalideModuleConnection, InvalidConnectionType = InvalideModuleConnection, InvalidConnectionData = InvalideModuleConnection, ConnectionInformationError = InvalideModuleConnection, NoConnection = InvalideModuleConnection, ConnectionFailed = InvalideModuleConnection, BrickSystemInvalidParameter = InvalideModuleConnection, InvalidParameterValue = InvalideModuleConnection,
        ErrorForDump = LinkDumpError, SerialisationError = LinkDumpError,
        /// <summary>
        /// Declared after LastErrorCodeNotUsed yet valued 9; enum values compare by number, not by
        /// declaration order, so the bound at 24 still covers 9 to 11.
        /// </summary>
        InternalError = 9,
        InternalFormatModuleError = InternalError, CoreError = InternalError, FormatSpecificError = InternalError, ModuleCustumError = InternalError, ExceptionInApplication = InternalError,
        /// <summary>
        /// Update, unsupported-operation and invalid-request names all give 10.
        /// </summary>
        OperationFailed = 10,
        EndedOnError = OperationFailed, ErrorStatus = OperationFailed, UpdateFailed = OperationFailed, FailedUpdade = OperationFailed, UpdateException = OperationFailed, UnsupportedOperation = OperationFailed, InvalidUserRequest = OperationFailed,
        /// <summary>
        /// Both limit-reached aliases share 11, the top of the lower block.
        /// </summary>
        CapacityReached = 11,
        CollectSymbolFailedBricksReachesItsLimits = CapacityReached, CreatesSymbolsFailedBricksReachesItsLimits = CapacityReached,
        BadFileFormat = InvalidSymbolFile, BadFormatSourceFile = InvalidSymbolFile, FileIsNotSupported = InvalidSymbolFile, InvalidFile = InvalidSymbolFile, InvalidOrEmptySymbolsFile = InvalidSymbolFile, SourceParsingFailed = InvalidSymbolFile, eErrorCodeFileFormatIssue = InvalidSymbolFile,
        IncompatibleVersion = SourceVersionNotSupported, UnsupportedVersion = SourceVersionNotSupported,
        InvalidData = SourceDataNotSupported, InvalidDataFormat = SourceDataNotSupported, InvalidSourceData = SourceDataNotSupported, SourceDataInvalid = SourceDataNotSupported, DataTypeInvalid = SourceDataNotSupported, SUS_BadSymbolsDataKind = SourceDataNotSupported, ImportedDataCheck = SourceDataNotSupported, InvalidLoad = SourceDataNotSupported, DataLoadError = SourceDataNotSupported, DataLoadingError = SourceDataNotSupported, DataTypeLoadError = SourceDataNotSupported, MissingExpectedDataType = SourceDataNotSupported, SourceDeclarationInvalid = SourceDataNotSupported, SymbolNameError = SourceDataNotSupported, ErrorRequestId = SourceDataNotSupported, CustomerReconfigurationNeeded = SourceDataNotSupported, eErrorCodeDataMappingIssue = SourceDataNotSupported,
        /// <summary>
        /// File-not-found aliases share 19 with the container-not-found code.
        /// </summary>
        FileNotFound = SymbolsContainerNotFound, ModuleCantFindFile = SymbolsContainerNotFound, MissingASourceFile = SymbolsContainerNotFound,
        DataReadError = ReadExceptionInSymbolFile, ReadFileError = ReadExceptionInSymbolFile, ErrorOnFile = ReadExceptionInSymbolFile, SourceReadingError = ReadExceptionInSymbolFile, ReadInterupted = ReadExceptionInSymbolFile,
        /// <summary>
        /// Publish and destination errors share 21 with write failures.
        /// </summary>
        CannotWriteFile = CantWriteSymbolFile, CannotWriteFileBusyFile = CantWriteSymbolFile, SUSFailedToOpenForWrite = CantWriteSymbolFile, PublishError = CantWriteSymbolFile, ConnectionErrorOnPublishing = CantWriteSymbolFile, DestinationError = CantWriteSymbolFile,
        FileAccess = SymbolSourceNotGrantedAccess, WrongPassWord = SymbolSourceNotGrantedAccess,
        UserCallbackRaisesAnException = UserCodeCausedException
    }
}
