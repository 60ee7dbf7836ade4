/*
 * Key names for variable import and export; each value equals its field name.
 */
namespace Domain.Core.Modules.VariableManagement.ImportExport
{
    public static class VariableImportConstants
    {
        public const string VariableType = "VariableType";
        public const string Variable = "Variable";
    }
}
