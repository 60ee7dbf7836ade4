using System.Collections.Generic;
using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A symbol found in the source file
    /// </summary>
    public class FutureSymbol
    {
        /// <summary>
        /// ResolvingKey Read Only property
        /// </summary>
        public string ResolvingKey
        {
            get
            {
                // With no module, or a module with a null or empty name, the key is the bare
                // symbol name, e.g. "Speed"; a named module gives "Drive1.Speed".
                if (null != Module)
                {
                    if (string.IsNullOrEmpty(Module.ModuleName))
                    {
                        return SymbolName;
                    }
                    else
                    {
                        // Keys of module symbols are qualified with the module name so the same
                        // symbol name under two modules does not collide.
                        return Module.ModuleName + "." + SymbolName;
                    }
                }
                return SymbolName;
            }
        }
        /// <summary>
        /// SymbolName
        /// </summary>
        public string SymbolName { get; set; }
        /// <summary>
        /// DataTypeName
        /// </summary>
        public string DataTypeName { get; set; }
        /// <summary>
        /// Module
        /// </summary>
        public L5XModule Module { get; set; }
        /// <summary>
        /// AccessMode
        /// </summary>
        public AccessMode AccessMode { get; set; }
        /// <summary>
        /// Description
        /// </summary>
        public Dictionary<string, string> Description { get; set; }
        /// <summary>
        /// XmlNodeLocation
        /// </summary>
        public XmlNode SymbolDefinition;
        /// <summary>
        /// Done
        /// </summary>
        public bool Done { get; set; }
        /// <summary>
        /// IsSubSectionSymbol
        /// </summary>
        public bool IsSubSectionSymbol { get; set; }
        /// <summary>
        /// if IsSubSectionSymbol is true then GroupName holds the name of the Subsection
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// Indicates whether the symbol is an alias or not
        /// </summary>
        public bool IsAlias { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public FutureSymbol()
        {

        }
    }
}
