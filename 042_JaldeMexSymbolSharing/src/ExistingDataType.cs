using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A data type already in the link when an update starts; HasBeenUpdated keeps it from the final cleaning.
    /// </summary>
    public class ExistingDataType
    {
        public DataTypeBase TheDataType;
        public bool HasBeenUpdated;
    }

    /// <summary>
    /// A symbol or symbols group already in the link when an update starts; HasBeenUpdated keeps it from the final
    /// cleaning.
    /// </summary>
    public class ExistingSymbolListItem
    {
        public SymbolsListItem TheSymbol;
        public bool HasBeenUpdated;
    }

    /// <summary>
    /// A symbol node of the file collected before the symbols are loaded or updated.
    /// </summary>
    public class FutureSymbol
    {
        public XmlNode SourceLocation;
        /// <summary>
        /// Address path of the owner ("" for a root node)
        /// </summary>
        public string AddressPath;
        public string ResolvingKey;
    }
}
