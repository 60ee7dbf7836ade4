/*
 * Parses an exported controller text file line by line, then on demand. AddLine hands each line to
 * the current handler. Header lines feed L5KHeader until the first line starting with "CONTROLLER
 * ". From then on, comments are stripped, trailing END_ keywords are split off, kept lines are
 * appended to Text with CR LF, and opening and END lines build a tree of Section objects whose
 * start offsets and lengths point into Text. Only after all lines are added can ParseSection slice
 * each section's text into attributes and members, and the Select methods query the children of
 * the first stored CONTROLLER section.
 */
using System;
using System.IO;
using System.Xml;
using JaldeMex.SymbolSharing;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace JaldeMex.SymbolSharing.L5KFormat
{
    public class L5KFile : IDisposable
    {
        // String structure contains an extra 82th hiden character, by default left to $00 in the fenlevio editor but in some case
        // they put other value  for testing
        public const int DefaultStringLength = 82;
        public const int String16Length = 16;
        public const int String32Length = 32;

        /// <summary>
        /// Receives every line before the first CONTROLLER line; SoundsWellFormated requires its
        /// RSLogixVersion to be set.
        /// </summary>
        public L5KHeader Header;

        /// <summary>
        /// Holds every kept content line followed by CR LF. Section offsets index into this text,
        /// so it must not be altered between AddLine and ParseSection.
        /// </summary>
        public StringBuilder Text { get; set; }
        /// <summary>
        /// Top-level CONTROLLER sections keyed by ResolvingName; a second controller with the same
        /// name makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, Section> _SectionList = new Dictionary<string, Section>();
        private Module _Owner;

        /// <summary>
        /// Matches one attribute per line: a key of word characters, ':' or '-', then ':=' and a
        /// value up to an optional trailing comma. For example, "Major := 20," gives key Major and
        /// value 20.
        /// </summary>
        private const string RegexPattern_SectionAttributes = "(?m)^(?<key>[\\w:-]+)\\s*:=\\s*(?<value>.*?|\\b\\w+\\b)\\s*,?\\r?(?=\\n|$)";
        /// <summary>
        /// Matches an optional "(props)" block with no '(' inside, ending in CR, followed by LF and
        /// the rest of the section text.
        /// </summary>
        private const string RegexPattern_SectionPropString = "^(\\((?<prop>[^\\(]+)\\)\\r){0,1}\\n(.|\\n)*";
        /// <summary>
        /// Fallback for property blocks that contain parentheses or span lines; the greedy group
        /// runs to the last ')' followed by CR LF.
        /// </summary>
        private const string RegexPattern_SectionPropStringWithParenthsies = "^(\\((?<prop>(.|\\n)+)\\)\\r){0,1}\\n(.|\\n)*";
        /// <summary>
        /// Used for DATATYPE text: an optional parenthesised property block and a line break, with
        /// everything after it captured as member text.
        /// </summary>
        private const string RegexPattern_DataTypeString = "^(\\((?<prop>(.|\\n)+)\\))?\\r?\\n(?<member>(.|\\n)*)";

        /// <summary>
        /// Matches a line holding content, a space and an END_ keyword at its end, such as
        /// "PARAMETERS END_PARAMETERS", so the two parts can be handled apart.
        /// </summary>
        private const string RegexPattern_EndSection = "^(?<first>[\":=\\(\\)\\w\\s]+)\\s(?<end>END_(CONTROLLER|MODULE|DATATYPE|TAG|PROGRAM|ADD_ON_INSTRUCTION_DEFINITION|PARAMETERS|CONNECTION))$";
        /// <summary>
        /// Handler that AddLine calls; it starts as PushToFileHeader and is switched once to
        /// PushToCONTROLERContent.
        /// </summary>
        private FillSectionOperation _CurrentSectionOperation;
        /// <summary>
        /// Counts of recognised opening and END lines, compared by SoundsWellFormated.
        /// </summary>
        private int _MarkupTagOpenCount = 0;
        private int _MarkupTagCloseCount = 0;
        /// <summary>
        /// Parent of the section being filled; closing a section climbs this chain.
        /// </summary>
        private Section _ParentSection = null;
        private Section _CurrentSection = null;
        /// <summary>
        /// Set after a section closes, so the next opening line becomes a sibling under
        /// _ParentSection instead of a child of the closed section.
        /// </summary>
        private bool _IsNewSection = false;
        /// <summary>
        /// Running character offset into Text; each line counts its length plus 2 for the CR LF
        /// that ends it in Text.
        /// </summary>
        private int _TotalLength = 0; // total length of all parsed object to be later associated to their owner Module
        private Dictionary<string, XmlNode> _AvailableModuleList;
        private Dictionary<string, XmlNode> _ModuleRackInfoList;

        private const string EditorRootModulesName = "Modules";
        /// <summary>
        /// Set when an ENCODED_DATA section opens; the next "Name := ..." line renames the current
        /// section and clears the flag.
        /// </summary>
        private bool _isEncodedSection = false;

        /// <summary>
        /// Owner receives error reports through AssociatedLink; DefaultLanguage is passed to every
        /// Section created.
        /// </summary>
        public L5KFile(Module Owner, string DefaultLanguage)
        {
            _Owner = Owner;
            _DefaultLanguage = DefaultLanguage;
            Text = new StringBuilder();
            _AvailableModuleList = new Dictionary<string, XmlNode>();
            _ModuleRackInfoList = new Dictionary<string, XmlNode>();
            Header = new L5KHeader();
            _CurrentSectionOperation = PushToFileHeader;
        }

        /// <summary>
        /// Exposed for callers; this class itself only clears these lists, in Dispose.
        /// </summary>
        public Dictionary<string, XmlNode> AvailableModuleList
        {
            get
            {
                return _AvailableModuleList;
            }
        }

        public Dictionary<string, XmlNode> ModuleRackInfoList
        {
            get
            {
                return _ModuleRackInfoList;
            }
        }

        private string _DefaultLanguage;
        /// <summary>
        /// Each read reports problems to the owner's link as a side effect. An unclosed multi-line
        /// comment is reported on its own. Otherwise, unequal open and END counts or a missing
        /// header version make the result false.
        /// </summary>
        public bool SoundsWellFormated
        {
            get
            {
                bool IsOk = true;
                if (_FileContentParseIsInMultiLineComment)
                {
                    IsOk = false;
                    _Owner.AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidData, "End of Multi line comment expected");
                }
                else
                {
                    if (_MarkupTagOpenCount != _MarkupTagCloseCount)
                    {
                        _Owner.AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidData, "File sounds Corrupted ; Bad TAG makup count");
                        IsOk = false;
                    }
                    IsOk &= !String.IsNullOrEmpty(this.Header.RSLogixVersion);
                }
                return IsOk;
            }
        }

        /// <summary>
        /// Returns the first entry of _SectionList; ElementAt throws ArgumentOutOfRangeException
        /// while no CONTROLLER section has been closed.
        /// </summary>
        public Section WorkingSection
        {
            get
            {
                return _SectionList.ElementAt(0).Value; // first one is also the reference one
            }
        }

        /// <summary>
        /// Takes one line without its terminator, in file order; the content handler appends CR LF
        /// itself.
        /// </summary>
        public void AddLine(string TheLine)
        {
            _CurrentSectionOperation(TheLine);
        }

        /// <summary>
        /// The CONTROLLER line itself is passed on to the content handler, so it opens the first
        /// section rather than going into the header.
        /// </summary>
        private void PushToFileHeader(string WithLine)
        {
            if (WithLine.StartsWith("CONTROLLER "))
            {
                _CurrentSectionOperation = PushToCONTROLERContent;
                PushToCONTROLERContent(WithLine);
            }
            else
                Header.Add(WithLine);
        }

        private bool _FileContentParseIsInMultiLineComment;
        private void PushToCONTROLERContent(string TheLine)
        {
            // remove comment
            TheLine = FilterOngoingMultiLineCommentEnd(TheLine);
            // Runs after the end of an open comment is handled, so text after "*)" is still
            // checked for a new "(*" and then for "%%".
            TheLine = IsMultiLineCommentStart(TheLine);
            TheLine = RemoveSingleLineComment(TheLine);
            // Blank results are dropped without touching Text or the running offset.
            if (string.IsNullOrWhiteSpace(TheLine))
                return;

            // Extract data
            Match match = Regex.Match(TheLine, RegexPattern_EndSection);
            // Recursively processes the two halves and returns, so the joined line is not
            // processed again.
            if (match.Length > 0)
            {
                // For example, "PARAMETERS END_PARAMETERS" becomes AddLine("PARAMETERS") then
                // AddLine("END_PARAMETERS"), so each half opens or closes its section normally.
                string first = match.Groups["first"].Value;
                string end = match.Groups["end"].Value;
                AddLine(first);
                AddLine(end);
                return;
            }

            // Appended before the END check, so an END line is part of Text; _TotalLength still
            // holds this line's start offset until the last step.
            Text.Append(TheLine).Append("\r\n");

            SectionType sectionType = IsEndSection(TheLine);
            if (sectionType != SectionType.IGNORE)
            {
                // Closes the section being filled: its length runs up to the start of this END
                // line, and it is then attached to its parent.
                if (sectionType == _CurrentSection.Type)
                {
                    _CurrentSection.SetLength(_TotalLength);
                    if (_ParentSection != null && _CurrentSection != null)
                    {
                        _ParentSection.AddSection(_CurrentSection);
                    }
                    else
                    {
                        // Reached when no parent exists, for example a CONTROLLER closing with no
                        // child sections; it breaks only under an attached debugger and otherwise
                        // logs with the NoError code.
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        if (_ParentSection == null)
                            _Owner.AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NoError, "Parent section is null");
                        else
                            _Owner.AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NoError, "Current section is null");
                    }
                    _IsNewSection = true;
                }
                else
                {
                    // Handles an END for the parent after a child has already closed. Take PROGRAM
                    // p, TAG, END_TAG, END_PROGRAM: at END_PROGRAM the current section is the TAG,
                    // so the program becomes current, its parent becomes _ParentSection, and the
                    // program is attached to that parent.
                    if (_ParentSection != null && sectionType == _ParentSection.Type)
                    {
                        _CurrentSection = _ParentSection;
                        _ParentSection = _CurrentSection.Parent;
                        if (_ParentSection != null)
                        {
                            _CurrentSection.SetLength(_TotalLength);
                            _ParentSection.AddSection(_CurrentSection);
                        }
                    }
                }
                // Whichever section is current here is stored as top-level, normally the
                // controller after the climb above; offsets then restart at zero.
                if (sectionType == SectionType.CONTROLLER)
                {
                    _CurrentSection.SetLength(_TotalLength);
                    _SectionList.Add(_CurrentSection.ResolvingName, _CurrentSection);
                    _IsNewSection = true;
                    _TotalLength = 0;
                }
                // Counted for every recognised END line, even one matching neither the current nor
                // the parent section.
                _MarkupTagCloseCount++;
            }
            else
            {
                // encoded datas ...
                if (_isEncodedSection)
                {
                    // For example, 'Name := "Foo",' splits into Name and "Foo", and the quotes are
                    // trimmed before renaming. The opening ENCODED_DATA line is never examined
                    // here, because the flag is set only after this check.
                    var parts = TheLine.Split(new[] { ":=", " ", "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 2)
                    {
                        // E_Data Names are between "
                        if (parts[0] == "Name")
                        {
                            _CurrentSection.SetName(parts[1].Trim(new char[] { '"' }));
                            _isEncodedSection = false;
                        }
                    }
                }
                string TheName = String.Empty;
                if (GetSectionTypeAndName(TheLine, out sectionType, out TheName))
                {
                    if (sectionType == SectionType.ENCODED_DATA)
                        _isEncodedSection = true;
                    // After a close, or for the very first section, the new section hangs under
                    // _ParentSection; otherwise it becomes a child of the current one. Either way,
                    // its start offset is this line's offset in Text.
                    if (_IsNewSection || _CurrentSection == null)
                    {
                        _CurrentSection = new Section(TheName, sectionType, _ParentSection, _TotalLength, _DefaultLanguage, sectionType == SectionType.ENCODED_DATA);
                        _IsNewSection = false;
                    }
                    else
                    {
                        Section newSection = new Section(TheName, sectionType, _CurrentSection, _TotalLength, _DefaultLanguage, sectionType == SectionType.ENCODED_DATA);
                        _CurrentSection = newSection;
                        _ParentSection = _CurrentSection.Parent;
                    }
                    _MarkupTagOpenCount++;
                }
            }
            // For example, a kept line "TAG" advances the offset by 5, matching the CR LF appended
            // to Text.
            _TotalLength = _TotalLength + TheLine.Length + 2; // taking teh line and the line break
        }

        /// <summary>
        /// Keywords with a trailing space match as prefixes; TAG, PARAMETERS and LOCAL_TAGS match
        /// only as whole lines. The name is the second space-separated token, so "DATATYPE Motor
        /// (FamilyType := NoFamily)" gives "Motor". A whole-line keyword has no second token and
        /// keeps an empty name, and ENCODED_DATA is named "EncodedData".
        /// </summary>
        private bool GetSectionTypeAndName(string theLine, out SectionType type, out string name)
        {
            bool IsTypeDefinition = false;
            type = SectionType.IGNORE;
            name = string.Empty;

            if (theLine.StartsWith("CONTROLLER "))
            {
                type = SectionType.CONTROLLER;
                IsTypeDefinition = true;
            }
            else if (theLine.StartsWith("MODULE "))
            {
                type = SectionType.MODULE;
                IsTypeDefinition = true;
            }
            else if (theLine.StartsWith("DATATYPE "))
            {
                type = SectionType.DATATYPE;
                IsTypeDefinition = true;
            }
            else if (theLine == "TAG")
            {
                type = SectionType.TAG;
                IsTypeDefinition = true;
            }
            else if (theLine.StartsWith("PROGRAM "))
            {
                type = SectionType.PROGRAM;
                IsTypeDefinition = true;
            }
            else if (theLine.StartsWith("ADD_ON_INSTRUCTION_DEFINITION "))
            {
                type = SectionType.ADD_ON_INSTRUCTION_DEFINITION;
                IsTypeDefinition = true;
            }
            else if (theLine == "PARAMETERS")
            {
                type = SectionType.PARAMETERS;
                IsTypeDefinition = true;
            }
            else if (theLine == "LOCAL_TAGS")
            {
                type = SectionType.LOCAL_TAGS;
                IsTypeDefinition = true;
            }
            else if (theLine.StartsWith("CONNECTION "))
            {
                type = SectionType.CONNECTION;
                IsTypeDefinition = true;
            }
            else if (theLine.StartsWith("ENCODED_DATA "))
            {
                type = SectionType.ENCODED_DATA;
                IsTypeDefinition = true;
            }

            if (IsTypeDefinition)
            {
                string[] data = theLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (data.Length >= 2)
                {
                    name = type == SectionType.ENCODED_DATA ? "EncodedData" : data[1];
                }
            }
            return IsTypeDefinition;
        }

        /// <summary>
        /// Splits at the first underscore only, so "END_ADD_ON_INSTRUCTION_DEFINITION" yields
        /// ADD_ON_INSTRUCTION_DEFINITION; any other line, including an unknown END_ word, gives
        /// IGNORE.
        /// </summary>
        private SectionType IsEndSection(string theLine)
        {
            if (theLine.StartsWith("END"))
            {
                string[] dt = theLine.Split(new[] { '_' }, 2);
                if (dt.Length == 2)
                {
                    switch (dt[1])
                    {
                        case "CONTROLLER":
                            {
                                return SectionType.CONTROLLER;
                            }
                        case "MODULE":
                            {
                                return SectionType.MODULE;
                            }
                        case "DATATYPE":
                            {
                                return SectionType.DATATYPE;
                            }
                        case "TAG":
                            {
                                return SectionType.TAG;
                            }
                        case "PROGRAM":
                            {
                                return SectionType.PROGRAM;
                            }
                        case "ADD_ON_INSTRUCTION_DEFINITION":
                            {
                                return SectionType.ADD_ON_INSTRUCTION_DEFINITION;
                            }
                        case "PARAMETERS":
                            {
                                return SectionType.PARAMETERS;
                            }
                        case "LOCAL_TAGS":
                            {
                                return SectionType.LOCAL_TAGS;
                            }
                        case "CONNECTION":
                            {
                                return SectionType.CONNECTION;
                            }
                        case "ENCODED_DATA":
                            {
                                return SectionType.ENCODED_DATA;
                            }
                    }
                }
            }
            return SectionType.IGNORE;
        }

        /// <summary>
        /// Meant to run after all lines are added. Types without a case, such as PROGRAM,
        /// CONNECTION, PARAMETERS and LOCAL_TAGS, return true without work. For
        /// ADD_ON_INSTRUCTION_DEFINITION and ENCODED_DATA, the member step runs only if the
        /// properties parsed.
        /// </summary>
        public bool ParseSection(Section section)
        {
            switch (section.Type)
            {
                case SectionType.CONTROLLER:
                    {
                        return ParseSectionProperties(section);
                    }
                case SectionType.DATATYPE:
                    {
                        return ParseSectionDataType(section);
                    }
                case SectionType.MODULE:
                    {
                        return ParseSectionModuleProperties(section);
                    }
                case SectionType.ADD_ON_INSTRUCTION_DEFINITION:
                    {
                        return ParseSectionProperties(section) && ParseSectionAddOnInstruction(section);
                    }
                case SectionType.TAG:
                    {
                        return ParseSectionTag(section);
                    }
                case SectionType.ENCODED_DATA:
                    {
                        return ParseSectionProperties(section) && ParseSectionEncodedData(section);
                    }
            }
            return true;
        }

        /// <summary>
        /// Slices the section's attribute range out of Text, reads the property block into
        /// Attributes, then adds the member entries. Any exception, such as a range outside Text,
        /// returns false.
        /// </summary>
        private bool ParseSectionDataType(Section section)
        {
            try
            {
                string t = this.Text.ToString();
                string theData = t.Substring(section.AttributBeginIndex, section.AttributLength);
                if (!String.IsNullOrEmpty(theData))
                {
                    Match match = Regex.Match(theData, RegexPattern_DataTypeString);
                    string props = match.Groups["prop"].Value;
                    string theMembers = match.Groups["member"].Value;
                    section.Attributes = GetAttributes(props);
                    if (!String.IsNullOrEmpty(theMembers))
                    {
                        // For example, "SINT a;\r\nDINT b;\r\n" gives the members "SINT a" and
                        // "DINT b".
                        string[] membersList = theMembers.Split(new[] { ";\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string member in membersList)
                        {
                            section.AddSectionMember(member, SectionMember.SectionMemberType.DataTypeMember);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the pattern without inner parentheses first, then the greedy one. When neither
        /// matches, the prop group is empty and Attributes becomes null.
        /// </summary>
        private bool ParseSectionProperties(Section section)
        {
            try
            {
                string t = this.Text.ToString();
                string theData = t.Substring(section.AttributBeginIndex, section.AttributLength);
                if (!String.IsNullOrEmpty(theData))
                {
                    Match match = Regex.Match(theData, RegexPattern_SectionPropString);
                    if (!match.Success)
                        match = Regex.Match(theData, RegexPattern_SectionPropStringWithParenthsies);
                    string props = match.Groups["prop"].Value;
                    section.Attributes = GetAttributes(props);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Same extraction as ParseSectionProperties, applied to MODULE sections.
        /// </summary>
        private bool ParseSectionModuleProperties(Section section)
        {
            try
            {
                string t = this.Text.ToString();
                string theData = t.Substring(section.AttributBeginIndex, section.AttributLength);
                if (!String.IsNullOrEmpty(theData))
                {
                    Match match = Regex.Match(theData, RegexPattern_SectionPropString);
                    if (!match.Success)
                        match = Regex.Match(theData, RegexPattern_SectionPropStringWithParenthsies);
                    string props = match.Groups["prop"].Value;
                    section.Attributes = GetAttributes(props);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the parameters first, then the child found under the key "LOCAL_TAGS"; entries
        /// from both children become AddOnParamMember items. A failed lookup or slice returns
        /// false.
        /// </summary>
        private bool ParseSectionAddOnInstruction(Section section)
        {
            try
            {
                UpdateParameterSection(section);

                string t = this.Text.ToString();
                Section localTagSection = section.Children[SectionType.LOCAL_TAGS.ToString()];
                string theData = t.Substring(localTagSection.AttributBeginIndex, localTagSection.AttributLength);
                if (!String.IsNullOrEmpty(theData))
                {
                    string[] dataList = theData.Split(new[] { ";\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string data in dataList)
                    {
                        localTagSection.AddSectionMember(data, SectionMember.SectionMemberType.AddOnParamMember);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the PARAMETERS child is read; any exception returns false.
        /// </summary>
        private bool ParseSectionEncodedData(Section section)
        {
            try
            {
                UpdateParameterSection(section);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Throws on a failed child lookup or a bad range; its callers turn that into false.
        /// </summary>
        private void UpdateParameterSection(Section section)
        {
            string t = this.Text.ToString();
            Section localTagSection = section.Children[SectionType.PARAMETERS.ToString()];
            string theData = t.Substring(localTagSection.AttributBeginIndex, localTagSection.AttributLength);
            if (!String.IsNullOrEmpty(theData))
            {
                string[] dataList = theData.Split(new[] { ";\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string data in dataList)
                {
                    localTagSection.AddSectionMember(data, SectionMember.SectionMemberType.AddOnParamMember);
                }
            }
        }

        /// <summary>
        /// Each entry of the TAG section that ends in ';' plus CR LF becomes one TagMember.
        /// </summary>
        private bool ParseSectionTag(Section section)
        {
            try
            {
                string t = this.Text.ToString();
                string theData = t.Substring(section.AttributBeginIndex, section.AttributLength);
                if (!String.IsNullOrEmpty(theData))
                {
                    string[] dataList = theData.Split(new[] { ";\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string data in dataList)
                    {
                        section.AddSectionMember(data, SectionMember.SectionMemberType.TagMember);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// A single-line list is first split into one attribute per line by changing ', ' to ',\n',
        /// skipping commas inside double quotes. For example, 'Major := 20, Description := "a, b"'
        /// gives Major=20 and Description=a, b. Surrounding quotes are removed from values. The
        /// method returns null when nothing matches, and a repeated key makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, string> GetAttributes(string propString)
        {
            Dictionary<string, string> attributes = null;

            if (!propString.Contains("\n") && propString.Contains(", "))
            {
                if (propString.Contains("\"")) // in description
                {
                    StringBuilder newString = new StringBuilder(propString);
                    bool insideDoubleQuote = false; // inside double double; case, the work arround make the new line added inside ; causing bad parsing
                    char prevChar = ' ';
                    for (int i = 0; i < propString.Length; i++)
                    {
                        var current = propString[i];
                        // Replacing the space rather than inserting a character keeps indexes in
                        // newString aligned with propString.
                        if (insideDoubleQuote == false && prevChar == ',' && current == ' ')
                        {
                            newString[i] = '\n';
                        }
                        if (current == '"') insideDoubleQuote = !insideDoubleQuote;
                        prevChar = current;
                    }
                    propString = newString.ToString();
                    newString = null;
                }
                else
                {
                    propString = propString.Replace(", ", ",\n");
                }
            }
            MatchCollection matches = Regex.Matches(propString, RegexPattern_SectionAttributes);
            if (matches.Count > 0)
            {
                attributes = new Dictionary<string, string>();
                foreach (var m in matches)
                {
                    string keyString = ((Match)m).Groups["key"].Value;
                    // Strips any ',\r' pair left inside a value.
                    string valueString = ((Match)m).Groups["value"].Value.Replace(",\r", String.Empty);
                    // description can contains only \n string not \r ; still keeping filter in the case
                    if (valueString.StartsWith("\"") && valueString.EndsWith("\""))
                        valueString = valueString.Substring(1, valueString.Length - 2);
                    attributes.Add(keyString, valueString);
                }
            }
            return attributes;


        }

        /// <summary>
        /// All Select methods look only at the direct children of WorkingSection.
        /// </summary>
        public List<Section> SelectUserDataTypes()
        {
            return this.WorkingSection.Children.Values.Where(s => s.Type == SectionType.DATATYPE).ToList();
        }

        public List<Section> SelectUserAddOnInstructions()
        {
            // ENCODED_DATA sections are returned here as well as by SelectEncodedDatas.
            return this.WorkingSection.Children.Values.Where(s => s.Type == SectionType.ADD_ON_INSTRUCTION_DEFINITION || s.Type == SectionType.ENCODED_DATA).ToList();
        }

        public List<Section> SelectModules()
        {
            return this.WorkingSection.Children.Values.Where(s => s.Type == SectionType.MODULE).ToList();
        }

        public List<Section> SelectProgramTag()
        {
            return this.WorkingSection.Children.Values.Where(s => s.Type == SectionType.PROGRAM).ToList();
        }

        public Section SelectTag()
        {
            // Returns the first TAG child, or null when there is none.
            return this.WorkingSection.Children.Values.FirstOrDefault(s => s.Type == SectionType.TAG);
        }

        public List<Section> SelectEncodedDatas()
        {
            return this.WorkingSection.Children.Values.Where(s => s.Type == SectionType.ENCODED_DATA).ToList();
        }

        /// <summary>
        /// Returns -1 unless the section is a custom string type whose DATA member has a type such
        /// as "SINT[82]", which gives 82. A digit string too large for int makes TryParse set 0, so
        /// 0 rather than -1 is returned.
        /// </summary>
        public int GetCustomStringSize(Section section)
        {
            int value = -1;
            if (section.IsCustomStringType)
            {
                SectionMember member = section.Members.FirstOrDefault(m => m.Name == "DATA");
                if (member != null)
                {
                    Match match = Regex.Match(member.TypeName, @"^\w+\[(?<size>[0-9]+)\]$");
                    if (match.Length > 0)
                    {
                        int.TryParse(match.Groups["size"].Value, out value);
                    }
                }
            }
            return value;
        }


        /// <summary>
        /// Only the first top-level section is disposed. Afterwards the text, header and
        /// collections are null, so methods that use them throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            Text = null;
            Header = null;

            if (this._AvailableModuleList != null)
            {
                _AvailableModuleList.Clear();
                _AvailableModuleList = null;
            }
            if (this._ModuleRackInfoList != null)
            {
                _ModuleRackInfoList.Clear();
                _ModuleRackInfoList = null;
            }
            if (_SectionList.Count > 0 && WorkingSection != null)
                WorkingSection.Dispose();
            _SectionList.Clear();
            _SectionList = null;


        }

        /// <summary>
        /// A copy of one attribute is set on every selected node and the file is saved
        /// afterwards.
        /// </summary>
        public static void SetSignature(XmlDocument document, string xPath, string fileName)
        {
            // Each node gets its own clone, because one XmlAttribute can be attached to only one
            // element; the document is saved even if no node matched.
            XmlAttribute attribute = document.CreateAttribute("Signature");
            attribute.Value = "V1";

            foreach (var dataType in document.DocumentElement.SelectNodes(xPath))
            {
                ((XmlNode)dataType).Attributes.SetNamedItem((XmlAttribute)attribute.Clone());
            }
            document.Save(fileName);

        }

        /// <summary>
        /// Cuts at the first "%%" anywhere in the line and trims what remains.
        /// </summary>
        private string RemoveSingleLineComment(string TheLine)
        {
            int indexOfComment = TheLine.IndexOf("%%");
            if (indexOfComment != -1)
                TheLine = TheLine.Substring(0, indexOfComment).Trim();
            return TheLine;
        }

        // remark
        // In L5K files , the parts are in multiline comment like that
        // on top ; between data part start; and after at end of file
        // the multiline comment are not as RSLogix (NOT CLOSED )
        // but the code contains very close multiline start and end on same line.
        // so that we need to remove multiline start at line which contains also multiLIne end Token
        private string IsMultiLineCommentStart(string TheLine)
        {
            // For example, in "a (* b *) c (* d" the closed pair is removed, then the recursion
            // cuts at the remaining "(*", giving "a  c ", and comment mode starts.
            if (_FileContentParseIsInMultiLineComment == false)
            {
                int indexOfCommentStart = TheLine.IndexOf("(*");
                if (indexOfCommentStart != -1)
                {
                    int indexOfEndMultiLineComment = TheLine.IndexOf("*)", indexOfCommentStart);
                    if (indexOfEndMultiLineComment != -1) // case (* xxx (* yyyy*) zzzz *) 
                    {
                        TheLine = TheLine.Remove(indexOfCommentStart, 2 + indexOfEndMultiLineComment - indexOfCommentStart);
                        TheLine = this.IsMultiLineCommentStart(TheLine); // loop in case of (* xxx (* yyyy *) zzz (* aaaaa), just to filter (* kkkk *)
                    }
                    else
                    {
                        TheLine = TheLine.Remove(indexOfCommentStart);
                        _FileContentParseIsInMultiLineComment = true;
                    }
                }
            }
            return TheLine;
        }

        /// <summary>
        /// Inside a comment, a line without "*)" is emptied; otherwise only the text after the
        /// first "*)" is kept and comment mode ends.
        /// </summary>
        private string FilterOngoingMultiLineCommentEnd(string TheLine)
        {
            int indexOfCommentEnd;
            if (_FileContentParseIsInMultiLineComment)
            {
                if ((indexOfCommentEnd = TheLine.IndexOf("*)")) != -1)
                {
                    TheLine = TheLine.Substring(indexOfCommentEnd + 2);
                    _FileContentParseIsInMultiLineComment = false;
                }
                else
                    TheLine = String.Empty;
            }
            return TheLine;
        }
    }
}
