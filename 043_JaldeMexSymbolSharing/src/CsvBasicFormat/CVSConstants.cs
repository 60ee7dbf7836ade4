/*
 * Two enumerations: one names three text encodings for a file, the other names the kinds of cell a
 * record can hold.
 */
namespace JaldeMex.SymbolSharing.CsvBasicFormat
{
    public enum CVSFileEncoding
    {
        ASCII,
        Unicode,
        SHIFT_JS
    }

    public enum RecordCellType
    {
        ID,
        Name,
        FullName,
        OwnerGroupName,
        DefaultComment,
        TypeKing,
        AttachedTypeID,
        AttachedTypeName,
        GlobalType,
        NetworkAddress,
        Indirection,
        UnifiedAddress,
        UnlocatedAddress,
        RecordLength,
        StringLength,
        AccessMode,
        NA
    }
}
