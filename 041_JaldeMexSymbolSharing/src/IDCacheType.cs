/*
 * Seven ID categories numbered 0 to 6; the default is Symbol.
 */
namespace JaldeMex.SymbolSharing
{
    public enum IDCacheType
    {
        Symbol = 0,
        SymbolGroup = 1,
        SymbolSubItem = 2,
        DataType = 3,
        DataTypeGroup = 4,
        DataTypeSubItem = 5,
        ArrayDimension = 6,
    }
}
