using System;
using System.Xml;

namespace JaldeMex.SymbolSharing.Utility
{
    /// <summary>
    /// Builds names for reading and logging; the results are not XPath expressions that can be
    /// evaluated.
    /// </summary>
    public static class XmlUtiliies
    {
        /// <summary>
        /// Helper function to ger the Xpath (for debucging purpose
        /// </summary>
        /// <param name="TheNode">The node</param>
        /// <returns></returns>
        public static string GetXPathOfNode(this XmlNode TheNode)
        {
            if (TheNode == null) { throw new ArgumentNullException("TheNode"); }
            string XPATH = "";
            // Attributes is null for nodes that cannot carry attributes, such as text or comment
            // nodes, so passing one of those throws here.
            if (TheNode.Attributes["Name"] != null)
            {
                // Elements are labelled with their Name attribute so that siblings of the same
                // kind can be told apart, e.g. Variable[Speed].
                XPATH = TheNode.Name + "[" + TheNode.Attributes["Name"].Value + "]";
            }
            else
            {
                XPATH = TheNode.Name;
            }
            TheNode = TheNode.ParentNode;
            while (TheNode != null)
            {
                // Stops at the document node, so the path begins at the root element.
                if (TheNode.Name == "#document")
                {
                    break;
                }
                else
                {
                    if (TheNode.Attributes["Name"] != null)
                    {
                        // Segments are joined with a backslash, e.g.
                        // Root\Group[A]\Variable[Speed].
                        XPATH = TheNode.Name + "[" + TheNode.Attributes["Name"].Value + "]" + "\\" + XPATH;

                    }
                    else
                    {
                        XPATH = TheNode.Name + "\\" + XPATH;
                    }
                }
                TheNode = TheNode.ParentNode;
            }
            return XPATH;
        }

        /// <summary>
        /// Produces Xml-safe equivalent of a raw string
        /// </summary>
        /// <param name="Data">The source data as a string</param>
        /// <returns></returns>
        public static string EscapeToXml(string Data)
        {
            // Null is turned into an empty string, so it does not survive a round trip.
            if (string.IsNullOrEmpty(Data))
                return string.Empty;
            // Apostrophes are left as they are.
            return Data.Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;").Replace(">", "&gt;");
        }


        /// <summary>
        /// Definition to convert the XML-safe string (escape to Xml) to regular string
        /// </summary>
        /// <param name="Data">The string to convert</param>
        /// <returns></returns>
        public static string UnEscapeFromXml(string Data)
        {
            if (string.IsNullOrEmpty(Data))
                return string.Empty;
            // Only the four entities that EscapeToXml writes are restored; other entity
            // references stay literal.
            return Data.Replace("&lt;", "<").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&amp;", "&");
        }
    }
}
