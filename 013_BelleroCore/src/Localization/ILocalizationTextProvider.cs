using Domain.Core.Common;

namespace Bellero.Core.Localization
{
    /// <summary>
    /// Gives the text of a localization key from the string resources of a localization assembly;
    /// as an <see cref="ILocalizationProvider"/> it also formats messages and follows the culture of
    /// the application language.
    /// </summary>
    public interface ILocalizationTextProvider : ILocalizationProvider
    {
        /// <summary>
        /// The text of the key in the current language, or null when the resource is not found.
        /// </summary>
        string GetLocalizedText(string assemblyName, string localizationKey);
    }
}
