/*
 * A plain data holder pairing a field name with two type name strings.
 */
namespace JaldeMex.SymbolSharing.OmronClipboard
{
    class SourceFieldDescription
    {
        public string FieldName;
        public string FieldTypeName;
        public string OriginalTypeName;
    }
}
