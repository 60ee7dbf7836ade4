namespace Domain.Core.VariableManagement.ImportExport
{
    /// <summary>
    /// Resource keys of the texts the variable import reports as progress, errors and invalid items;
    /// each key is its own name.
    /// </summary>
    internal static class StringResources
    {
        public const string TXT_IMPORT_READING_FILE = nameof(TXT_IMPORT_READING_FILE);
        public const string ERROR_MESSAGE_UNSUCCESS_IMPORT = nameof(ERROR_MESSAGE_UNSUCCESS_IMPORT);
        public const string TXT_IMPORT_INVALID_NAME = nameof(TXT_IMPORT_INVALID_NAME);
        public const string TXT_IMPORT_TYPE_NOT_SUPPORTED = nameof(TXT_IMPORT_TYPE_NOT_SUPPORTED);
        public const string TXT_IMPORT_INVALID_ARRAY_DIMENSION = nameof(TXT_IMPORT_INVALID_ARRAY_DIMENSION);
        public const string TXT_IMPORT_INVALID_DATA_TYPE = nameof(TXT_IMPORT_INVALID_DATA_TYPE);
    }
}
