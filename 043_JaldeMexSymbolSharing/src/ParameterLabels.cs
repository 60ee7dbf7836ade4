using System;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class: Manage connection specific parameters / label
    /// </summary>
    public class ParameterLabels : IDisposable
    {
        private Dictionary<string, MultiLanguageString> _LabelsParameters = null;

        public ParameterLabels()
        {
            this._LabelsParameters = new Dictionary<string, MultiLanguageString>();
        }

        public void Dispose()
        {
            this._LabelsParameters.Clear();
        }

        /// <summary>
        /// Clear All Parameter Labels
        /// </summary>
        public void Clear()
        {
            this._LabelsParameters.Clear();
        }

        /// <summary>
        /// Search for Label : Default use current user interface two letter language,
        /// if does not give any result, search by code
        /// if nothing found return obviously nothing found
        /// </summary>
        /// <param name="ID">ID of Parameter</param>
        /// <returns>Found Label for this settings</returns>
        public string GetLabel(string ID)
        {
            // Tries the two-letter language code first (e.g. "fr"), then the full IETF tag (e.g.
            // "fr-CA"), so a label stored under either form is found.
            String sLabel = this.GetLabel(ID, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (string.IsNullOrEmpty(sLabel))
            {
                sLabel = this.GetLabel(ID, System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag);
                if (string.IsNullOrEmpty(sLabel))
                {
                    // Falls back to the ID itself, so callers always get a non-empty string when
                    // ID is non-empty.
                    sLabel = ID;
                }
            }

            return sLabel;
        }

        /// <summary>
        /// Search for Label of A given Parameter ID and for a defined language
        /// </summary>
        /// <param name="ID">Parameter ID</param>
        /// <param name="Language">Language of label</param>
        /// <returns>null if not found</returns>
        public string GetLabel(string ID, string Language)
        {
            MultiLanguageString result = null;
            // TryGetValue throws on a null ID, so callers must pass a non-null key.
            if (this._LabelsParameters.TryGetValue(ID, out result))
            {
                // The false argument is passed through to MultiLanguageString; a null or empty
                // result here makes the one-argument overload try the next language form.
                return result.ToString(Language, false);
            }

            return null;
        }

        /// <summary>
        /// Set the Label for this ID,
        /// if label already exist, the new one will simply replace the previous one for given Language
        /// </summary>
        /// <param name="ID">Parameter ID</param>
        /// <param name="Langage">Language of label</param>
        /// <param name="Value">label value</param>
        public void SetLabel(string ID, string Langage, string Value)
        {
            MultiLanguageString existingMultilanguageString = null;
            // One MultiLanguageString is kept per ID; further languages are added to it rather
            // than creating a second dictionary entry.
            if (this._LabelsParameters.TryGetValue(ID, out existingMultilanguageString))
            {
                existingMultilanguageString.AddString(Value, Langage);
            }
            else
            {
                existingMultilanguageString = new MultiLanguageString(Value, Langage);
                this._LabelsParameters.Add(ID, existingMultilanguageString);
            }
        }
    }
}
