/*
 * Leaf names for alarm export properties. AlarmExportLuaPropertyName builds dotted paths from most
 * of them, so renaming one here changes those paths as well.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class AlarmExportLuaConstants
    {
        internal const string Enabled = "Enabled";
        internal const string Location = "Location";
        internal const string AppendDateTime = "AppendDateTime";
        internal const string DetectModification = "DetectModification";
        internal const string FolderName = "FolderName";
        internal const string OutputFileName = "OutputFileName";
        internal const string SaveStatus = "SaveStatus";
        internal const string ErrorStatus = "ErrorStatus";
    }
}
