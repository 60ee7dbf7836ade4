/*
 * Converts a Micro800 variable list in CSV form into an XmlDocument with a Micro800Data root that
 * holds ArrayDataTypes, StructureDataTypes and, optionally, a Symbols member list.
 * ConvertFenlevioCSV drives the work in order: XMLInit builds a fresh document skeleton, ReadCSV
 * stores the version, the header names and the unquoted data rows, and then each row's dotted path
 * decides whether the row becomes a top-level member or a member of a structure named by its
 * parent's type. Rows whose last path segment carries an index are not added themselves. Instead,
 * their index range is collected per nesting depth in a TypeInfo slot, and UpdateMember later
 * writes it onto the member that was already added. allItems, attributeNames and IDIndex are
 * instance state shared by these methods; allItems is cleared at the end of a conversion, but
 * IDIndex is not.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JaldeMex.SymbolSharing;

namespace M800Format
{
    /// <summary>
    /// Per-depth record of an array being collected: baseName is the member name before '[',
    /// arrayStart and arrayEnd are the ';'-separated indices of the first and latest element seen,
    /// type is the element type, and stringSize comes from the fourth CSV field.
    /// </summary>
    class TypeInfo
    {
        public string baseName = string.Empty;
        public string type = string.Empty;
        public string arrayStart = string.Empty;
        public string arrayEnd = string.Empty;
        public int stringSize;
    }

    class FenlevioCSVtoXML
    {
        /// <summary>
        /// Named values for the getSymbols argument of ConvertFenlevioCSV.
        /// </summary>
        public const bool GetSymbols = true;
        public const bool NoSymbols = false;

        /// <summary>
        /// Data rows after the two header lines, with quotes removed; filled by ReadCSV and cleared
        /// at the end of ConvertFenlevioCSV.
        /// </summary>
        List<string> allItems = new List<string>();

        /// <summary>
        /// Column names from the second CSV line, used by position as attribute names in AddMember,
        /// so a row with more fields than the header throws IndexOutOfRangeException.
        /// </summary>
        private string[] attributeNames;

        /// <summary>
        /// Counter behind the PDDT{n} IDs of created DataType elements. It is incremented before
        /// use, so the first ID is PDDT1, and it is never reset, so IDs keep rising across
        /// conversions on one instance.
        /// </summary>
        int IDIndex;

        /// <summary>
        /// Needs the Micro800Data element created by XMLInit, because it writes the file's version
        /// onto that element.
        /// </summary>
        private int ReadCSV(Stream FromStream, XmlDocument doc)
        {
            int rc = 2;              //  Errror condition

            string line = null;
            StreamReader streamReader;
            streamReader = new StreamReader(FromStream);

            if(streamReader != null)    //  Got Data
            {
                rc = 0;
                XmlElement elt = doc.SelectSingleNode("Micro800Data") as XmlElement;

                // Read the version 
                line = streamReader.ReadLine();
                // The first line must contain '='. The text between the first '=' and any second
                // '=' replaces the "1.0" Version set by XMLInit.
                elt.SetAttribute("Version", line.Split('=')[1]);

                // Read the attribute names.
                line = streamReader.ReadLine().Replace("(","").Replace(")","");
                // Parentheses are stripped from the header names. Whatever the second column is
                // called, it is stored as Type, so the second field of every row lands in the Type
                // attribute.
                attributeNames = line.Split(',');
                attributeNames[1] = "Type";

                while ((line = streamReader.ReadLine()) != null)
                {
                    // Only lines that contain a double quote go through UnQuote; all other lines
                    // are kept verbatim.
                    if (-1 < line.IndexOf('"'))
                    {
                        line = UnQuote(line);
                    }
                    allItems.Add(line);
                }
            }
            return rc;
        }

        //--------------------------------------------------------------------------
        private string UnQuote(string aLine)
        {
            // Drops every double quote and, while inside a quoted run, turns commas into ';' so
            // that a multi-dimensional index survives the later Split(','). For example,
            // "A[0,1]",INT becomes A[0;1],INT. Quotes only toggle the state, so an unmatched quote
            // makes the rest of the line count as quoted.
            string newLine = string.Empty;
            bool addIt = false;
            foreach (var ch in aLine)
            {
                var newCh = ch;
                // 34 is the double quote and 44 the comma.
                if (ch == 34)
                {
                    addIt = !addIt;
                }
                else
                {
                    if (addIt && (44 == ch))
                    {
                        newCh = ';';
                    }
                    newLine = newLine + newCh;
                }
            }
            return newLine;
        }

        //--------------------------------------------------------------------------
        private string UnJagArray(string aLine)
        {
            // Merges jagged indices in the first field into one bracket pair and wraps that field
            // in quotes. For example, A[0][1],INT becomes "A[0,1]",INT, which UnQuote would then
            // turn into A[0;1],INT. Later fields are rejoined unchanged.
            string[] parts = aLine.Split(',');
            parts[0] = parts[0].Replace("][", ",");
            string newLine = "\"" + parts[0] + "\"";
            for (int index = 1; index < parts.Length; ++index)
            {
                newLine = newLine + "," + parts[index];
            }
            return newLine;
        }

        //--------------------------------------------------------------------------
        private int getArrayIndexInt(string aStr)
        {
            // Parses the text between the last '[' and the last ']', so "B[2].C[7]" gives 7.
            // Returns -1 when there is no '['. A multi-dimensional index such as "0;1" is not an
            // integer and makes int.Parse throw.
            var start = aStr.LastIndexOf('[');
            int index = -1;
            if (-1 < start)
            {
                ++start;
                index = int.Parse(aStr.Substring(start, aStr.LastIndexOf(']') - start));
            }
            return index;
        }

        //--------------------------------------------------------------------------
        private string getArrayIndexStr(string aStr)
        {
            // Same extraction as getArrayIndexInt but kept as text, so "A[0;1]" gives "0;1" and a
            // name without '[' gives an empty string.
            var start = aStr.LastIndexOf('[');
            string index = string.Empty;
            if (-1 < start)
            {
                ++start;
                index = aStr.Substring(start, aStr.LastIndexOf(']') - start);
            }
            return index;
        }

        //--------------------------------------------------------------------------
        private void ArrayTypeToXML(XmlDocument doc, string aType, string baseType, int aSize)
        {
            // Creates or updates a DataType named aType under ArrayDataTypes; an empty name is
            // ignored. A new type gets the next PDDT ID, baseType as its Type and one Dimension
            // child. An existing type keeps its ID and only has its Dimension Value replaced by
            // aSize.
            if (1 > aType.Length)
            {
                return;
            }
            XmlElement newType = FindDataType(doc, "ArrayDataTypes/DataType", aType );
            XmlElement newMember = null;
            if (null == newType)
            {
                ++IDIndex;
                newType = doc.CreateElement(string.Empty, "DataType", string.Empty);
                (doc.GetElementsByTagName("ArrayDataTypes")[0]).AppendChild(newType);
                newType.SetAttribute("ID", string.Format("PDDT{0}", IDIndex));
                newType.SetAttribute("Name", aType);
                newType.SetAttribute("Type", baseType);
                newType.SetAttribute("Signature", "V1");
                newMember = doc.CreateElement(string.Empty, "Dimension", string.Empty);
                newType.AppendChild(newMember);
            }
            else
            {
                newMember = newType.GetElementsByTagName("Dimension")[0] as XmlElement;
            }
            newMember.SetAttribute("Value", string.Format("{0}", aSize));
        }

        //--------------------------------------------------------------------------
        private void AddMember(XmlDocument doc, string theStructure, string[] CSValues)
        {
            // The structure name is the parent row's type. "empty" marks a top-level row when no
            // Symbols section was requested, so nothing is added; "Symbols" marks a top-level row;
            // any other value names a structure type.
            if (!theStructure.Equals("empty"))
            {
                if(theStructure.Equals("Symbols"))
                {
                    XmlElement parentElement = (XmlElement)doc.GetElementsByTagName("Symbols")[0];
                    // A member is added only once. The lookup compares CSValues[0] with the Name
                    // attribute, so it relies on the first header column being Name.
                    XmlElement theElement = FindDataType(parentElement["Members"], "Member", CSValues[0]);

                    if (null == theElement)
                    {
                        theElement = doc.CreateElement(string.Empty, "Member", string.Empty);
                        for (int index = 0; index < CSValues.Length; ++index)
                        {
                            // Empty fields produce no attribute at all rather than an empty one.
                            if ( 0 < CSValues[index].Length)
                            {
                                theElement.SetAttribute(attributeNames[index], CSValues[index]);
                            }
                        }
                        parentElement["Members"].AppendChild(theElement);
                    }
                }
                else
                {
                    XmlElement parentElement = (XmlElement)doc.GetElementsByTagName("StructureDataTypes")[0];

                    // A structure type is created the first time one of its members is seen, with
                    // the next PDDT ID and an empty Members list.
                    XmlElement structureElement = FindDataType(doc, "StructureDataTypes/DataType", theStructure);

                    if (null == structureElement)       // No structure, make it.
                    {
                        structureElement = doc.CreateElement(string.Empty, "DataType", string.Empty);
                        parentElement.AppendChild(structureElement);
                        ++IDIndex;
                        structureElement.SetAttribute("ID", string.Format("PDDT{0}", IDIndex));
                        structureElement.SetAttribute("Name", theStructure);
                        structureElement.SetAttribute("Signature", "V1");

                        XmlElement theElement2 = doc.CreateElement(string.Empty, "Members", string.Empty);
                        structureElement.AppendChild(theElement2);
                    }

                    XmlElement theElement = FindDataType(structureElement["Members"], "Member", CSValues[0]);

                    if (null == theElement)     // No member, make it.
                    {
                        theElement = doc.CreateElement(string.Empty, "Member", string.Empty);
                        for (int index = 0; index < CSValues.Length; ++index)
                        {
                            if (0 < CSValues[index].Length)
                            {
                                theElement.SetAttribute(attributeNames[index], CSValues[index]);
                            }
                        }
                        structureElement["Members"].AppendChild(theElement);
                    }
                }
            }
        }
        //--------------------------------------------------------------------------
        private static XmlElement FindDataType(XmlDocument doc, string path, string name)
        {
            XmlElement retVal = null;
            // Evaluates path as XPath relative to the Micro800Data root and returns the first node
            // whose Name equals name, or null.
            foreach (XmlNode element in doc.DocumentElement.SelectNodes(path))
            {
                if (name == element.Attributes["Name"].Value)
                {
                    retVal = element as XmlElement;
                    break;
                }
            }
            return retVal;
        }
        //--------------------------------------------------------------------------
        private static XmlElement FindDataType(XmlElement doc, string tagName, string name)
        {
            XmlElement retVal = null;
            // Searches every descendant with that tag name, not only direct children, and returns
            // the first one whose Name matches, or null.
            foreach (XmlNode element in doc.GetElementsByTagName(tagName))
            {
                if (name == element.Attributes["Name"].Value)
                {
                    retVal = element as XmlElement;
                    break;
                }
            }
            return retVal;
        }

        public void ConvertFenlevioCSV(Stream FromStream, ref XmlDocument doc, bool getSymbols)
        {
            string[] strings = new string[] { "" };
            string[] pathStrings = new string[] { "" };

            int indx = 0;
            int typeIndex = 0;

            // Slot 0 holds the name of the top-level container and slot n holds the state for path
            // depth n, so a path may have at most nine segments before pathStrings.Length runs
            // past the array.
            TypeInfo[] typeInfo = new TypeInfo[10];

            for (int index = 0; index < typeInfo.Count(); ++index)
            {
                typeInfo[index] = new TypeInfo();
            }

            // XMLInit replaces the caller's document and must run before ReadCSV, which writes
            // onto its Micro800Data element.
            XMLInit(getSymbols, ref doc, ref typeInfo[typeIndex]);

            ReadCSV(FromStream, doc);

            // Go through all the lines, making the elements, updating the XmlDocument
            for (indx = 0; indx < allItems.Count; ++indx)
            {
                // Field 0 is the dotted path, field 1 the type and field 3 the string size, so
                // array rows need at least four fields.
                strings = allItems[indx].Split(',');
                pathStrings = strings[0].Split('.');

                // Array element rows only update the slot for their depth and are not added as
                // members. The member itself comes from the earlier row without an index, and its
                // Type and Dimension are filled in when the array is flushed.
                if (-1 < pathStrings[pathStrings.Length - 1].IndexOf('['))
                {

                    typeIndex = pathStrings.Length;
                    if (string.Empty == typeInfo[typeIndex].arrayStart)
                    {
                        typeInfo[typeIndex].baseName = pathStrings[pathStrings.Length - 1].Split('[')[0];
                        typeInfo[typeIndex].arrayStart = getArrayIndexStr(pathStrings[pathStrings.Length - 1]);
                    }
                    else
                    {
                        var arrayStart = getArrayIndexStr(pathStrings[pathStrings.Length - 1]);
                        // A later element with more ';'-separated indices replaces the start, so
                        // the slot keeps the start with the most dimensions seen.
                        int dimension = typeInfo[typeIndex].arrayStart.Split(';').Length;
                        if (arrayStart.Split(';').Length > dimension)
                        {
                            typeInfo[typeIndex].arrayStart = arrayStart;
                        }
                    }
                    typeInfo[typeIndex].type = strings[1];
                    if (0 < strings[3].Length)
                    {
                        typeInfo[typeIndex].stringSize = int.Parse(strings[3]);
                    }
                    // Each element overwrites the end, so after the last element arrayEnd holds
                    // the index of the last row in file order.
                    typeInfo[typeIndex].arrayEnd = getArrayIndexStr(pathStrings[pathStrings.Length - 1]);

                    continue; // Continue to go deeper into this array type.
                }
                // Got a type that isn't an array, dump the arrays I'm in.
                {
                    // A row at the same or a shallower depth closes every open array from
                    // typeIndex down to its own depth, writing each onto the member of its
                    // parent's type. Trace: rows Tag,INT then Tag[0] and Tag[4] then Next,BOOL
                    // leave slot 1 holding Tag, 0 and 4. At Next, the loop writes Type INT[0-4]
                    // and Dimension [0..4] onto Tag in Symbols, and typeIndex drops to 0.
                    while (typeIndex >= pathStrings.Length)
                    {
                        UpdateMember(doc, typeInfo[typeIndex - 1].type, ref typeInfo[typeIndex], typeInfo[typeIndex].stringSize);
                        --typeIndex;
                    }

                    // Recording this row's type at its own depth makes it the structure name for
                    // deeper rows that follow; for example, S.x is added to the structure named by
                    // S's type.
                    typeInfo[pathStrings.Length].type = strings[1];
                    // The member is stored under its last path segment only.
                    strings[0] = pathStrings[pathStrings.Length - 1];
                    AddMember(doc, typeInfo[pathStrings.Length - 1].type, strings);
                }
            }

            // Empty the structures one last time.
            for (; typeIndex > 0;)
            {
                // Flushes the arrays still open at the end of the file, deepest first.
                UpdateMember(doc, typeInfo[typeIndex - 1].type, ref typeInfo[typeIndex], typeInfo[typeIndex].stringSize);
                --typeIndex;
            }
            allItems.Clear();
        }

        private void XMLInit(bool getSymbols, ref XmlDocument doc, ref TypeInfo typeInfo)
        {
            // The passed-in document is discarded, and the caller receives this new one through
            // ref.
            doc = new XmlDocument();

            XmlDeclaration newXmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = doc.DocumentElement;
            // DocumentElement is still null here, so the declaration is simply placed as the first
            // node.
            doc.InsertBefore(newXmlDeclaration, root);

            XmlElement Micro800Data = doc.CreateElement(string.Empty, "Micro800Data", string.Empty);

            doc.AppendChild(Micro800Data);
            Micro800Data.SetAttribute("RSLogixVersion", "32");
            Micro800Data.SetAttribute("Version", "1.0");

            XmlElement arrayNode = doc.CreateElement(string.Empty, "ArrayDataTypes", string.Empty);
            XmlElement structureNode = doc.CreateElement(string.Empty, "StructureDataTypes", string.Empty);

            Micro800Data.AppendChild(arrayNode);
            Micro800Data.AppendChild(structureNode);

            // Slot 0's type tells AddMember and UpdateMember where top-level rows go; "empty"
            // makes them drop top-level rows entirely.
            typeInfo.type = "empty";

            if (getSymbols)
            {
                XmlElement symbolsNode = doc.CreateElement(string.Empty, "Symbols", string.Empty);
                Micro800Data.AppendChild(symbolsNode);

                XmlElement symbolsMembers = doc.CreateElement(string.Empty, "Members", string.Empty);
                symbolsNode.AppendChild(symbolsMembers);

                typeInfo.type = "Symbols";
            }
        }

        private void UpdateMember(XmlDocument doc, string theStructure, ref TypeInfo theNewType, int stringSize)
        {
            XmlElement foundElement = null;
            // Finds the member named by the slot's baseName, either in the Symbols list or in the
            // structure type named theStructure. If neither exists, nothing is written, but the
            // slot is still cleared.
            if(theStructure.Equals("Symbols"))
            {
                foundElement = FindDataType(((XmlElement)doc.GetElementsByTagName("Symbols")[0])["Members"], "Member", theNewType.baseName);
            }
            else
            {
                var structureRoot = (XmlElement)doc.GetElementsByTagName("StructureDataTypes")[0];
                var structureElement = FindDataType(doc, "StructureDataTypes/DataType", theStructure);

                if (null != structureElement)
                {
                    foundElement = FindDataType(structureElement["Members"], "Member", theNewType.baseName);
                }
            }

            if (null != foundElement)
            {
                string theArrays = string.Format("{0}[", theNewType.type);
                string theDimension = string.Format("[");

                // arrayEnd must have at least as many ';' parts as arrayStart. For start 0;0 and
                // end 2;3 with type INT, Type becomes INT[0-2,0-3] and Dimension becomes
                // [0..2;0..3].
                string[] arrStart = theNewType.arrayStart.Split(';');
                string[] arrEnd = theNewType.arrayEnd.Split(';');

                int index = 0;
                for (; index < arrStart.Length; ++index)
                {
                    if (0 < index)
                    {
                        theArrays += ",";
                        theDimension += ";";
                    }
                    theArrays += string.Format("{0}-{1}", arrStart[index], arrEnd[index]);
                    theDimension += string.Format("{0}..{1}", arrStart[index], arrEnd[index]);
                }
                theArrays += "]";
                theDimension += "]";  // dimension ends

                // With a string size of 20, the Type becomes, for example, STRING[0-4]_20, and
                // StringSize is set to 20.
                if (0 < theNewType.stringSize)
                {
                    theArrays += string.Format("_{0}", stringSize); // Lets M800Connect know this is not a standard 82 character array.
                    foundElement.SetAttribute("StringSize", stringSize.ToString());
                }

                foundElement.SetAttribute("Type", theArrays);
                foundElement.SetAttribute("Dimension", theDimension);
            }

            // Clearing the slot lets the empty-arrayStart check in ConvertFenlevioCSV treat the
            // next array at this depth as new.
            theNewType.arrayStart = string.Empty;
            theNewType.arrayEnd = string.Empty;
            theNewType.baseName = string.Empty;
            theNewType.type = string.Empty;
            theNewType.stringSize = 0;
        }
    }
}
