namespace Domain.Core.DataLoggingManagement.ImportExport
{
    /// <summary>
    /// Status codes of a successful logging import (<see cref="Domain.Core.ImportExport.ImportResult.Status"/>);
    /// like the other importers, success is 0.
    /// </summary>
    internal static class ImportSuccessReason
    {
        /// <summary>
        /// The imported records were saved.
        /// </summary>
        public const int SavedSuccessfully = 0;
    }
}
