using System;
using System.Text;
using JaldeMex.SymbolSharing;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing.L5KFormat
{
    public static class L5KUtils
    {
        /// <summary>
        /// Only the first and last quote on the line are used, so a position between two separate
        /// quoted parts also counts as inside.
        /// </summary>
        public static bool IsSeparatorInComment(string TheLine, int SeparatorPosition)
        {
            int commentStarPos = TheLine.IndexOf("\"");
            int commentEndPos = TheLine.LastIndexOf("\"");

            if (SeparatorPosition > commentStarPos && SeparatorPosition < commentEndPos)
            {
                return true; // we are between the comment start and end delimiter so ; it is the comment
            }
            return false;
        }

        private static List<string> SplitOutsideQuotes(string text)
        {
            List<string> parts = new List<string>();
            bool inQuotes = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (text[i] == ',' && !inQuotes)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        public static List<L5KAttribute> ExtractAttributes(string TheLine)
        {
            List<L5KAttribute> theAttributeList = new List<L5KAttribute>();
            string Attributes = String.Empty;
            int BeginningParenthesisPosition = TheLine.IndexOf('(');
            if (BeginningParenthesisPosition != -1)
            {
                Attributes = TheLine.Substring(BeginningParenthesisPosition + 1);
                int EndingParenterisPosition = Attributes.IndexOf(')');
                // in case of description; the ')' could be part of the description tag ; so we must take only that one that isn't inside "
                while (EndingParenterisPosition != -1 && IsSeparatorInComment(Attributes, EndingParenterisPosition)) // we must find teh next ')' occurence
                {
                    // If no later ')' exists, the index becomes -1 and the rest of the line is kept.
                    EndingParenterisPosition = Attributes.IndexOf(')', EndingParenterisPosition + 1);//the while condition checks for the end      
                }
                if (EndingParenterisPosition != -1)
                    Attributes = Attributes.Substring(0, EndingParenterisPosition);
                Attributes = Attributes.Trim();
            }

            // Splits on commas outside quotes, so a quoted value keeps its commas.
            foreach (string theAttributeString in SplitOutsideQuotes(Attributes))
            {
                int attributeDelimiterPosition = theAttributeString.IndexOf(":=");
                if (attributeDelimiterPosition != -1)
                {
                    L5KAttribute theCurrentAttribute = new L5KAttribute(theAttributeString.Substring(0, attributeDelimiterPosition).Trim(), theAttributeString.Substring(attributeDelimiterPosition + 2).Trim());
                    theAttributeList.Add(theCurrentAttribute);
                }
            }
            return theAttributeList;
        }

        /// <summary>
        /// Defaults to "en-EN" when the name has no ":language" suffix, e.g. "Description:fr-FR"
        /// gives "fr-FR".
        /// </summary>
        public static void GetDescriptionWithLanguage(L5KAttribute TheAttribute, out string TheDescription, out string DescriptionLanguage)
        {
            DescriptionLanguage = "en-EN";
            int LanguageIndex = TheAttribute.Name.IndexOf(":");
            if (LanguageIndex > 0)
            {
                DescriptionLanguage = TheAttribute.Name.Substring(LanguageIndex + 1);
            }
            TheDescription = ExpendDescription(TheAttribute.Value);
        }

        /// <summary>
        /// Expands escape codes, e.g. "$N" becomes two newlines; "$$" is held aside until the
        /// other codes are expanded, so an escaped dollar is not read again as an escape.
        /// </summary>
        public static string ExpendDescription(string OriginalText)
        {
            if (string.IsNullOrEmpty(OriginalText))
                return null;
            OriginalText = OriginalText.TrimStart(new[] { '"' });
            OriginalText = OriginalText.TrimEnd(new[] { '"' });
            StringBuilder output = new StringBuilder(OriginalText);
            return output.Replace(@"$$", "\0")
                .Replace(@"$'", "'")
                .Replace(@"$Q", "\"")
                .Replace(@"$L", "\n")
                .Replace(@"$l", "\n")
                .Replace(@"$N", "\n\n")
                .Replace(@"$n", "\n\n")
                .Replace(@"$P", "\n")
                .Replace(@"$p", "\n")
                .Replace(@"$R", "\n")
                .Replace(@"$r", "\n")
                .Replace(@"$T", "\t")
                .Replace(@"$t", "\t")
                .Replace("\0", "$")
                .ToString();
        }

        /// <summary>
        /// "\n" is replaced by "$L" before the "\n\n" and "$P" steps, so those two never match and
        /// every newline becomes "$L".
        /// </summary>
        public static string EncodeDescription(string OriginalText)
        {
            StringBuilder output = new StringBuilder(OriginalText);
            return output.Replace(@"$", "$$")
                .Replace(@"'", @"$'")
                .Replace(@"""", @"$Q")
                .Replace("\n", @"$L")
                .Replace("\n\n", @"$N")
                .Replace("\n", @"$P")
                .Replace("\t", @"$T")
                .ToString();
        }
    }
}
