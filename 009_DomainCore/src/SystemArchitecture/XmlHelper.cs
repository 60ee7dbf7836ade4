/*
 * Replaces localizable text in an XML document using a string-resource XML. The public
 * XDocLangConversion checks the content, parses the resource text into an XPathDocument (a null
 * document when it is empty or malformed), then builds an ID-to-text map from its String elements.
 * Every element below the root that has a StringID attribute gets its text swapped for the mapped
 * value, and the attribute is then removed. Any failure while parsing or rewriting the content
 * yields an empty string instead of an exception. DeviceXNode groups element, attribute and XPath
 * name constants.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using System;
using System.Linq;
using System.IO;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// XML Helper class
    /// </summary>
    internal static class XmlHelper
    {
        internal static class DeviceXNode
        {
            internal const string Address = "Address";
            public const string Default = "Default";
            public const string DefaultDataType = "DINT";
            internal const string DisplayName = "DisplayName";
            public const string Driver = "Driver";
            internal const string DriverType = "DriverType";
            internal const string Equipment = nameof(Equipment);
            internal const string Flow = "Flow";
            public const string Height = "Height";
            public const string Id = "ID";
            internal const string Identity = "Identity";
            /// <summary>
            /// A composite-format template: {0} is filled with a property ID to build an XPath
            /// under Information.
            /// </summary>
            public const string InfoPropertyPath = "Information/Property[@ID=\"{0}\"]";
            public const string Integer = "Integer";
            public const string InternalName = "InternalName";
            public const string Models = "Models";
            public const string ModuleName = "ModuleName";
            public const string Name = "Name";
            public const string Override = "Override";
            public const string Property = "Property";
            internal const string PropertyInfo = "PropertyInfo";
            /// <summary>
            /// Same idea as InfoPropertyPath, matching Property elements under PropertyInfo by
            /// their Name attribute.
            /// </summary>
            public const string PropertyPath = "PropertyInfo/Property[@Name=\"{0}\"]";
            internal const string ReadOnly = "ReadOnly";
            internal const string SdCard = "SDCard";
            internal const string Sram = "SRAM";
            internal const string StringId = "StringID";
            public const string TimeStamp = "TimeStamp";
            internal const string Type = "Type";
            public const string UiPath = "UIPath";
            public const string Version = "Version";
            internal const string VerticalImage = "VerticalImage";
            internal const string Width = "Width";

            // Port sio
            internal const string Item = "Item";
            internal const string Items = "Items";
            internal const string SioType = "SioType";
            internal const string Speed = "Speed";
        }

        /// <summary>
        /// Null or empty content throws, but a bad resource does not: the content is then returned
        /// re-serialized with its StringID attributes stripped.
        /// </summary>
        public static string XDocLangConversion(string xContent, string langRes)
        {
            if (xContent == null)
            {
                throw new ArgumentNullException(nameof(xContent));
            }

            if (xContent.Length == 0)
            {
                throw new ArgumentException($"{nameof(xContent)} :: cannot be empty", nameof(xContent));
            }

            XPathDocument langDoc;

            // Any parse error in langRes is swallowed here and turned into a null document, so
            // conversion goes on without translations.
            try
            {
                if (!string.IsNullOrEmpty(langRes))
                {
                    using (var sr = new StringReader(langRes))
                    {
                        langDoc = new XPathDocument(sr);
                    }
                }
                else
                {
                    langDoc = null;
                }
            }
            catch
            {
                langDoc = null;
            }

            return XDocLangConversion(xContent, langDoc);
        }

        /// <summary>
        /// XDocLangConversion
        /// </summary>
        /// <param name="xContent">xContent</param>
        /// <param name="langDoc">langDoc</param>
        /// <returns>Conversion</returns>
        private static string XDocLangConversion(string xContent, XPathDocument langDoc)
        {
            try
            {
                var langInfo = new Dictionary<string, string>();
                if (langDoc != null)
                {
                    // Only String elements directly under a StringResource root are read; other
                    // resource layouts give an empty map.
                    var lNodes = langDoc.CreateNavigator().Select("/StringResource/String");
                    XDocLangConversionProcessNodes(lNodes, langInfo);
                }

                var xDoc = XDocument.Parse(xContent);
                // Descendants excludes the root element, so a StringID on the root itself is left
                // in place.
                var xes = xDoc.Descendants();
                foreach (var xe in xes)
                {
                    ProcessNodeBasedOnLangSelected(xe, langInfo);
                }

                return xDoc.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// XDocLangConversionProcessNodes
        /// </summary>
        /// <param name="lNodes">node iterator</param>
        /// <param name="langInfo">lang info</param>
        private static void XDocLangConversionProcessNodes(XPathNodeIterator lNodes, Dictionary<string, string> langInfo)
        {
            // For duplicate IDs the first String element wins; later ones are ignored, and blank
            // or whitespace IDs are skipped.
            foreach (var value in lNodes)
            {
                var navigator = (XPathNavigator)value;
                var id = navigator.GetAttribute("ID", string.Empty);
                if (!string.IsNullOrWhiteSpace(id))
                {
                    if (!langInfo.ContainsKey(id))
                    {
                        langInfo.Add(id, navigator.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses into descendants, which the caller's loop also visits; repeat visits do nothing
        /// because the StringID attribute is gone after the first one.
        /// </summary>
        private static void ProcessNodeBasedOnLangSelected(XElement xe, Dictionary<string, string> langInfo)
        {
            var attr = xe.Attribute("StringID");
            if (!string.IsNullOrEmpty(attr?.Value))
            {
                if (langInfo.TryGetValue(attr.Value, out string langValue))
                {
                    // Setting Value replaces all child content with the text, e.g. StringID "a"
                    // mapped to "Hello" turns an element with text "x" into text "Hello".
                    xe.Value = langValue;
                }

                // Removed even when no translation is found, so an untranslated element keeps its
                // text but loses the marker.
                attr.Remove();
            }

            var nodes = xe.Descendants();
            foreach (var node in nodes)
            {
                ProcessNodeBasedOnLangSelected(node, langInfo);
            }
        }
    }
}
