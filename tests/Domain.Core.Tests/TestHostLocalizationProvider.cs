using System.Globalization;
using Domain.Core.Common;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The localized texts Domain.Core asks the host for, as the test host can give them. The program's provider
    /// (Bellero.Core's LocalizationTextProvider) looks its texts up through the localization library's LocExtension,
    /// whose signature names a WPF type (WindowsBase's DependencyObject) that the test host can't load, so every
    /// lookup fails here (e.g. the validation list's Localize function). This one gives what the program's provider
    /// gives for a key or object type that has no text: the key and the object type themselves.
    /// </summary>
    internal sealed class TestHostLocalizationProvider : ILocalizationProvider
    {
        public CultureInfo CurrentCulture => CultureInfo.CurrentUICulture;

        public string GetLocalizedString(string key, params object[] parameters) => key;

        public string GetLocalizedObjectType(string objectType) => objectType;

        public string GetLocalizedString(string key, object[] parameters, string assemblyName) => key;
    }
}
