using System;
using System.Collections.Generic;
using System.Globalization;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Represent the collection of labels for parameter names in multiple languages. 
    /// </summary>
    public class ParameterLabels : IDisposable
    {
        private Dictionary<string, MultiLanguageString> _LabelsParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterLabels"/> class.
        /// </summary>
        public ParameterLabels()
        {
            _LabelsParameters = new Dictionary<string, MultiLanguageString>();
        }

        /// <summary>
        /// Dispose only empties the dictionary, so the instance stays usable and behaves like
        /// Clear.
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
        /// Returns the label in the current UI language for the specified parameter
        /// </summary>
        /// <returns>The translated label.</returns>
        /// <param name="ID">The parameter ID for which the label is searched.</param>
        public string GetLabel(string ID)
        {
            // The two-letter ISO name is tried first, then the full IETF tag, so a label stored as
            // "fr" is found before one stored as "fr-FR".
            string Result = GetLabel(ID, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (string.IsNullOrEmpty(Result))
            {
                Result = GetLabel(ID, CultureInfo.CurrentUICulture.IetfLanguageTag);

                // When neither form has a label, the ID itself is returned, so this overload never
                // returns null or empty for a known ID.
                if (string.IsNullOrEmpty(Result))
                    Result = ID;
            }
            return Result;
        }

        public string GetLabel(string ID, string Language)
        {
            MultiLanguageString MLLabel;
            // An unknown ID gives null here rather than throwing; the one-argument overload relies
            // on that null to fall back.
            if (this._LabelsParameters.TryGetValue(ID, out MLLabel))
            {
                return MLLabel.ToString(Language, false);
            }

            return null;
        }

        /// <summary>
        /// Sets the label for a specific parameter in the specified language. If the parameter does not exist yet, it is created.
        /// </summary>
        /// <param name="ID">The parameter ID for which label is defined.</param>
        /// <param name="Langage">The language ID in IETF or ISO 639-1 format.</param>
        /// <param name="Value">The string to be associated to this parameter.</param>
        public void SetLabel(string ID, string Langage, string Value)
        {
            MultiLanguageString MLLabel;
            // Adding a language to an existing parameter keeps its other languages; only a new ID
            // creates a new entry.
            if (this._LabelsParameters.TryGetValue(ID, out MLLabel))
            {
                MLLabel.AddString(Value, Langage);
            }
            else
            {
                MLLabel = new MultiLanguageString(Value, Langage);
                this._LabelsParameters.Add(ID, MLLabel);
            }
        }
    }
}
