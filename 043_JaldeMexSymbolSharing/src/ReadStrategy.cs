/*
 * A value struct of read options: each of ten Read flags pairs with a short column-number field,
 * and two further flags concern only addresses.
 */
namespace JaldeMex.SymbolSharing
{
    public struct ReadStrategy
    {
        public bool ReadID;
        public bool ReadName;
        public bool ReadAddress;
        public bool ReadTypeKind;
        public bool ReadAttachedTypeID;
        public bool ReadAttachedTypeName;
        public bool ReadGlobalType;
        public bool ReadStringLength;
        public bool ReadComment;
        public bool ReadAccessMode;
        public bool AddressAsUnlocatedByName;
        public bool PostUnlocatedAddressCalculus;
        /// <summary>
        /// In a default instance every flag is false and every column is zero, so column zero
        /// cannot be told apart from an unset column.
        /// </summary>
        public short AddressColumn;
        public short IDColumn;
        public short NameColumn;
        public short TypeKindColumn;
        public short AttachedTypeIDColumn;
        /// <summary>
        /// This column goes with ReadAttachedTypeName.
        /// </summary>
        public short AttachedTypeColumn;
        public short GlobalTypeColumn;
        public short StringLengthColumn;
        public short CommentColumn;
        public short AccessModeColumn;
    }
}
