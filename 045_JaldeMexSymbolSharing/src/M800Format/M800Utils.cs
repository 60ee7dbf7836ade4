/*
 * Holds a static class declaring one private delegate taking a string.
 */
namespace JaldeMex.SymbolSharing.M800Format
{
    public static class M800Utils
    {
        private delegate void FillSectionOperation(string WithLine);
    }
}
