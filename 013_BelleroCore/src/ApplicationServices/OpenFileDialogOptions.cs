/*
 * Extends the file dialog options with a flag that allows selecting several files.
 */
namespace Bellero.Core.ApplicationServices
{
    public class OpenFileDialogOptions : FileDialogOptions
    {
        public bool IsMultipleFileSelectionRequired { get; set; }
    }
}
