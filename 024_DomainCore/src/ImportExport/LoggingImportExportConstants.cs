/*
 * Internal strings for logging import and export: a type-marker prefix that ends in a colon, an
 * export name, and two error messages.
 */
namespace Domain.Core.ImportExport;

internal static class LoggingImportExportConstants
{
    internal const string ExportType = "ExportType:";
    internal const string LoggingExport = nameof(LoggingExport);
    internal const string LoggingDataNotPresent = "Logging data not present in the file";
    internal const string NoValidFileFound = "No valid file found for import";
}
