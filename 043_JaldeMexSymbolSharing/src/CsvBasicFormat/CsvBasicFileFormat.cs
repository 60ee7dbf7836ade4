using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.CsvBasicFormat
{
    /// <summary>
    /// Manipulate a CSV File
    /// </summary>
    public class CSVFile
    {
        /// <summary>
        /// Every parsed row is a fixed array of this size; a line with more cells than this
        /// overflows SplitRecord's array.
        /// </summary>
        public static int MaxElementPerRow = 20;

        public RecordCelllist RecordCellStructure;
        public bool UseHeader;
        public char Separator;

        public bool WellFormated = true;

        bool _HeaderRead = false;

        List<CsvElement> _ElementList;
        int _NumberOfLine;
        CVSFileEncoding _CVSFileEncoding;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="WithCVSFileEncoding">Encoding type of file</param>
        public CSVFile(CVSFileEncoding WithCVSFileEncoding)
        {
            this._CVSFileEncoding = WithCVSFileEncoding;
            this._ElementList = new List<CsvElement>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="WithCVSFileEncoding">Encoding type of file</param>
        /// <param name="WithTypeKindMap">Type mapping list</param>
        /// <param name="WithRecordCellStructure">Structure of Record</param>
        /// <param name="WithUseHeader">Has file a dedicated header</param>
        /// <param name="WithSeparator">Has file use row separator</param>
        public CSVFile(CVSFileEncoding WithCVSFileEncoding, TypeMappingList WithTypeKindMap, RecordCelllist WithRecordCellStructure, bool WithUseHeader, char WithSeparator) : this(WithCVSFileEncoding)
        {
            // Already set by the chained constructor; the type mapping argument is not stored.
            this._CVSFileEncoding = WithCVSFileEncoding;

            this.RecordCellStructure = WithRecordCellStructure;
            this.UseHeader = WithUseHeader;
            this.Separator = WithSeparator;
        }

        /// <summary>
        /// Read only :Loaded Number of Line
        /// </summary>
        public int NumberOfLine
        {
            get { return this._NumberOfLine; }
        }

        /// <summary>
        /// Reference to a row of type CsvElement if file has a header, Might be null
        /// </summary>
        public CsvElement Header
        {
            get;
            set;
        }

        /// <summary>
        /// List of Element
        /// </summary>
        public List<CsvElement> ElementList
        {
            get { return this._ElementList; }
        }

        /// <summary>
        /// Load A CSV File from a Stream
        /// </summary>
        /// <param name="FromStream">Stream to read from</param>
        public void Load(Stream FromStream)
        {
            this.WellFormated = true;
            Encoding Encoding = null; ;

            switch (this._CVSFileEncoding)
            {
                case CVSFileEncoding.ASCII:
                    // The ASCII option reads the file as UTF-8, which decodes plain 7-bit ASCII
                    // unchanged.
                    Encoding = System.Text.UTF8Encoding.UTF8;
                    break;

                case CVSFileEncoding.Unicode:
                    Encoding = System.Text.UnicodeEncoding.Unicode;
                    break;

                case CVSFileEncoding.SHIFT_JS:
                    // Code page 932 is the Windows Shift-JIS code page; .NET has it from the code pages provider.
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    Encoding = System.Text.Encoding.GetEncoding(932);
                    break;
            }

            // detectEncodingFromByteOrderMarks is true, so a BOM in the file overrides the
            // encoding chosen above.
            using (StreamReader Reader = new StreamReader(FromStream, Encoding, true))
            {
                string NewElement;
                if (this.UseHeader)
                {
                    // Consumes exactly one line as the header; its content is discarded and Header
                    // is not filled from it.
                    while (!this._HeaderRead)
                    {
                        if ((NewElement = Reader.ReadLine()) == null)
                            break;
                        this._NumberOfLine++;
                        this._HeaderRead = true;
                    }
                    // An empty stream with UseHeader set is rejected rather than yielding an empty
                    // list.
                    if (!this._HeaderRead)
                    {
                        this.WellFormated = false;
                        throw new CsvException("Missing Header"); // Header Not Found !
                    }
                }

                while ((NewElement = Reader.ReadLine()) != null)
                {
                    CsvElement TheNewElement = new CsvElement(this.SplitRecord(NewElement));
                    // LineNumber starts at 1 when a header was skipped, so it counts lines from
                    // the top of the file, zero-based.
                    TheNewElement.LineNumber = this._NumberOfLine;
                    // A row whose first cell is null is dropped, yet its line is still counted so
                    // later line numbers stay aligned with the file.
                    if (TheNewElement.Items[0] != null)
                    {
                        this._ElementList.Add(TheNewElement);
                    }
                    this._NumberOfLine++;
                }
            }
        }

        /// <summary>
        /// Load A CSV File from a string
        /// </summary>
        /// <param name="CsvContent">String of buffer that contains file</param>
        public void LoadFromString(string CsvContent)
        {
            bool TrailingLineFeed = false;
            // Detects CRLF files by looking at the character before the first '\n'; only then is a
            // trailing '\r' stripped from each line.
            int IndexOfFirstLineFeed = CsvContent.IndexOf('\n');
            // The check requires the '\n' to be past index 0 so that index-1 is valid; a file
            // starting with '\n' is treated as LF-only.
            if (IndexOfFirstLineFeed > 0 && IndexOfFirstLineFeed < CsvContent.Length)
            {
                //String with a newly with only Line feed, we can't use to string Split methode to get rid of the new line character
                //We need to check is string is terminatedby new line and, if so, remove it !
                TrailingLineFeed = CsvContent[IndexOfFirstLineFeed - 1] == '\r';
            }
            
            // Splitting on '\n' leaves an empty last element when the content ends with a newline;
            // the whitespace test below skips it.
            String[] Lines = CsvContent.Split('\n');
            int IndexSingLines = 0;
            this.WellFormated = true;
            if (this.UseHeader)
            {
                while (!this._HeaderRead)
                {
                    if (IndexSingLines >= Lines.Length)
                        break;
                    IndexSingLines = IndexSingLines + 1;
                    this._NumberOfLine++;
                    this._HeaderRead = true;
                }
                if (!this._HeaderRead)
                {
                    this.WellFormated = false;
                    throw new CsvException("Missing Header"); // Header Not Found !
                }

            }

            while (IndexSingLines < Lines.Length)
            {
                string NewElement = Lines[IndexSingLines];
                String NewElementCleaned;
                if (TrailingLineFeed && NewElement.EndsWith("\r"))
                {
                    //String with a newly with only Line feed, we can't use to string Split methode to get rid of the new line character
                    //We need to check is string is terminatedby new line and, if so, remove it !
                    NewElementCleaned = NewElement.Substring(0, NewElement.Length - 1);
                }
                else
                    NewElementCleaned = NewElement;

                IndexSingLines = IndexSingLines + 1;
                // Blank lines are skipped and, unlike in Load, not counted, so LineNumber here
                // counts non-blank lines.
                if (!string.IsNullOrWhiteSpace(NewElementCleaned))
                {
                    CsvElement TheNewElement = new CsvElement(this.SplitRecord(NewElementCleaned));
                    TheNewElement.LineNumber = this._NumberOfLine;
                    if (TheNewElement.Items[0] != null)
                    {
                        this._ElementList.Add(TheNewElement);
                    }
                    this._NumberOfLine++;
                }
            }
        }

        /// <summary>
        /// Write to a stream the vurrent CVS File representation
        /// </summary>
        /// <param name="DestinationContent">Stream to write in</param>
        public void Save(Stream DestinationContent)
        {
            int Index;
            // The column count comes from RecordCellStructure, so every row written is truncated
            // or indexed to that width regardless of its own array size.
            int LastItemIndex = this.RecordCellStructure.Count; //Header.Items contais all the Items, so the Count properties return the good length
            StreamWriter OutStream;
            using (OutStream = new StreamWriter(DestinationContent))
            {
                //First write Header
                if (this.UseHeader)
                {
                    for (Index = 0; Index < LastItemIndex - 1; Index++)
                    {
                        OutStream.Write(this.FormatItem(this.Separator, this.Header.Items[Index]));
                    }
                    // The last cell is written without a trailing separator and ends the line.
                    OutStream.WriteLine(this.FormatItem(this.Separator, this.Header.Items[LastItemIndex - 1], true));
                }

                //Now write All elements
                foreach (var Element in this._ElementList)
                {
                    for (Index = 0; Index < LastItemIndex - 1; Index++)
                    {
                        OutStream.Write(this.FormatItem(this.Separator, Element.Items[Index]));
                    }
                    OutStream.WriteLine(this.FormatItem(this.Separator, Element.Items[LastItemIndex - 1], true));
                }
            }
        }

        /// <summary>
        /// A null item is written as an empty cell. Only items containing the separator are quoted;
        /// embedded quotes are not doubled.
        /// </summary>
        string FormatItem(char Separator, string Item, bool IsLast = false)
        {
            String ResultItem = String.Empty;
            if (Item != null)
            {
                // need to protect item with quote if it contain separator
                if (Item.Contains(Separator))
                    ResultItem = "\"" + Item + "\"";
                else
                    ResultItem = Item;
            }
            if (!IsLast)
            {
                ResultItem += Separator.ToString();
            }
            return (ResultItem);
        }

        /// <summary>
        /// Split a Row of CSV string using separator char and put elements in an array
        /// </summary>
        /// <param name="TheRecord"></param>
        /// <returns>Full string array, element left to null if not defined</returns>
        string[] SplitRecord(string TheRecord)
        {
            string[] TheResult = new string[MaxElementPerRow];
            bool InQuote = false;
            // Set when a quote opens an empty cell; the stored value then has its first and last
            // characters removed as the enclosing quotes.
            bool ModifyQuotedMode = false;
            int TreatingIndex = 0;
            int LastStringIndex = TheRecord.Length - 1;
            StringBuilder Analysing = new StringBuilder();
            char CurrentChar;
            bool ParseBody = true;
            int ElementIndex = 0;

            while (TreatingIndex <= LastStringIndex)
            {
                CurrentChar = TheRecord[TreatingIndex];
                // Check handling of double quote in a column
                if (CurrentChar == '\"')
                {
                    //Check if it's a escaped character to avoid a client " message
                    if (TreatingIndex > 0 && TheRecord[TreatingIndex - 1] == '\\')
                    {
                        //This special sting end-with "\. Remove Backslash and don't take account of the next quote
                        Analysing[Analysing.Length - 1] = '\"';
                        TreatingIndex++;
                        continue;
                    }

                    // Check if it's not a separator inside a column, if so, it's a user string
                    if (Analysing.Length == 0)
                    {
                        // There is open a quote but we are not (yet) in a column
                        //Consume it, we are in a column that should be store as is with quotes
                        ModifyQuotedMode = true;
                    }

                    //Inverse Quote status:
                    if (!InQuote)
                    {
                        InQuote = true;
                        // While ParseBody is false, separators are appended to the cell rather
                        // than splitting it, e.g. "a,b" stays one cell.
                        ParseBody = false;
                    }
                    else
                    {
                        InQuote = false;
                        ParseBody = true; //Consume it But Close a Quote !
                    }
                }

                // After a closing quote InQuote is reset, so ParseBody stays true until the next
                // opening quote.
                if (CurrentChar == this.Separator && ParseBody)
                {
                    //We can store result
                    if (ModifyQuotedMode)
                    {
                        String Full = Analysing.ToString();
                        // Consume beginning \" and ending \"
                        String CleanedResult = Full.Substring(1, Full.Length - 2);
                        // e.g. the cell text "\"x, y\"" is stored as "x, y"; all cells are trimmed
                        // of surrounding spaces.
                        TheResult[ElementIndex] = CleanedResult.Trim(); // Get rid of any space before separator as we trim them all
                    }
                    else
                    {
                        TheResult[ElementIndex] = Analysing.ToString().Trim(); 
                    }
                    ElementIndex++;

                    ModifyQuotedMode = false;

                    Analysing.Clear();
                }
                else if (TreatingIndex == LastStringIndex)
                {
                    //Last Char Location
                    Analysing.Append(CurrentChar);
                    if (ModifyQuotedMode)
                    {
                        String Full = Analysing.ToString();
                        // Consume beginning \" and ending \"
                        String CleanedResult = Full.Substring(1, Full.Length - 2);
                        TheResult[ElementIndex] = CleanedResult.Trim(); // Get rid of any space before separator as we trim them all
                    }
                    else
                    {
                        TheResult[ElementIndex] = Analysing.ToString().Trim(); 
                    }
                    ElementIndex++;
                }
                else
                {
                    Analysing.Append(CurrentChar);
                }
                TreatingIndex++;
            }
            // Cells not present in the line stay null, which callers use to tell missing columns
            // from empty ones.
            return (TheResult);
        }

        /// <summary>
        /// Set ID for A Symbol RecordCell which contain the ID, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="ID">New Symbol ID</param>
        public void SetSymbolID(CsvElement InItem, string ID)
        {
            // Each setter writes into the column whose Order matches the cell type; if the
            // structure has no such column the row is left unchanged.
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.ID);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = ID;
            }
        }

        /// <summary>
        /// Set Name for A Symbol RecordCell which contain the Name, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="Name">Symbol Name</param>
        public void SetSymbolName(CsvElement InItem, string Name)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.Name);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = Name;
            }
        }

        /// <summary>
        /// Set Parent Nme for A Symbol RecordCell which contain the Family name, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="OwnerName">Owner Name</param>
        public void SetSymbolOwnerGroupName(CsvElement InItem, string OwnerName)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.OwnerGroupName);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = OwnerName;
            }
        }

        /// <summary>
        /// Set Full Name for A Symbol
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="FullName">New Full Name</param>
        public void SetSymbolFullName(CsvElement InItem, string FullName)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.FullName);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = FullName;
            }
        }

        /// <summary>
        /// Set String Length for A Symbol RecordCell which contain the Name, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="Length">String length</param>
        public void SetSymbolStringlength(CsvElement InItem, string Length)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.StringLength);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = Length;
            }
        }


        /// <summary>
        /// Set Comment for A Symbol RecordCell which contain the Name, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="Name">Comment</param>
        public void SetSymbolComment(CsvElement InItem, string Name)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.DefaultComment);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = Name;
            }
        }

        /// <summary>
        /// Set NetWork UnifiedAddress for A Symbol 
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="NetworkAddress">Network unified address</param>
        public void SetSymbolNetworkAddress(CsvElement InItem, string NetworkAddress)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.NetworkAddress);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = NetworkAddress;
            }
        }

        /// <summary>
        /// Set Unified Address for A Symbol RecordCell which contain the Name, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="UnifiedAddress">unified address</param>
        public void SetSymbolUnifiedAddress(CsvElement InItem, string UnifiedAddress)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.UnifiedAddress);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = UnifiedAddress;
            }
        }

        /// <summary>
        /// Set Indirection string for A Symbol RecordCell, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="Indirection">Indirection string</param>
        public void SetSymbolIndirection(CsvElement InItem, string Indirection)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.Indirection);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = Indirection;
            }
        }

        /// <summary>
        /// Set Unlocated Address for A Symbol RecordCell which contain the Name, if not exit, function do nothing
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="UnlocatedAddress">Unlocated address</param>
        public void SetSymbolUnlocatedAddress(CsvElement InItem, string UnlocatedAddress)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.UnlocatedAddress);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = UnlocatedAddress;
            }
        }

        /// <summary>
        /// Access mode setting
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="AccessModeString">Accss mode string</param>
        internal void SetSymbolAccessMode(CsvElement InItem, string AccessModeString)
        {
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.AccessMode);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = AccessModeString;
            }
        }

        /// <summary>
        /// Set TypeKind without using a local Type
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="TypeKind">Type king string</param>
        public void SetSymbolTypeKind(CsvElement InItem, string TypeKind)
        {
            // A GlobalType column takes precedence; the TypeKing column is used only when no
            // GlobalType column exists.
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.GlobalType);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = TypeKind;
            }
            else
            {
                TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.TypeKing);
                if (TypeEntry != null)
                {
                    InItem.Items[TypeEntry.Order] = TypeKind;
                }
            }
        }

        /// <summary>
        /// Set the Attached Type Type
        /// </summary>
        /// <param name="InItem">element of CSV file which will be modified</param>
        /// <param name="TheType">The type ot attach</param>
        public void SetSymbolAttachedType(CsvElement InItem, DataTypeBase TheType)
        {
            // With a GlobalType column only the type name is written; otherwise kind, ID and name
            // are each written to their own columns when present.
            RecordCell TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.GlobalType);
            if (TypeEntry != null)
            {
                InItem.Items[TypeEntry.Order] = TheType.Name; //in global type fields we need type name
            }
            else
            {
                TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.TypeKing);
                if (TypeEntry != null)
                {
                    InItem.Items[TypeEntry.Order] = TheType.Kind.PrimaryName();
                }

                TypeEntry = this.RecordCellStructure.FindByType(RecordCellType.AttachedTypeID);
                if (TypeEntry != null)
                {
                    InItem.Items[TypeEntry.Order] = TheType.ID;
                }

                TypeEntry = RecordCellStructure.FindByType(RecordCellType.AttachedTypeName);
                if (TypeEntry != null)
                {
                    InItem.Items[TypeEntry.Order] = TheType.Name;
                }
            }
        }

        /// <summary>
        /// Set Bits definition
        /// </summary>
        /// <param name="TheNewElement">element of CSV file which will be modified</param>
        public void SetSymbolBitDefinition(CsvElement TheNewElement, BitsManagement bitsManagement)
        {

        }
    }
    /// <summary>
    /// Manipulate a Element / Item of A CSV File => A value contains a array of string which represent each cell of current element
    /// </summary>
    public class CsvElement
    {
        public bool Disable;
        public int LineNumber;
        string[] _Items;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Data">Initialized element content. if set null, all Items will be initialized with NULL strings</param>
        public CsvElement(string[] Data)
        {
            if (Data == null)
            {
                // A null argument gives a row of MaxElementPerRow null cells, matching the width
                // SplitRecord produces.
                this._Items = new string[CSVFile.MaxElementPerRow];
                return;
            }
            // The given array is kept as is, not copied, so later changes to it show in Items.
            this._Items = Data;
        }

        /// <summary>
        /// List of elements of current csv line
        /// </summary>
        public string[] Items
        {
            get
            {
                return this._Items;
            }
        }
    }

    /// <summary>
    /// Exception managed regarding CSV Tools
    /// </summary>
    public class CsvException : System.Exception
    {
        public CsvException(string WithMesage) : base(WithMesage)
        {

        }
    }

}
