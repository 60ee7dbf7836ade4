// Stand-in for WPFLocalizeExtension's LocalizeDictionary: the one application-wide localization culture. Setting
// another culture raises PropertyChanged, which the callers take as a language switch; LocExtension looks values up
// in this culture unless it is given one.
using System;
using System.ComponentModel;
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public sealed class LocalizeDictionary : INotifyPropertyChanged
    {
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        private LocalizeDictionary()
        {
        }

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts as the UI culture of the thread that first used the dictionary.
        /// </summary>
        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (Equals(value, _culture))
                {
                    return;
                }

                _culture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
            }
        }
    }
}
