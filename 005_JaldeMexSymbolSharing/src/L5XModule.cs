using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Utility to handle a module
    /// </summary>
    public class L5XModule
    {
        /// <summary>
        /// RooteModuleName
        /// </summary>
        public static string RooteModuleName { get; set; }
        /// <summary>
        /// ModuleName
        /// </summary>
        public String ModuleName { get; set; }
        /// <summary>
        /// ModuleParentName
        /// </summary>
        public String ModuleParentName { get; set; }
        /// <summary>
        /// HasSubModules
        /// </summary>
        public Boolean HasSubModules { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public L5XModule()
        {

        }
    }
}
