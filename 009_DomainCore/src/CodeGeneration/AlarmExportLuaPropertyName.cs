/*
 * Builds dotted paths from AlarmExportLuaConstants by string concatenation, which C# evaluates at
 * compile time, so each result is still a const.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class AlarmExportLuaPropertyName
    {
        /// <summary>
        /// WriteDataTo is written as a literal path and has no leaf constant behind it.
        /// </summary>
        internal const string WriteDataTo = "ExportData.WriteDataTo";
        internal const string Enabled = "ExportData." + AlarmExportLuaConstants.Enabled;
        internal const string AppendDateTime = "ExportData." + AlarmExportLuaConstants.AppendDateTime;
        internal const string DetectModification = "ExportData." + AlarmExportLuaConstants.DetectModification;
        internal const string FolderName = "ExportData." + AlarmExportLuaConstants.FolderName;
        internal const string OutputFileName = "ExportData." + AlarmExportLuaConstants.OutputFileName;
        /// <summary>
        /// Status names go under ExportStatus, not ExportData: SaveStatus becomes
        /// "ExportStatus.SaveStatus".
        /// </summary>
        internal const string SaveStatus = "ExportStatus." + AlarmExportLuaConstants.SaveStatus;
        internal const string ErrorStatus = "ExportStatus." + AlarmExportLuaConstants.ErrorStatus;
    }
}
