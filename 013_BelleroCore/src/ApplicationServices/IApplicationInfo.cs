namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Provides information about the running application.
    /// </summary>
    public interface IApplicationInfo
    {
        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        string AppName { get; }

        /// <summary>
        /// Gets the build version.
        /// </summary>
        string BuildVersion { get; }
    }
}
