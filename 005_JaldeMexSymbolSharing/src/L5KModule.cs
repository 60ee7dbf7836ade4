using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Utility to hanlde a module
    /// </summary>
    public class L5KModule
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
        public L5KModule()
        {

        }
    }
}
