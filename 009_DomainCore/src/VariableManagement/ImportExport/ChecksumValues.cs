namespace Domain.Core.VariableManagement.ImportExport
{
    /// <summary>
    /// Keys of the equipment checksum values that a symbol file import carries over from the file's
    /// columns of the same names.
    /// </summary>
    internal enum ChecksumValues
    {
        SL_AID,
        SL_CID,
        SL_DID,
        SL_LID,
        SL_MID,
        SL_USESCOMPLEXTYPE
    }
}
