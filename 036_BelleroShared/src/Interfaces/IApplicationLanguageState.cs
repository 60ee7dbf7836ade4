namespace Bellero.Shared.Interfaces
{
    /// <summary>
    /// Tells which language the application's user interface is shown in.
    /// </summary>
    public interface IApplicationLanguageState
    {
        /// <summary>
        /// The culture name of the application language, e.g. "en-US".
        /// </summary>
        string GetApplicationLanguage();
    }
}
