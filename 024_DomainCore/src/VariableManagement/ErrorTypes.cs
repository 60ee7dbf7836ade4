namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Kinds of error rows a symbol file reader hands to the variable import, and kinds of invalid
    /// items the import reports. Error rows carry the name in their "ErrorType" column.
    /// </summary>
    public enum ErrorTypes
    {
        DataType,
        VariableDataType,
        DataTypeInvalid,
        DataTypeNotSupported,
        XsyVariable,
        UnityProVariable,
        WStringVariable,
        BooleanVariablesNotAllowed,
        AppendMembersToAddress,
        InvalidStringLength,
        FileImportFailedVersionNotSupported
    }
}
