using System;
using System.Linq;
using Accon.AGLink.AGL4;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A symbol read from the source, waiting for a final name before it is created in the target
    /// project.
    /// </summary>
    internal class FutureSymbol
    {
        public string ResolvingKey;///< Unique key used to identify a symbol, necessary to resolve all array bloc occurencies and other symbols, to only one reference
        public IntPtr SymbolNodeHandle;
        public string IECName;          /// <summary>Candidate name for the symbol from the source, before it is accepted into the target project</summary>
        public SystemType Format;///< Format of the symbol
        public SymbolsGroup Parent;
        public string ContainerName; ///< To hold the name of the container normalized for TIA (replacement of space, slash
        public string Address;
        private string _TIAName;
        /// <summary>
        /// An empty or null stored name falls back to IECName.
        /// </summary>
        public string TIAName { get { if (String.IsNullOrEmpty(_TIAName)) return IECName; else return _TIAName; } set { _TIAName = value; } }
        /// <summary>
        /// True only when a TIAName was explicitly set and it differs from IECName.
        /// </summary>
        public bool OriginalNameChanged { get { return (this._TIAName != null && this._TIAName != IECName); } }
        public bool Renamed; ///< To tell if a renaming algorithm was applied, necessary for the release 1.2 since symbols cannot be renamed
        public JaldeMex.SymbolSharing.DataExtension.DataStateQuality DefinitionQuality;
    }
}
