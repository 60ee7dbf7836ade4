using System;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Parameter labels are handled as a dictionary having as key type string
    /// </summary>
    public class ParameterLabels : IDisposable
    {
        /// <summary>
        /// The attribute field that is a private dictionary _LabelsParameters
        /// </summary>
        private Dictionary<string, MultiLanguageString> _LabelsParameters;
        /// <summary>
        /// Constructor
        /// </summary>
        public ParameterLabels()
        {
            _LabelsParameters = new Dictionary<string, MultiLanguageString>();
        }
        /// <summary>
        /// IDisposable::Dispose implementation
        /// </summary>
        public void Dispose()
        {
            _LabelsParameters.Clear();
        }
        /// <summary>
        /// Clear the Dictionary
        /// </summary>
        public void Clear()
        {
            _LabelsParameters.Clear();
        }
        /// <summary>
        /// Get a label
        /// </summary>
        /// <param name="ID">The label identifier</param>
        /// <returns>the label value</returns>
        public string GetLabel(String ID)
        {
            //Try the short Language Name: e.g. "en".
            String Label = GetLabel(ID, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            // Null and empty both count as missing, so a label stored as an empty string for the
            // two-letter language falls through to the full tag lookup.
            if(String.IsNullOrEmpty(Label))
            {//not found revert back to full length Language name e.g. "en-US"
                // Only reached when the two-letter name gave nothing, so a label stored under "en"
                // wins over one stored under "en-US".
                Label = GetLabel(ID, System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag);
                if(String.IsNullOrEmpty(Label))
                {// still not found, fall back to the internal ID
                    // GetLabel(string) never returns null or empty; an unknown ID comes back as
                    // the ID itself, so callers cannot tell a missing label from one equal to its
                    // ID.
                    Label = ID;
                }
            }
            return Label;
        }
        /// <summary>
        /// Get a label in the given language
        /// </summary>
        /// <param name="ID">The label identifier</param>
        /// <param name="Language">The required language name</param>
        /// <returns>the Label value or null if not found</returns>
        public string GetLabel(String ID, String Language)
        {
            MultiLanguageString MultilanguageString;
            // TryGetValue throws ArgumentNullException for a null ID rather than returning null.
            if(_LabelsParameters.TryGetValue(ID, out MultilanguageString))
            {
                return MultilanguageString.ToString(Language, false);
            }
            return null;
        }
        /// <summary>
        /// Set a given label value in the given langage
        /// </summary>
        /// <param name="ID">label identifier</param>
        /// <param name="Langage">Language</param>
        /// <param name="Value">Value</param>
        public void SetLabel(String ID, String Langage, String Value)
        {
            MultiLanguageString MultilanguageString;
            if(_LabelsParameters.TryGetValue(ID, out MultilanguageString))
            {
                // An existing entry is extended in place; whether a second value for the same
                // language replaces or adds depends on MultiLanguageString.AddString.
                MultilanguageString.AddString(Value, Langage);
            }
            else
            {
                MultilanguageString = new MultiLanguageString(Value, Langage);
                // Add cannot hit a duplicate key here because TryGetValue just reported the ID
                // absent.
                _LabelsParameters.Add(ID, MultilanguageString);
            }
        }
    }
}
