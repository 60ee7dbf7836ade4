using System;
using System.Diagnostics;
using System.Resources;

namespace Domain.Core.Common
{
    public class DomainLayerResourceManager : IResourceManager
    {
        private const string DefaultLanguage = "en-US";

        private string _currentLanguage = DefaultLanguage;

        public DomainLayerResourceManager()
        {
            // The empty string resolves to DefaultLanguage, which is the same as the field's
            // initial value.
            ChangeLanguage(string.Empty);
        }

        /// <summary>
        /// Gets back Current language.
        /// </summary>
        /// <returns>Current language string.</returns>
        public string GetCurrentLanguage()
        {
            // zh-CN and zh-TW are returned as ZH-CHS and ZH-CHT, compared ignoring case. Every
            // other value is returned as stored.
            if (_currentLanguage.Equals("ZH-CN", StringComparison.OrdinalIgnoreCase))
            {
                return "ZH-CHS";
            }

            if (_currentLanguage.Equals("ZH-TW", StringComparison.OrdinalIgnoreCase))
            {
                return "ZH-CHT";
            }

            return _currentLanguage;
        }

        internal static string GetDefaultLanguage()
        {
            return DefaultLanguage;
        }

        /// <summary>
        /// Change language settings.
        /// </summary>
        /// <param name="newLang">
        /// Culture string, which is combination of ISO 639 lower case 2 letters string and ISO 3166 upper case 2 letters string, joined by '-'. E.g. "en-US"
        /// The defauly value is en-US representing American english.
        /// </param>
        internal void ChangeLanguage(string newLang)
        {
            // Null, empty, or en-US in any case all become the exact string "en-US". Other values
            // are stored without validation.
            if (string.IsNullOrEmpty(newLang) || string.Compare(newLang, DefaultLanguage, StringComparison.OrdinalIgnoreCase) == 0)
            {
                Trace.WriteLine("DomainLayer.ChangeLanguage: Defaulting to built-in language resource.");
                _currentLanguage = DefaultLanguage;
            }
            else
            {
                _currentLanguage = newLang;
            }
        }
    }
}
