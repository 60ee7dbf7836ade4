using System.Diagnostics;

namespace Bellero.Logging.Services
{
    /// <summary>
    /// The application log the editor parts write to; entries go to the trace listeners the
    /// program configures.
    /// </summary>
    public static class LogService
    {
        public static void LogFatal(string message)
        {
            Trace.TraceError("FATAL: {0}", message);
        }
    }
}
