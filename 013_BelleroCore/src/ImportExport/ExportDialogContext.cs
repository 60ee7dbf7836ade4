/*
 * Carries the export choices made in the dialog, the destination path, delimiter key and extension
 * key, back to the caller.
 */
namespace Bellero.Core.ImportExport
{
    using ApplicationServices;

    public class ExportDialogContext : DialogContext
    {
        #region Properties

        public string Destination { get; set; }

        public string Delimiter { get; set; }

        public string Extension { get; set; }

        #endregion
    }
}
