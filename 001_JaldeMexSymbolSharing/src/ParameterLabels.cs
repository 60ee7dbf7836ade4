/*
 * Keeps a MultiLanguageString of labels for each parameter ID. Lookups by UI culture fall back
 * from the two-letter language to the full IETF tag, and finally to the ID itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JaldeMex.SymbolSharing
{
   public class ParameterLabels : IDisposable
    {
        Dictionary<string, MultiLanguageString> _LabelsParameters;


       public ParameterLabels()
        {
           _LabelsParameters =  new Dictionary<string, MultiLanguageString>();
        }



       public void Dispose()
        {
           _LabelsParameters.Clear();
        }

       public void Clear()
        {
            _LabelsParameters.Clear();
        }

       public string GetLabel(string ID)
       {
          // Example: under UI culture fr-CA, "fr" is tried first, then "fr-CA"; if both give null
          // or empty text, the ID is returned.
          string label =  GetLabel(ID, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
          if (String.IsNullOrEmpty(label))
          {
              label = GetLabel(ID, CultureInfo.CurrentUICulture.IetfLanguageTag);
              if (String.IsNullOrEmpty(label))
              {
                  label = ID;
              }
          }

          return label;
       }

       public string GetLabel(string ID,string Language)
       {
           MultiLanguageString text;
           if(_LabelsParameters.TryGetValue(ID, out text))
           {
               return text.ToString(Language, false);
           }

           return null;
       }


       /// <summary>
       /// Adds the text to the ID's existing entry, or creates an entry when the ID is new, so the
       /// dictionary never throws on a repeated ID.
       /// </summary>
       public void SetLabel(string ID, string Langage, string Value)
       {
           MultiLanguageString text;
           if (_LabelsParameters.TryGetValue(ID, out text))
           {
               text.AddString(Value, Langage);
           }
           else
           {
               text = new MultiLanguageString(Value, Langage);
               _LabelsParameters.Add(ID, text);
           }
           
       }

    }
}
