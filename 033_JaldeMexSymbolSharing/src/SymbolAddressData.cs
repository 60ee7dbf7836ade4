/*
 * Holds a located address: its text, locating type, block number, offset and bit offset.
 */
namespace JaldeMex.SymbolSharing
{
    class SymbolAddressData
    {
        public string LocatedAddress = "";
        public LocatingType LocatedType;
        public uint BlockNumber;
        public uint Offset;
        public uint BitOffset;
    }
}
