/*
 * Holds a module's name, parent name and flags; RooteModuleName is static, so one value is shared
 * by all instances.
 */
using JaldeMex.SymbolSharing.L5KFormat;

namespace JaldeMex.SymbolSharing
{
    public class L5KModule
    {
        public static string RooteModuleName { get; set; }
        public string ModuleName { get; set; }
        public string ModuleParentName { get; set; }
        public bool HasSubModules { get; set; }
        public bool IsUpdated { get; set; }
    }
}
