using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace MELSALIO.Swf.CommonControls.Localization
{
    /// <summary>
    /// Gives the strings of a resource file by key in the chosen culture. Setting a new locale
    /// tells every binding on the indexer to read its string again.
    /// </summary>
    public class TranslationSourceBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by each derived source to the resource manager of its own assembly.
        /// </summary>
        protected ResourceManager _resManager;

        private CultureInfo _currentCulture;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null before SetLocale is called, which makes the lookup use the thread's UI culture.
        /// </summary>
        public string this[string key] => _resManager.GetString(key, _currentCulture);

        public void SetLocale(CultureInfo cultureInfo)
        {
            _currentCulture = cultureInfo;
            // An empty name refreshes all bindings on this source, the indexer included.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
