/*
 * Builds the root folder of the project cache from two optional application settings, and falls
 * back to the local application data folder.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System;
    using System.Configuration;
    using System.IO;

    /// <summary>
    /// Defines the <see cref="ProjectCachePathHelper" />.
    /// </summary>
    public static class ProjectCachePathHelper
    {
        private const string Temp = "Temp";
        private const string TempFolderName = "TempFolderName";
        private static readonly string FolderName;

        static ProjectCachePathHelper()
        {
            // The folder name is read once, at type initialization, while UserTempDirectory is
            // read on every call.
            FolderName = GetTempFolderName();
        }

        private static string GetTempFolderName()
        {
            return ConfigurationManager.AppSettings[TempFolderName] ?? string.Empty;
        }

        /// <summary>
        /// The GetProjectCacheRootPath.
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public static string GetProjectCacheRootPath()
        {
            // The result ends with a separator. For example, with both settings missing it is the
            // local application data folder followed by Temp, because Path.Combine skips the empty
            // name.
            return Path.Combine(GetUserTempDirectory(), FolderName, Temp) + Path.DirectorySeparatorChar;
        }

        private static string GetUserTempDirectory()
        {
            var userTempDirectory = ConfigurationManager.AppSettings["UserTempDirectory"];

            if (string.IsNullOrEmpty(userTempDirectory))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            return userTempDirectory;
        }
    }
}
