/*
 * Keeps a dictionary of labels per ID, each a multi-language string, and resolves them for a given
 * language or the current UI culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JaldeMex.SymbolSharing
{
    public class ParameterLabels : IDisposable
    {
        public ParameterLabels()
        {
            _LabelsParameters = new Dictionary<string, MultiLanguageString>();
        }

        /// <summary>
        /// Clears the dictionary without releasing it, exactly like Clear, so further calls still
        /// work.
        /// </summary>
        public void Dispose()
        {
            _LabelsParameters.Clear();
        }

        public void Clear()
        {
            _LabelsParameters.Clear();
        }

        /// <summary>
        /// Looks up the two-letter culture code, such as "de", then the IETF tag, such as "de-DE",
        /// and falls back to the ID when both lookups give null or empty.
        /// </summary>
        public string GetLabel(string ID)
        {
            string returnedValue = GetLabel(ID, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (String.IsNullOrEmpty(returnedValue))
            {
                //Second attempt with the IetfLanguageTag
                returnedValue = GetLabel(ID, CultureInfo.CurrentUICulture.IetfLanguageTag);
            }
            if (String.IsNullOrEmpty(returnedValue))
                returnedValue = ID;
            return returnedValue;
        }

        /// <summary>
        /// An ID not in the dictionary gives null; a known one gives MultiLanguageString.ToString
        /// for the language.
        /// </summary>
        public string GetLabel(string ID, string Language)
        {
            MultiLanguageString theMultiLanguageString = null;
            if (_LabelsParameters.TryGetValue(ID, out theMultiLanguageString))
                return theMultiLanguageString.ToString(Language);

            return null;
        }

        /// <summary>
        /// The first call for an ID creates its entry; later calls add the value for the language
        /// to the same string.
        /// </summary>
        public void SetLabel(string ID, string Langage, string Value)
        {
            MultiLanguageString theMultiLanguageString = null;
            if (_LabelsParameters.TryGetValue(ID, out theMultiLanguageString))
            {
                theMultiLanguageString.AddString(Value, Langage);
            }
            else
            {
                theMultiLanguageString = new MultiLanguageString(Value, Langage);
                _LabelsParameters.Add(ID, theMultiLanguageString);
            }
        }

        private Dictionary<string, MultiLanguageString> _LabelsParameters;


    }
}
