namespace Domain.Core.ImportExport
{
    /// <summary>
    /// Extension form of the CSV cell formatting, for code that builds export rows itself.
    /// </summary>
    internal static class CsvExportExtensions
    {
        /// <summary>
        /// The value as a quoted CSV cell; see <see cref="CsvExporterBase.GetExportableString"/>.
        /// </summary>
        public static string GetExportableString(this string inputValue) => CsvExporterBase.GetExportableString(inputValue);
    }
}
