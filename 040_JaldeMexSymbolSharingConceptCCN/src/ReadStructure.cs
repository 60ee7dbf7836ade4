/*
 * A list of field descriptions whose disposal only empties it.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing.ConceptCCN
{
    internal class ReadStructure : List<SourceFieldDescription>, IDisposable
    {
        #region public methods
        public void Dispose()
        {
            // Disposal frees nothing else; the list stays usable and can be refilled.
            this.Clear();
        }
        #endregion
    }
}
