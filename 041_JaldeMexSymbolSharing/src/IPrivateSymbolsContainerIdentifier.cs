using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class to hold a private symbols container serial string (build by the module to compare and a serializer), more than one per source, may happen with differen format and in this
    /// case each one must implements a light class deriving from this class to manage it's own serialization/derialization process
    /// </summary>
    public interface IPrivateSymbolsContainerIdentifier
    {
        /// <summary>
        /// Initialize a symbol container from a serial string
        /// </summary>
        /// <param name="Value">Serial string</param>
        void FromSerialString(string Value);
    }
}
