using System.Configuration;
using System.IO;
using System.Reflection;
using WPFLocalizeExtension.Engine;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Class deals with the help file path
    /// </summary>
    public static class HelperFile
    {
        #region Private Fields

        /// <summary>
        /// Length of the two-letter language part of "en-US".
        /// </summary>
        private static readonly int LengthOfUSEnglish = 2;
        /// <summary>
        /// Read once from the executing assembly's folder, so help paths are relative to the
        /// installed binaries.
        /// </summary>
        private static readonly string BasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        #endregion Private Fields

        #region Public Method Start

        /// <summary>
        /// Returns help file path
        /// </summary>
        /// <returns>Help file path</returns>
        public static string GetHelpFilePath(string subfolder = "HelpFileSubFolderName")
        {
            var basePath = BasePath;
            // A missing app setting gives null, and Path.Combine then throws
            // ArgumentNullException.
            var helpFileFolderName = ConfigurationManager.AppSettings["HelpFileFolderName"];
            var helpFileSubFolder = ConfigurationManager.AppSettings[subfolder];
            var helpFileName = ConfigurationManager.AppSettings["HelpFileName"];

            // Fetch the current culture name from localize dictionary and if the string name contains "en-US" then
            // reduce its length to 2 characters because in Mvse package for English language we are not using "en-US" folder instead using "en" as folder name.
            
            var cultureName = LocalizeDictionary.Instance.Culture.Name;
            // Only cultures containing "en-US" are shortened; "en-US" becomes "en", while "en-GB"
            // or "de-DE" keep their full folder name.
            if(cultureName.Contains("en-US"))
            {
                cultureName = cultureName.Substring(0, LengthOfUSEnglish);
            }

            // Result is base\\folder\\culture\\subfolder\\file, for example
            // base\\Help\\en\\Guide\\index.htm for English.
            return Path.Combine(basePath, helpFileFolderName, cultureName, helpFileSubFolder, helpFileName);
        }

        /// <summary>
        /// Launches transfer help path
        /// </summary>
        public static void LaunchTransferHelpPath()
        {
            // Any failure, including missing settings or launch errors, is swallowed so that
            // opening help never breaks the calling action.
            try
            {
                //Launching too path directly with the launcher becasue the topic helpstall.htm  does not have navigation, it needs to launch the 
                //tranferhelp file with a context. It is similar to launch help from other windows.
                //Incase  the help is not installed we will skip the helpfile.
                if (!File.Exists(GetHelpFilePath("FeatureGuideFolderName")))
                {
                    // Without the installed help file nothing is launched and no message is shown.
                    return;
                }

                WebPageLauncher.LaunchWithDefaultApp(GetTransferHelpPath());
            }
            catch
            {
                //Do Nothing
            }
        }

        /// <summary>
        /// Returns transfer help path
        /// </summary>
        /// <returns>transfer help path</returns>
        private static string GetTransferHelpPath()
        {
            // The fragment after the file path selects a topic inside the help file and is passed
            // as written.
            return "file:///" + GetHelpFilePath("FeatureGuideFolderName") +
                   "#t=simulation_download%2Fsimulation_download_downloading_a_project_over_ethernet_ipsec.htm#process";
        }

        #endregion  Public Method End
    }
}
