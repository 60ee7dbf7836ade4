using System;
using System.Xml;
using System.Xml.Schema;

namespace JaldeMex.SymbolSharing.L5XFormat
{
    /// <summary>
    /// Some meaningfull data about the L5X File
    /// </summary>
    public class L5XFile : IDisposable
    {
        /// <summary>
        /// different sections of an L5X File
        /// </summary>
        public enum SectionType
        {
            /// <summary>
            /// Module section
            /// </summary>
            Module,
            /// <summary>
            /// AddOnInstructionDefinition section
            /// </summary>
            AddOnInstructionDefinition,
            /// <summary>
            /// Tag section
            /// </summary>
            Tag,
            /// <summary>
            /// Unknown section
            /// </summary>
            Unknown
        }
        /// <summary>
        /// DefaultStringLength
        /// </summary>
        public const int DefaultStringLength = 82;
        /// <summary>
        /// String16Length
        /// </summary>
        public const int String16Length = 16;
        /// <summary>
        /// String32Length
        /// </summary>
        public const int String32Length = 32;

        /// <summary>
        /// The L5X document
        /// </summary>
        private XmlDocument document;
        /// <summary>
        /// Initalizes the class with the document passed as a parameter
        /// </summary>
        /// <param name="document">L5X document</param>
        public L5XFile(XmlDocument document)
        {
            this.document = document;
        }
        /// <summary>
        /// Gives access to the L5X document
        /// </summary>
        public XmlDocument Document
        { get { return document; } }
        /// <summary>
        /// Utility method that rebuilds the original string giving a value that stores it assuming that the xml file won't keep the original format
        /// Three \n inserted as the L5X file starts the string data value with a \n
        /// so $N+\n+"Duration.DurationFracSec" gives $N\n\n\n"Duration.DurationFracSec"
        /// </summary>
        /// <param name="OriginalText">data value to convert</param>
        /// <returns>A string containgin the the original format</returns>
        public static string ExpendDescription(string OriginalText)
        {
            // Null and empty input both map to null, not to an empty string.
            if (string.IsNullOrEmpty(OriginalText))
            {
                return null;
            }
            // Only leading and trailing double quotes are removed; quotes inside the text are left
            // for the $Q rule below.
            OriginalText = OriginalText.TrimStart(new Char[] { '\"' });
            OriginalText = OriginalText.TrimEnd(new Char[] { '\"' });
            System.Text.StringBuilder f = new System.Text.StringBuilder(OriginalText);
            // "$$" is held aside until the other rules have run, so an escaped dollar is not read
            // again as an escape and "$$N" ends up as "$N".
            return f.Replace("$$", "\0").
                Replace("$\'", "\'").
                Replace("$Q", "\"").
                Replace("$L", "\n").
                Replace("$l", "\n").
                Replace("$N", "\n\n").
                Replace("$n", "\n\n").
                Replace("$P", "\n").
                Replace("$p", "\n").
                Replace("$R", "\n").
                Replace("$r", "\n").
                Replace("$T", "\t").
                Replace("$t", "\t").
                Replace("\0", "$").
                ToString();
        }

        /// <summary>
        /// Utility method used to fill an Alias Symbol
        /// </summary>
        /// <param name="TheAliasSymbolList">the Alias Symbols</param>
        /// <param name="TheXmlNode">data to fill</param>
        /// <param name="GetAccessMode">Functionto get Access right Read Write ore none</param>
        /// <param name="TheDescription">Comments</param>
        public void AddToAliasSymbolList(
            System.Collections.Generic.Dictionary<string, FutureSymbol> TheAliasSymbolList,
            XmlNode TheXmlNode,
            Func<XmlNode, AccessMode> GetAccessMode,
            System.Collections.Generic.Dictionary<string, string> TheDescription
            )
        {
            // Throws NullReferenceException if the node has no Name attribute; the same applies to
            // AliasFor below.
            string key = TheXmlNode.Attributes["Name"].Value;
            // The first alias seen for a name is kept; later nodes with the same Name are ignored,
            // not merged.
            if (!TheAliasSymbolList.ContainsKey(key))
            {
                string DataTypeName = TheXmlNode.Attributes["AliasFor"].Value;
                AccessMode AM = GetAccessMode(TheXmlNode);
                XmlNode parentNode = TheXmlNode.ParentNode;
                // A tag whose parent element is named PROGRAM, or whose tags collection belongs to a
                // Program element, is treated as a subsection symbol; the controller level is not.
                bool IsSubSect = parentNode.Name == "PROGRAM" ||
                    (parentNode.ParentNode != null && string.Equals(parentNode.ParentNode.Name, "Program", StringComparison.OrdinalIgnoreCase));
                FutureSymbol aliasSymbol = new FutureSymbol
                {
                    SymbolName = key,
                    DataTypeName = DataTypeName,
                    AccessMode = AM,
                    IsSubSectionSymbol = IsSubSect,
                    SymbolDefinition = TheXmlNode,
                    Description = TheDescription,
                    Module = null
                };
                TheAliasSymbolList.Add(key, aliasSymbol);
            }
        }
        #region IDisposable Support
        /// <summary>
        /// Necessary for IDisposable support
        /// </summary>
        public void Dispose()
        {
            /* Nothing planned yet */  
        }
        #endregion
        /// <summary>
        /// Utility function to set the attribute Signature in the L5X Xml document
        /// </summary>
        /// <param name="document">The Xml Object model</param>
        /// <param name="xPath">an xPath expression</param>
        /// <param name="fileName">target filename</param>
        public static void SetSignature(XmlDocument document, string xPath, string fileName)
        {
            // A new attribute instance is created and set on each matched node; SetNamedItem
            // replaces any Signature attribute already on a node.
            // The XPath is evaluated relative to the root element, not the document node.
            foreach (XmlNode node in document.DocumentElement.SelectNodes(xPath))
            {
                XmlAttribute attribute = document.CreateAttribute("Signature");
                attribute.Value = "V1";
                node.Attributes.SetNamedItem(attribute as XmlNode);
            }
            // The file is saved even when the XPath matches no node, so the document is always
            // written out to fileName.
            document.Save(fileName);
        }
    }
}
