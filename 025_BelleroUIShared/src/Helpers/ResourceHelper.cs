/*
 * Holds the application language, finds WPF resources, reads embedded assembly resources and
 * checks whether files can be opened. The language starts as "en-US" and is read by
 * ApplicationLanguageState, and GetResourceStream supplies CopyFromResourceFileToLocalFile.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    using Defines;

    public static class ResourceHelper
    {
        private static string _applicationLanguage;
        /// <summary>
        /// Application.Current, cached once it has been non-null.
        /// </summary>
        private static Application _sourceApplication;

        static ResourceHelper()
        {
            _applicationLanguage = "en-US";
        }

        public static string ApplicationLanguage
        {
            get
            {
                return _applicationLanguage;
            }
            set
            {
                _applicationLanguage = value;
            }
        }

        public static void CopyFromResourceFileToLocalFile(Assembly assembly, string resourceFile, string fullPathOfLocalFile)
        {
            // Copies the resource as text and overwrites the target. When no resource name
            // matches, the stream is Stream.Null and an empty file is written.
            using var sr = new StreamReader(GetResourceStream(assembly, resourceFile));
            using var sw = new StreamWriter(fullPathOfLocalFile);
            sw.Write(sr.ReadToEnd());
        }

        public static string GetLocalApplicationDataFolder()
        {
            // Combines roaming application data with the VendorName, AppName and BuildVersion
            // settings. Path.Combine throws if any of these settings is missing.
            var localAppFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                ConfigurationManager.AppSettings["VendorName"],
                ConfigurationManager.AppSettings["AppName"],
                ConfigurationManager.AppSettings["BuildVersion"]);

            if (!Directory.Exists(localAppFolder))
            {
                Directory.CreateDirectory(localAppFolder);
            }

            return localAppFolder;
        }

        public static object GetResource(object key)
        {
            // While there is no current application, the lookup returns null and is tried again on
            // the next call.
            _sourceApplication ??= Application.Current;
            return _sourceApplication?.TryFindResource(key);
        }

        public static Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            // A null assembly gives null, not Stream.Null.
            if (assembly == null)
            {
                return null;
            }

            var stream = Stream.Null;
            // Matches by substring of the manifest name. For example, "Config.xml" matches both
            // "A.Config.xml" and "A.Old.Config.xml" and throws. No match returns Stream.Null.
            var all = assembly.GetManifestResourceNames().Where(x => x.Contains(resourceName)).ToArray();
            switch (all.Length)
            {
                case 0:
                    break;

                case 1:
                    stream = assembly.GetManifestResourceStream(all[0]);
                    break;

                default:
                    throw new ArgumentException("Ambiguous name, Cannot identify resource", resourceName);
            }

            return stream;
        }

        public static FileState IsFileAccessible(string filePath)
        {
            FileStream stream = null;
            var result = FileState.CanAccess;

            try
            {
                // The open fails when the file is already open for writing, or was opened without
                // shared write access.
                stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (IOException e)
            {
                // A missing file or a missing folder both map to FileNotFound, and other
                // IOExceptions such as a sharing violation map to CannotAccess. Exceptions that
                // are not IOExceptions, such as UnauthorizedAccessException, reach the caller.
                if (e.GetType() == typeof(FileNotFoundException))
                {
                    result = FileState.FileNotFound;
                }
                else if (e.GetType() == typeof(DirectoryNotFoundException))
                {
                    result = FileState.FileNotFound;
                }
                else
                {
                    result = FileState.CannotAccess;
                }
            }
            finally
            {
                stream?.Dispose();
            }

            return result;
        }
    }
}
