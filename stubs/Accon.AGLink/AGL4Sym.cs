// Stand-in for the Accon Symbolik library's AGL4Sym: reads the programs, symbol tables and data block symbols of a
// STEP 7 V5 project. A project here is a plain XML file:
//   <S7Project>
//     <Program Name="Plant\SIMATIC 300\CPU 315\S7 Program">
//       <Symbol Name="Start" Address="E 0.0" Type="BOOL" Comment="Start button"/>
//       <DB Number="10" Name="Settings">
//         <Element Name="Speed" Type="REAL" Address="DBD 0" Comment="Setpoint"/>
//       </DB>
//     </Program>
//   </S7Project>
// Symbol addresses are kept in SIMATIC (German) mnemonics; language 1 gives them in IEC (English) mnemonics.
// Every function returns 0 on success and a negative error code otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Accon.Symbolik
{
    public static class AGL4Sym
    {
        /// <summary>
        /// One symbol of a data block as the enumeration returns it.
        /// </summary>
        public struct DATA_DBSYM40
        {
            public string Symbol;
            public string Comment;
            public int Format;
            public string DataType;
            public string AbsOpd;
            public int Size;
        }

        private const int ErrorInvalidHandle = -1;
        private const int ErrorProjectNotReadable = -2;
        private const int ErrorNoProgramSelected = -3;
        private const int ErrorNoMoreEntries = -4;
        private const int ErrorUnknownProgram = -5;
        private const int ErrorUnknownDB = -6;

        private sealed class S7Symbol
        {
            public string Name;
            public string Address;
            public string DataType;
            public string Comment;
        }

        private sealed class S7DB
        {
            public int Number;
            public string Name;
            public List<S7Symbol> Elements = new List<S7Symbol>();
        }

        private sealed class S7Program
        {
            public string Name;
            public List<S7Symbol> Symbols = new List<S7Symbol>();
            public List<S7DB> DBs = new List<S7DB>();
        }

        private sealed class OpenedProject
        {
            public List<S7Program> Programs = new List<S7Program>();
            public S7Program Selected;
            public int ProgramCursor = -1;
            public int SymbolCursor = -1;
            public List<S7Symbol> DBSymbols;
            public string DBSymbolPrefix;
            public int DBSymbolCursor = -1;
        }

        // Type names and the format codes the library gives them, with their size in bytes.
        private static readonly Dictionary<string, (int Format, int Size)> _Types = new Dictionary<string, (int, int)>(StringComparer.OrdinalIgnoreCase)
        {
            { "VOID", (0, 0) }, { "BOOL", (1, 1) }, { "BYTE", (2, 1) }, { "CHAR", (3, 1) }, { "WORD", (4, 2) },
            { "INT", (5, 2) }, { "DWORD", (6, 4) }, { "DINT", (7, 4) }, { "REAL", (8, 4) }, { "DATE", (9, 2) },
            { "TIME_OF_DAY", (10, 4) }, { "TIME", (11, 4) }, { "S5TIME", (12, 2) }, { "DATE_AND_TIME", (14, 8) },
            { "STRING", (19, 256) }, { "POINTER", (20, 6) }, { "ANY", (22, 10) }, { "BLOCK_FB", (23, 2) },
            { "BLOCK_FC", (24, 2) }, { "BLOCK_DB", (25, 2) }, { "BLOCK_SDB", (26, 2) }, { "COUNTER", (28, 2) },
            { "TIMER", (29, 2) }
        };

        private static readonly Dictionary<int, OpenedProject> _Projects = new Dictionary<int, OpenedProject>();
        private static int _LastHandle;
        private static int _Language;

        public static int OpenProject(string ProjectPath, ref int ProjectHandle)
        {
            OpenedProject Project = new OpenedProject();
            try
            {
                XmlDocument Document = new XmlDocument();
                Document.Load(ProjectPath);
                if (Document.DocumentElement.Name != "S7Project")
                {
                    return ErrorProjectNotReadable;
                }
                foreach (XmlElement ProgramNode in Document.DocumentElement.SelectNodes("Program"))
                {
                    S7Program Program = new S7Program { Name = ProgramNode.GetAttribute("Name") };
                    foreach (XmlElement SymbolNode in ProgramNode.SelectNodes("Symbol"))
                    {
                        Program.Symbols.Add(ReadSymbol(SymbolNode));
                    }
                    foreach (XmlElement DBNode in ProgramNode.SelectNodes("DB"))
                    {
                        S7DB DB = new S7DB { Number = int.Parse(DBNode.GetAttribute("Number"), CultureInfo.InvariantCulture) };
                        DB.Name = DBNode.HasAttribute("Name") ? DBNode.GetAttribute("Name") : "DB" + DB.Number.ToString(CultureInfo.InvariantCulture);
                        foreach (XmlElement ElementNode in DBNode.SelectNodes("Element"))
                        {
                            DB.Elements.Add(ReadSymbol(ElementNode));
                        }
                        Program.DBs.Add(DB);
                    }
                    Project.Programs.Add(Program);
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is FormatException)
            {
                return ErrorProjectNotReadable;
            }
            lock (_Projects)
            {
                ProjectHandle = ++_LastHandle;
                _Projects.Add(ProjectHandle, Project);
            }
            return 0;
        }

        public static int CloseProject(int ProjectHandle)
        {
            lock (_Projects)
            {
                return _Projects.Remove(ProjectHandle) ? 0 : ErrorInvalidHandle;
            }
        }

        /// <summary>
        /// 0 gives the addresses in SIMATIC mnemonics (E, A, PE, PA, Z), 1 in IEC mnemonics (I, Q, PI, PQ, C).
        /// </summary>
        public static int SetLanguage(int Language)
        {
            _Language = Language;
            return 0;
        }

        public static int GetProgramCount(int ProjectHandle, ref int Count)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            Count = Project.Programs.Count;
            return 0;
        }

        public static int FindFirstProgram(int ProjectHandle, ref string Name)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            Project.ProgramCursor = -1;
            return FindNextProgram(ProjectHandle, ref Name);
        }

        public static int FindNextProgram(int ProjectHandle, ref string Name)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            if (Project.ProgramCursor + 1 >= Project.Programs.Count) return ErrorNoMoreEntries;
            Project.ProgramCursor++;
            Name = Project.Programs[Project.ProgramCursor].Name;
            return 0;
        }

        public static int FindCloseProgram(int ProjectHandle)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            Project.ProgramCursor = -1;
            return 0;
        }

        public static int SelectProgram(int ProjectHandle, string Name)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            S7Program Program = Project.Programs.Find(p => p.Name == Name);
            if (Program == null) return ErrorUnknownProgram;
            Project.Selected = Program;
            return 0;
        }

        public static int GetSymbolCount(int ProjectHandle, ref int Count)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            if (Project.Selected == null) return ErrorNoProgramSelected;
            Count = Project.Selected.Symbols.Count;
            return 0;
        }

        public static int FindFirstSymbol(int ProjectHandle, ref string Address, ref string Symbol, ref string Comment, ref int Format)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            Project.SymbolCursor = -1;
            return FindNextSymbol(ProjectHandle, ref Address, ref Symbol, ref Comment, ref Format);
        }

        public static int FindNextSymbol(int ProjectHandle, ref string Address, ref string Symbol, ref string Comment, ref int Format)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            if (Project.Selected == null) return ErrorNoProgramSelected;
            if (Project.SymbolCursor + 1 >= Project.Selected.Symbols.Count) return ErrorNoMoreEntries;
            Project.SymbolCursor++;
            S7Symbol Found = Project.Selected.Symbols[Project.SymbolCursor];
            Address = ToLanguage(Found.Address);
            Symbol = Found.Name;
            Comment = Found.Comment;
            Format = TypeOf(Found.DataType).Format;
            return 0;
        }

        public static int FindCloseSymbol(int ProjectHandle)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            Project.SymbolCursor = -1;
            return 0;
        }

        public static int ReadPrjDBCount(int ProjectHandle, ref int Count)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            if (Project.Selected == null) return ErrorNoProgramSelected;
            Count = Project.Selected.DBs.Count;
            return 0;
        }

        /// <summary>
        /// Fills the numbers of the selected program's data blocks, at most Count of them.
        /// </summary>
        public static int ReadPrjDBList(int ProjectHandle, ref ushort[] Numbers, int Count)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            if (Project.Selected == null) return ErrorNoProgramSelected;
            int Filled = Math.Min(Math.Min(Count, Numbers.Length), Project.Selected.DBs.Count);
            for (int Index = 0; Index < Filled; Index++)
            {
                Numbers[Index] = (ushort)Project.Selected.DBs[Index].Number;
            }
            return 0;
        }

        /// <summary>
        /// Starts the enumeration of a data block's symbols whose name starts with Filter (all for an empty filter).
        /// </summary>
        public static int FindFirstDbSymbolEx(int ProjectHandle, int DBNumber, ref DATA_DBSYM40 DBSymbol, string Filter)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            if (Project.Selected == null) return ErrorNoProgramSelected;
            S7DB DB = Project.Selected.DBs.Find(d => d.Number == DBNumber);
            if (DB == null) return ErrorUnknownDB;
            Project.DBSymbols = DB.Elements.FindAll(e => string.IsNullOrEmpty(Filter) || e.Name.StartsWith(Filter, StringComparison.Ordinal));
            Project.DBSymbolPrefix = "\"" + DB.Name + "\".";
            Project.DBSymbolCursor = -1;
            return FindNextDbSymbolEx(ProjectHandle, ref DBSymbol);
        }

        public static int FindNextDbSymbolEx(int ProjectHandle, ref DATA_DBSYM40 DBSymbol)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            if (Project.DBSymbols == null || Project.DBSymbolCursor + 1 >= Project.DBSymbols.Count) return ErrorNoMoreEntries;
            Project.DBSymbolCursor++;
            S7Symbol Found = Project.DBSymbols[Project.DBSymbolCursor];
            (int Format, int Size) Type = TypeOf(Found.DataType);
            DBSymbol.Symbol = Project.DBSymbolPrefix + Found.Name;
            DBSymbol.Comment = Found.Comment;
            DBSymbol.Format = Type.Format;
            DBSymbol.DataType = Found.DataType;
            DBSymbol.AbsOpd = Found.Address;
            DBSymbol.Size = Type.Size;
            return 0;
        }

        public static int FindCloseDbSymbol(int ProjectHandle)
        {
            OpenedProject Project = Find(ProjectHandle);
            if (Project == null) return ErrorInvalidHandle;
            Project.DBSymbols = null;
            Project.DBSymbolCursor = -1;
            return 0;
        }

        private static OpenedProject Find(int ProjectHandle)
        {
            lock (_Projects)
            {
                OpenedProject Project;
                _Projects.TryGetValue(ProjectHandle, out Project);
                return Project;
            }
        }

        private static S7Symbol ReadSymbol(XmlElement Node)
        {
            return new S7Symbol
            {
                Name = Node.GetAttribute("Name"),
                Address = Node.GetAttribute("Address"),
                DataType = Node.GetAttribute("Type"),
                Comment = Node.GetAttribute("Comment")
            };
        }

        /// <summary>
        /// Format code and size of a type name; STRING[n] holds n characters and two length bytes, an unknown name
        /// gives the code -1.
        /// </summary>
        private static (int Format, int Size) TypeOf(string DataType)
        {
            int Bracket = DataType.IndexOf('[');
            if (Bracket > 0 && DataType.StartsWith("STRING", StringComparison.OrdinalIgnoreCase))
            {
                int Length = int.Parse(DataType.Substring(Bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                return (_Types["STRING"].Format, Length + 2);
            }
            (int Format, int Size) Type;
            return _Types.TryGetValue(DataType, out Type) ? Type : (-1, 0);
        }

        /// <summary>
        /// SIMATIC mnemonics to IEC ones when language 1 is set: "E 0.0" gives "I 0.0", "AW 4" gives "QW 4",
        /// "PEW 256" gives "PIW 256", "Z 1" gives "C 1"; the others (M, T, DB...) are the same in both.
        /// </summary>
        private static string ToLanguage(string Address)
        {
            if (_Language != 1 || string.IsNullOrEmpty(Address)) return Address;
            if (Address.StartsWith("PE", StringComparison.Ordinal)) return "PI" + Address.Substring(2);
            if (Address.StartsWith("PA", StringComparison.Ordinal)) return "PQ" + Address.Substring(2);
            switch (Address[0])
            {
                case 'E': return "I" + Address.Substring(1);
                case 'A': return "Q" + Address.Substring(1);
                case 'Z': return "C" + Address.Substring(1);
            }
            return Address;
        }
    }
}
