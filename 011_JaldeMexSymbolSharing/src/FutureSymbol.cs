using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A variable of the source collected during an update, waiting to be matched with an existing symbol by its
    /// resolving key (name or invariant ID).
    /// </summary>
    public class FutureSymbol
    {
        public string ResolvingKey;
        public XmlNode TheSymbolDefinition;
        public SymbolsGroup GroupOwner;
        public ValueModificationRate TargetRate;
        public AccessMode TargetAccess;
    }
}
