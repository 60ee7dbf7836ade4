/*
 * String constants used as names during import. Each value equals its constant's name. Renaming a
 * constant needs its literal changed too, except IgnoredFolders, which follows automatically
 * through nameof. Any lookup keyed by these strings must match exactly.
 */
namespace Domain.Core.ImportExport;

public static class ImportHelper
{
    public const string Name = "Name";
    public const string WStringVariable = "WStringVariable";
    public const string ArrayDimension = "ArrayDimension";
    public const string Structure = "Structure";
    public const string DataType = "DataType";
    public const string VariableDataType = "VariableDataType";
    public const string XsyVariable = "XsyVariable";
    public const string UnityProVariable = "UnityProVariable";
    public const string InvalidStringLength = "InvalidStringLength";
    public const string ScanRateUpdate = "ScanRateUpdate";
    public const string AlarmGroupUpdate = "AlarmGroupUpdate";
    public const string LoggingGroupUpdate = "LoggingGroupUpdate";
    public const string IgnoredFolders = nameof(IgnoredFolders);
}
