/*
 * Keeps labels for each ID in several languages and looks them up for the current UI culture.
 * SetLabel creates an entry the first time an ID is seen and otherwise adds the language to the
 * existing entry. GetLabel(ID, Language) returns null for an unknown ID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JaldeMex.SymbolSharing
{
    public class ParameterLabels : IDisposable
    {
        private Dictionary<String, MultiLanguageString> _LabelsParameters;

        public ParameterLabels()
        {
            _LabelsParameters = new Dictionary<string, MultiLanguageString>();
        }

        /// <summary>
        /// Only empties the dictionary, like Clear, so the instance stays usable afterwards.
        /// </summary>
        public void Dispose()
        {
            _LabelsParameters.Clear();
        }

        public void Clear()
        {
            _LabelsParameters.Clear();
        }

        public string GetLabel(String ID)
        {
            // Retrieve the destination's language informations
            string LabelValue = GetLabel(ID, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            // An empty result counts as missing, just like null, so for culture fr-CA with no "fr"
            // text, "fr-CA" is tried next, and failing that the ID itself is returned.
            if (String.IsNullOrEmpty(LabelValue))
            {
                LabelValue = GetLabel(ID, CultureInfo.CurrentUICulture.IetfLanguageTag);
                if (String.IsNullOrEmpty(LabelValue))
                {
                    LabelValue = ID;
                }
            }
            return LabelValue;
        }

        public string GetLabel(string ID, string Language)
        {
            MultiLanguageString TheLabelString;
            if (_LabelsParameters.TryGetValue(ID, out TheLabelString))
            {
                return TheLabelString.ToString(Language, false);
            }
            return null;
        }

        public void SetLabel(String ID, String Langage, String Value)
        {
            MultiLanguageString TheLabelString;
            if (_LabelsParameters.TryGetValue(ID, out TheLabelString))
            {
                TheLabelString.AddString(Value, Langage);
            }
            else
            {
                TheLabelString = new MultiLanguageString(Value, Langage);
                // Add cannot hit a duplicate here because TryGetValue just found no entry; a null
                // ID makes TryGetValue throw first.
                _LabelsParameters.Add(ID, TheLabelString);
            }
        }
    }
}
