/*
 * Version strings for each kind of CSV file. All four are "2.0".
 */
namespace Domain.Core.ImportExport;

public static class CSVFileVersions
{
    public const string VariableFileVersion = "2.0";
    public const string RecipeFileVersion = "2.0";
    public const string DataLoggingFileVersion = "2.0";
    public const string LanguageFileVersion = "2.0";
}
