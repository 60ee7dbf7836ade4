using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.SymbolSharing.M800Format;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class used to retry the pre existing data type's list from loading contextn is any
    /// </summary>
    public class ExistingDataType
    {
        public DataTypeBase TheDataType;
        public bool HasBeenUpdated;
    }

    /// <summary>
    /// Class used to retry the pre existing sybol's list from loading context
    /// </summary>
    public class ExistingSymbolListItem
    {
        public Symbol TheSymbol;
        public bool HasBeenUpdated;
    }

    /// <summary>
    /// Class used to register a Symbol being currebtly processed
    /// </summary>
    public class FutureSymbol
    {
        public String SymbolName { get; set; }
        public String DataTypeName { get; set; }
        public M800Module Module { get; set; }
        public AccessMode AccessMode { get; set; }
        public Dictionary<String, string> Description { get; set; }
        public bool Done { get; set; }
        public bool IsSubSectionSymbol { get; set; }
        public String GroupName { get; set; }  // For S_Section type symbols
        public bool IsAlias { get; set; }

        /// <summary>
        /// Prefixes the module name with a dot when a named module is set, so equal symbol names in
        /// different modules get distinct keys.
        /// </summary>
        public string ResolvingKey
        {
            get
            {
                string KeyTry = SymbolName;
                if ((Module != null) && ! String.IsNullOrEmpty(Module.ModuleName))
                {
                    KeyTry = Module.ModuleName + "." + SymbolName;
                }
                return KeyTry;
            }
        }

        /// <summary>
        /// Uses the group's full name as prefix, e.g. group "A.B" and symbol "X" give "A.B.X"; with
        /// no group the bare symbol name is returned.
        /// </summary>
        public string GetResolvingKey(SymbolsGroup TheSymbolsGroup)
        {
            string KeyTry = SymbolName;
            if (TheSymbolsGroup != null)
            {
                KeyTry = String.Join(".", TheSymbolsGroup.FullName, SymbolName);
            }
            return KeyTry;
        }
    }

    /// <summary>
    /// Helper to manage module naming, as RsLogix / module are coded at instance level ...
    /// </summary>
    public class M800Module
    {
        /// <summary>
        /// Static, so one root name is shared by every module instance.
        /// </summary>
        public static String RooteModuleName { get; set; } // will allow to reduce modules names in pseudo tags
        public String ModuleName { get; set; } // The module's name, the root module is named Modules, if needed
        public string ModuleParentName { get; set; } // the réf to our parent module
        public bool HasSubModules { get; set; }  // module has SubModules
        public bool IsUpdated { get; set; }  // if some one write/read from within this module
    }

}
