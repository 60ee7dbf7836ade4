/*
 * Stores labels per ID, each a MultiLanguageString kept in one dictionary. SetLabel creates or
 * extends an entry. GetLabel reads an entry, trying the UI culture's two-letter language code
 * first, then its full language tag, and finally falling back to the ID itself.
 */
using JaldeMex.SymbolSharing;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.SymbolSharing
{
    public class ParameterLabels : IDisposable
    {
        Dictionary<string, MultiLanguageString> _LabelsParameters;

        public ParameterLabels() { _LabelsParameters = new Dictionary<string, MultiLanguageString>(); }

        public void Dispose() { _LabelsParameters.Clear(); }

        public void Clear() { _LabelsParameters.Clear(); }

        public string GetLabel(string ID)
        {
            // Tries the short code first, for example "en" under an en-US UI culture; an unknown
            // ID or an empty result moves on to the full tag.
            string lang = GetLabel(ID, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (String.IsNullOrEmpty(lang))
            {
                lang = GetLabel(ID, System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag);
                if (String.IsNullOrEmpty(lang))
                {
                    // With no label under either code, the ID itself is returned, so callers get
                    // text rather than null.
                    lang = ID;
                }
            }
            return lang;
        }

        public string GetLabel(string ID, string Language)
        {
            MultiLanguageString str;
            if (_LabelsParameters.TryGetValue(ID, out str))
            {
                return str.ToString(Language, false);
            }
            // Null marks an unknown ID; the one-argument overload treats it the same as an empty
            // label.
            return null;
        }

        public void SetLabel(string ID, string Langage, string Value)
        {
            MultiLanguageString str;
            // An existing ID gains or updates a language entry instead of being replaced, so
            // labels set earlier in other languages stay.
            if (_LabelsParameters.TryGetValue(ID, out str))
            {
                str.AddString(Value, Langage);
            }
            else
            {
                str = new MultiLanguageString(Value, Langage);
                _LabelsParameters.Add(ID, str);
            }
        }
    }
}
