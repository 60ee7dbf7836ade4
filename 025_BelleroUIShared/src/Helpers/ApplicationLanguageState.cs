/*
 * Exposes ResourceHelper.ApplicationLanguage through IApplicationLanguageState, so the value stays
 * "en-US" until something assigns it.
 */
namespace Bellero.UI.Shared.Helpers
{
    using Bellero.Shared.Interfaces;

    /// <summary>
    /// Defines the <see cref="ApplicationLanguageState" />.
    /// </summary>
    public class ApplicationLanguageState : IApplicationLanguageState
    {
        public string GetApplicationLanguage()
        {
            return ResourceHelper.ApplicationLanguage;
        }
    }
}
