namespace Bellero.Core.ImportExport
{
    using System;
    using System.IO;

    /// <summary>
    /// The folder the import dialogs open in: the last place the user picked in this session, the
    /// Documents folder before that.
    /// </summary>
    public static class DefaultFolderPath
    {
        private static string _initialFolderPath;

        public static string GetInitialFolderPath()
        {
            return _initialFolderPath ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// A file path keeps its folder; a folder path is kept as it is.
        /// </summary>
        public static void SetInitialFolderPath(string path, bool isFilePath = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            _initialFolderPath = isFilePath ? Path.GetDirectoryName(path) : path;
        }
    }
}
