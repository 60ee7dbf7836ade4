using System;
using System.Collections.Generic;
using JaldeMex.SymbolSharing.L5KFormat;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Wraps a data type already known to the caller together with an update flag.
    /// </summary>
    public class ExistingDataType
    {
        public DataTypeBase TheDataType;
        // used to track datatype updates so that they can be returned to the server
        public bool HasBeenUpdated;
    }

    /// <summary>
    /// Wraps an existing symbol together with an update flag.
    /// </summary>
    public class ExistingSymbolListItem
    {
        public Symbol TheSymbol;
        // used to track symbols updates so that they can be returned to the server
        public bool HasBeenUpdated;
    }

    /// <summary>
    /// A symbol collected from the file before it is created; Done marks it as processed.
    /// </summary>
    public class FutureSymbol
    {
        public string SymbolName { get; set; }
        public string DataTypeName { get; set; }
        public SectionMember SymbolDefinition;
        public L5KModule Module { get; set; }
        public AccessMode AccessMode { get; set; }
        public Dictionary<string, string> Description { get; set; }
        public bool Done { get; set; }
        public bool IsSubSectionSymbol { get; set; }
        public string GroupName { get; set; }
        public bool IsAlias { get; set; }

        /// <summary>
        /// In L5K Unic key for working dictionnary is the name of the element; 
        /// instead of Fenlevio propmpage where the unic key wass a pseudo GUID. 
        /// To build a smae agnostic lib we decide to make common behavior
        /// </summary>
        public string ResolvingKey
        {
            // A module with a name prefixes the symbol, e.g. module "Rack1" and symbol "Speed"
            // give "Rack1.Speed"; otherwise the bare symbol name is the key.
            get
            {
                if (Module != null)
                {
                    if (String.IsNullOrEmpty(Module.ModuleName))
                        return SymbolName;
                    else
                        return Module.ModuleName + "." + SymbolName;
                }
                else
                    return SymbolName;
            }
        }


        /// <summary>
        /// Uses the group's full name instead of the module, e.g. group "Line.Cell" and symbol
        /// "Speed" give "Line.Cell.Speed".
        /// </summary>
        public string GetResolvingKey(SymbolsGroup TheSymbolsGroup)
        {
            if (TheSymbolsGroup != null)
            {
                return String.Join(".", TheSymbolsGroup.FullName, SymbolName);
            }
            else
                return SymbolName;
        }
    }
}
