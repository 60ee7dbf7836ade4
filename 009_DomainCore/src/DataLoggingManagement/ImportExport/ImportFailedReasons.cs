namespace Domain.Core.DataLoggingManagement.ImportExport
{
    /// <summary>
    /// Status codes of a failed logging import (<see cref="Domain.Core.ImportExport.ImportResult.Status"/>);
    /// like the other importers, a failure is 1.
    /// </summary>
    internal static class ImportFailedReasons
    {
        /// <summary>
        /// The file held no row that could be imported.
        /// </summary>
        public const int InvalidDataInFile = 1;
    }
}
