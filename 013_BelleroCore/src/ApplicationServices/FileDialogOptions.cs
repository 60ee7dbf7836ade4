namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Options of the file and folder dialogs: the file type filter and the folder to open in.
    /// </summary>
    public class FileDialogOptions
    {
        public string Filter { get; set; }

        public string InitialDirectory { get; set; }
    }
}
