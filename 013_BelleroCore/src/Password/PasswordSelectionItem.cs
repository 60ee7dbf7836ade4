using Bellero.Core.Annotations;
using Bellero.Core.Localization;

namespace Bellero.Core.Password
{
    /// <summary>
    /// One entry in the password type combo box; Key is what the view model compares against and
    /// Value is the enabled flag.
    /// </summary>
    public class PasswordSelectionItem : BindableBase
    {
        public PasswordSelectionItem(string key, 
            string localizationKey,
            bool propertyValue)
        {
            Key               = key;
            LocalizationKey   = localizationKey;
            Value             = propertyValue;
        }


        public bool Value { get; }
        
        public string LocalizationKey { get; }

        public string Key { get; }

        /// <summary>
        /// Looked up again on every read from the "Bellero.PropertyInspector.Localization" set,
        /// so a language switch only shows up after NotifyLanguageChange raises the change.
        /// </summary>
        public string DisplayName => LocalizationTextProvider.Default.GetLocalizedText("Bellero.PropertyInspector.Localization", LocalizationKey);


        /// <summary>
        /// This method is used notify back to user of DisplayName is changed with new language
        /// </summary>
        public void NotifyLanguageChange()
        {
            OnPropertyChanged(nameof(DisplayName));
        }
    }
}
