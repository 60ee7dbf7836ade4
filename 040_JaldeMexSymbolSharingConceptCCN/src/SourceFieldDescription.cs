/*
 * A plain record of one field's name, type name and original type name.
 */
namespace JaldeMex.SymbolSharing.ConceptCCN
{
    internal class SourceFieldDescription
    {
        public string FieldName;
        public string FieldTypeName;
        public string OriginalTypeName;
    }
}
