namespace Bellero.Core.ImportExport
{
    using ApplicationServices;
    using Domain.Core.ImportExport;

    /// <summary>
    /// Result of an import dialog: the chosen source path and how the imported objects meet the
    /// existing ones.
    /// </summary>
    public class ImportDialogContext : DialogContext
    {
        #region Properties

        public string Destination { get; set; }

        public ImportOption ImportOption { get; set; }

        #endregion
    }
}
