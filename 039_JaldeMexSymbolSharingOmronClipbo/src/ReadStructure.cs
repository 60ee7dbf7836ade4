/*
 * A field description list that Dispose empties, so a using block clears it on exit.
 */
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing.OmronClipboard
{
    class ReadStructure : List<SourceFieldDescription>, System.IDisposable
    {
        public ReadStructure()
        {
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
