/*
 * Classifies what went wrong in a data exchange: base codes 0 to 15 for failures plus NoError,
 * with every format-specific name folded onto one of them. Aliases share values, so a code set
 * under a module's name, say FileReadError, compares equal to SourceAccessError and may print as
 * any name of that value.
 */
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// SourceFormatError is 0, so a default value reads as that error. NoError (16) is the only
    /// member meaning success.
    /// </summary>
    public enum DataExchangeErrorCode
    {
        /// <summary>
        /// Parse, syntax, XML and configuration-file names all share 0, including
        /// ConfigurationFileParseWarning, so by value that warning reads as this error.
        /// </summary>
        SourceFormatError = 0,
        /// <summary>
        /// Read, I/O, credential and connection failures share 1, so a wrong credential and an
        /// unreadable file give the same number.
        /// </summary>
        SourceAccessError = 1,
        ContainerNotFound = 2,
        DataTypeNotFound = 3,
        DataTypeGroupeDefinitionError = 4,
        /// <summary>
        /// Field mismatches and an invalid array size share 5 with other type-definition errors.
        /// </summary>
        DataTypeDefinitionError = 5,
        SymbolGroupDefinitionError = 6,
        /// <summary>
        /// Item ID, data and get/set problems collapse to 7, including the
        /// SetDataIncompatibilityWarning name.
        /// </summary>
        SymbolDefinitionError = 7,
        UnitScalingError = 8,
        BitDefinitionError = 9,
        NoSymbolFound = 10,
        /// <summary>
        /// Duplicate item IDs, names and child names all give 11, while duplicate types stay apart
        /// at 12.
        /// </summary>
        DuplicateSymbolInSource = 11,
        DuplicateDataTypeInSource = 12,
        /// <summary>
        /// Unsupported conversions, addressing, versions and references share 13.
        /// </summary>
        DefinitionNotSupported = 13,
        ExcpetionInUserCode = 14,
        /// <summary>
        /// Write, mapping, destination and parameter failures share 15, and so does Unknown, so an
        /// unknown cause reads as an external failure.
        /// </summary>
        ExternalOperationFailed = 15,
        // Names the format modules use for these values (one value where two names mean one thing).
        ContentFormat = SourceFormatError, DE_ILLFORMATED_FILE = SourceFormatError, FileFormatError = SourceFormatError, FileParsingError = SourceFormatError, InvalidFormatError = SourceFormatError, InvalidDataFormat = SourceFormatError, SyntaxErrors = SourceFormatError, XmlParsingError = SourceFormatError, TypeParsingError = SourceFormatError, ConfigurationFilesCorrupted = SourceFormatError, ConfigurationFileParseError = SourceFormatError, ConfigurationFileParseWarning = SourceFormatError, Default = SourceFormatError,
        FileAccess = SourceAccessError, DataAccessError = SourceAccessError, DE_READ_ERROR = SourceAccessError, FileReadError = SourceAccessError, FileReadWriteError = SourceAccessError, IOError = SourceAccessError, ReadingError = SourceAccessError, InvalidAccessCredential = SourceAccessError, ConnectionError = SourceAccessError, SourceError = SourceAccessError, SourceLoadingError = SourceAccessError, FileTransferFailure = SourceAccessError,
        MissingDataType = DataTypeNotFound, StructureNotFound = DataTypeNotFound,
        StructureFieldNotFound = DataTypeDefinitionError, FieldValueTypeDoesNotMatchDefinition = DataTypeDefinitionError, E_OmronError_InvalidArraySize = DataTypeDefinitionError,
        DE_INVALID_GROUP = SymbolGroupDefinitionError,
        SymbolCreation = SymbolDefinitionError, SymbolDefinition = SymbolDefinitionError, SymbolError = SymbolDefinitionError, InvalidItemID = SymbolDefinitionError, InvalidData = SymbolDefinitionError, DE_INVALID_DATA = SymbolDefinitionError, GetDataError = SymbolDefinitionError, SetDataIncompatibilityWarning = SymbolDefinitionError, E_OmronError_InvalidItemContent = SymbolDefinitionError,
        SymbolNotFound = NoSymbolFound,
        DuplicateItemIdError = DuplicateSymbolInSource, DuplicateItemNameError = DuplicateSymbolInSource, SymbolChildDuplicateName = DuplicateSymbolInSource,
        DataTypeAlreadyExists = DuplicateDataTypeInSource,
        ConvertionUnsupported = DefinitionNotSupported, UnsupportedAddressing = DefinitionNotSupported, UnsupportedVersionError = DefinitionNotSupported, DataNotAccreditedForThisOperation = DefinitionNotSupported, UnauthorizedReference = DefinitionNotSupported, ReferencingIssues = DefinitionNotSupported,
        UserCodeError = ExcpetionInUserCode, ApplicationException = ExcpetionInUserCode,
        MiscellaneousFailure = ExternalOperationFailed, EngineError = ExternalOperationFailed, ModuleError = ExternalOperationFailed, InternalError = ExternalOperationFailed, ImportError = ExternalOperationFailed, MappingFailed = ExternalOperationFailed, ListItemCreationError = ExternalOperationFailed, NoSuccessfulDataExchangeFromDevice = ExternalOperationFailed, NoSuccessfulDataExchangeWithMissingData = ExternalOperationFailed, InErrorDataMayBeUnconsistent = ExternalOperationFailed, NotSaved = ExternalOperationFailed, OverwritingError = ExternalOperationFailed, WriteError = ExternalOperationFailed, InvalidDestinationConnection = ExternalOperationFailed, DestinationAccessError = ExternalOperationFailed, InvalidUserRequest = ExternalOperationFailed, ParameterError = ExternalOperationFailed, Unknown = ExternalOperationFailed,
        /// <summary>
        /// Above every failure value, so code &lt; NoError (16) holds for each failure defined
        /// here.
        /// </summary>
        NoError = 16
    }
}
