using System.Diagnostics;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Keep track of symbols that are with dependancies not already resolved
    /// </summary>
    [DebuggerDisplay("Key = {ResolvingKey}, Name :{SymbolName} , Is :{TheSymbolDefinition}")]
    public class FutureSymbol
    {
        /// <summary>
        /// Typed as object, so callers must know the concrete definition type before casting.
        /// </summary>
        public object TheSymbolDefinition;
        /// <summary>
        /// Key used to resolve the symbol once its dependencies have loaded.
        /// </summary>
        public string ResolvingKey;
        public string SymbolName;
        public string GroupName;
    }
}
