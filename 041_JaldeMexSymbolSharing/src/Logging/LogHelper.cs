using System;
using System.IO;
using System.Reflection;

namespace JaldeMex.SymbolSharing.Logging
{
    /// <summary>
    /// Helper class to add a log file to this application.
    /// Log file must be specified at least once through LogFileName for the next call to Info and Error to have effect.
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Stays null until LogFileName is given a name that opens, so every public write method is
        /// a no-op until then.
        /// </summary>
        private static StreamWriter _LogFile = null;
        internal static string LogFileName
        {
            get
            {
                return _LogFileName;
            }

            set
            {
                // Check to avoid create new file if same passed
                if (_LogFileName == value && File.Exists(value)) return;
                // Create new file
                try
                {
                    // Shares the lock used by DoLog, so a line is never written while the writer
                    // is being swapped.
                    lock (_ALock)
                    {
                        // Close current file
                        if (_LogFile != null)
                        {
                            _LogFile.Close();
                            _LogFile = null;
                            // Cleared before the new value is applied, so a null value leaves the
                            // name empty and no file is opened.
                            _LogFileName = string.Empty;
                        }
                        // Check new value not null
                        if (value != null) _LogFileName = value;
                        // An empty string, or null, only closes the current log and leaves logging
                        // off.
                        if (_LogFileName != string.Empty)
                        {
                            // Open the file
                            _LogFile = new StreamWriter(_LogFileName);
                            // File must be flush immediatly after each wirte
                            _LogFile.AutoFlush = true;
                            // Write current time in the file for the beginning of log
                            _LogFile.WriteLine(DateTime.Now.ToString());
                        }
                    }
                }
                // En cas d'erreur pas de fichier de log
                catch (Exception)
                {
                    // Any failure while opening or writing the header turns logging off entirely
                    // instead of raising to the caller.
                    if (_LogFile != null)
                    {
                        _LogFile.Close();
                    }
                    _LogFile = null;
                    _LogFileName = string.Empty;
                }
            }
        }
        /// <summary>
        /// Empty, never null, so the setter's comparison and the getter always deal with a string.
        /// </summary>
        private static string _LogFileName = string.Empty;

        /// <summary>
        /// Simple write info line of text in the log file
        /// </summary>
        /// <param name="Message"></param>
        public static void Info(string Message)
        {
            // Si il y a un ficher de log on ecrit dedant
            if (_LogFile != null)
            {
                DoLog(">" + Message);
            }
        }

        /// <summary>
        /// Write info line of text in the log file with the following column Ex.Messag in the file
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="Ex"></param>
        public static void Info(string Message, Exception Ex)
        {
            // The exception is checked before the log file, so a null Ex throws even when no log
            // file is open.
            if (Ex == null) throw new ArgumentNullException("Ex");
            // Si il y a un ficher de log on ecrit dedant
            if (_LogFile != null)
            {
                DoLog(">" + Message);
                // The exception text goes on its own indented line, followed by a blank line that
                // separates entries.
                DoLog(" -->" + Ex.Message);
                DoLog(" ");
            }
        }
        /// <summary>
        /// Write error line of text in the log file
        /// </summary>
        /// <param name="Message"></param>
        public static void Error(string Message)
        {
            // Si il y a un ficher de log on ecrit dedant
            if (_LogFile != null)
            {
                DoLog("Error :" + Message);
            }
        }

        /// <summary>
        /// Write error line of text in the log file with the following column Ex.Messag in the file
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="Ex"></param>
        public static void Error(string Message, Exception Ex)
        {
            // As with Info, a null Ex throws whether or not logging is enabled.
            if (Ex == null) throw new ArgumentNullException("Ex");
            // Si il y a un ficher de log on ecrit dedant
            if (_LogFile != null)
            {
                DoLog("Error :" + Message);
                DoLog(" -->" + Ex.Message);
                DoLog(" ");
            }
        }
        internal static void LogListOfAssemblyName(AssemblyName[] TheList, string WithMessage)
        {
            // Si il y a un ficher de log on ecrit dedant
            if (_LogFile != null)
            {

                DoLog("List Of Assembly " + WithMessage + " : ");
                // TheList must not be null once a log file is open; an entry that is null would
                // stop the listing part way.
                foreach (AssemblyName assemblyName in TheList)
                {
                    DoLog("- " + assemblyName.Name + " | " + assemblyName.FullName);
                }
                DoLog("----------------------------");
            }
        }

        internal static void LogListOfAssembly(Assembly[] TheList, string WithMessage)
        {
            string OptionalMessage = "";
            // Si il y a un ficher de log on ecrit dedant
            if (_LogFile != null)
            {

                DoLog("List Of Assembly " + WithMessage + " : ");
                foreach (Assembly assembly in TheList)
                {
                    AssemblyName assemblyName = assembly.GetName();
                    OptionalMessage = "";
                    // The marker is reset on every loop pass so it applies only to assemblies from
                    // the global cache.
                    if (assembly.GlobalAssemblyCache) OptionalMessage = "-Loaded from Assembly Cache-";
                    DoLog("- " + assemblyName.Name + OptionalMessage + " | " + assembly.FullName);
                }
                DoLog("----------------------------");
            }
        }

        /// <summary>
        /// Private method to write Log Message
        /// </summary>
        /// <param name="Message"></param>
        private static void DoLog(string Message)
        {
            // Write failures are swallowed so logging never stops the process; callers check
            // _LogFile before the call, not inside the lock.
            try
            {
                // Protection si acces concurrent entre thread on protege
                lock (_ALock)
                {
                    _LogFile.WriteLine(Message);
                    // AutoFlush is already set, so this flush is redundant but harmless.
                    _LogFile.Flush();
                }
            }
            // meme si la log plante le process continue
            catch (Exception) { }
        }

        /// <summary>
        /// Static and initialised with the class, so the lock exists before the first assignment to
        /// LogFileName.
        /// </summary>
        private static object _ALock = new object();
    }
}
