// Stand-in for the Accon AGLink library's AGL4: its licence activation, its error texts and its symbolic interface
// to the PLC tags of a TIA Portal project. There is no licence here: Activate always refuses and no serial number
// is ever given. A project here is a plain XML file, read into a tree of nodes reached by handles:
//   <TIAProject Name="Line">
//     <PLC Name="PLC_1">
//       <TagTable Name="Default tag table">
//         <Tag Name="Start" Type="Bool" Address="%I0.0" Comment="Start button"/>
//       </TagTable>
//       <DB Name="Motor">
//         <Member Name="Speed" Type="Real" HMI="false"/>
//         <Member Name="Drive" Type="UDT_Drive"><Member Name="Running" Type="Bool"/></Member>
//       </DB>
//     </PLC>
//     <Device Name="HMI_1"/>
//   </TIAProject>
// A member with members is a structure (its Type names its PLC data type); HMI="false" marks a tag or member that is
// not accessible from an HMI. Every function returns 0 on success and a negative error code otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Accon.AGLink.AGL4
{
    /// <summary>
    /// Place of a node in the project tree.
    /// </summary>
    public enum HierarchyType
    {
        Project,
        PLC,
        Device,
        TagTable,
        DataBlock,
        Structure,
        Elementary
    }

    /// <summary>
    /// Data type of a node as the PLC knows it.
    /// </summary>
    public enum SystemType
    {
        Unknown,
        Bool,
        Byte,
        Word,
        DWord,
        LWord,
        SInt,
        USInt,
        Int,
        UInt,
        DInt,
        UDInt,
        LInt,
        ULInt,
        Real,
        LReal,
        Char,
        WChar,
        String,
        WString,
        Date,
        Time,
        LTime,
        TimeOfDay,
        DateAndTime,
        S5Time,
        Struct
    }

    public static class AGL4
    {
        private const int ErrorInvalidHandle = -1;
        private const int ErrorProjectNotReadable = -2;
        private const int ErrorIndexOutOfRange = -3;

        private sealed class Node
        {
            public IntPtr Handle;
            public IntPtr Root;
            public Node Parent;
            public string Name;
            public HierarchyType Hierarchy;
            public SystemType Type;
            public string TypeName;
            public string Address;
            public string Comment;
            public bool HMIAccessible;
            public List<Node> Children = new List<Node>();
        }

        private static readonly Dictionary<IntPtr, Node> _Nodes = new Dictionary<IntPtr, Node>();
        private static long _LastHandle;

        /// <summary>
        /// Activates the library with a licence key. No key is valid here: the activation is always refused.
        /// </summary>
        public static void Activate(string Key)
        {
            throw new InvalidOperationException("AGLink activation refused: the licence key is not valid");
        }

        /// <summary>
        /// Serial number of the activated licence; there is none until an activation succeeded.
        /// </summary>
        public static int GetSerialNumber()
        {
            throw new InvalidOperationException("AGLink is not activated");
        }

        public static int GetErrorMsg(int ErrorNumber, out string Message)
        {
            switch (ErrorNumber)
            {
                case 0: Message = "No error"; break;
                case ErrorInvalidHandle: Message = "Invalid handle"; break;
                case ErrorProjectNotReadable: Message = "The file is not a readable TIA Portal project"; break;
                case ErrorIndexOutOfRange: Message = "Child index out of range"; break;
                default: Message = "Unknown error " + ErrorNumber; break;
            }
            return 0;
        }

        /// <summary>
        /// Loads the PLC tags of a project and gives the handle of its root node; without WithComments the
        /// comments are left out.
        /// </summary>
        public static int Symbolic_LoadTIAProjectSymbols(string ProjectFile, out IntPtr RootHandle, bool WithComments)
        {
            RootHandle = IntPtr.Zero;
            XmlDocument Document = new XmlDocument();
            try
            {
                Document.Load(ProjectFile);
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException)
            {
                return ErrorProjectNotReadable;
            }
            if (Document.DocumentElement.Name != "TIAProject")
            {
                return ErrorProjectNotReadable;
            }
            lock (_Nodes)
            {
                Node Root = Add(null, Document.DocumentElement, HierarchyType.Project, WithComments);
                RootHandle = Root.Handle;
            }
            return 0;
        }

        /// <summary>
        /// Releases a handle; the root handle releases its whole project.
        /// </summary>
        public static int Symbolic_FreeHandle(IntPtr Handle)
        {
            lock (_Nodes)
            {
                Node Found;
                if (!_Nodes.TryGetValue(Handle, out Found)) return ErrorInvalidHandle;
                if (Found.Parent == null)
                {
                    foreach (Node OfProject in new List<Node>(_Nodes.Values))
                    {
                        if (OfProject.Root == Handle) _Nodes.Remove(OfProject.Handle);
                    }
                }
                _Nodes.Remove(Handle);
                return 0;
            }
        }

        public static int Symbolic_GetChildCount(IntPtr Handle, out int Count)
        {
            Node Found = Find(Handle);
            Count = Found == null ? 0 : Found.Children.Count;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        public static int Symbolic_GetChildByIndex(IntPtr Handle, int Index, out IntPtr ChildHandle)
        {
            ChildHandle = IntPtr.Zero;
            Node Found = Find(Handle);
            if (Found == null) return ErrorInvalidHandle;
            if (Index < 0 || Index >= Found.Children.Count) return ErrorIndexOutOfRange;
            ChildHandle = Found.Children[Index].Handle;
            return 0;
        }

        public static int Symbolic_GetName(IntPtr Handle, out string Name)
        {
            Node Found = Find(Handle);
            Name = Found?.Name;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        public static int Symbolic_GetHierarchyType(IntPtr Handle, out HierarchyType Type)
        {
            Node Found = Find(Handle);
            Type = Found == null ? HierarchyType.Project : Found.Hierarchy;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        public static int Symbolic_GetSystemType(IntPtr Handle, out SystemType Type)
        {
            Node Found = Find(Handle);
            Type = Found == null ? SystemType.Unknown : Found.Type;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        /// <summary>
        /// The type as written in the project: an elementary type's name or a structure's PLC data type name.
        /// </summary>
        public static int Symbolic_GetTypeName(IntPtr Handle, out string TypeName)
        {
            Node Found = Find(Handle);
            TypeName = Found?.TypeName;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        /// <summary>
        /// Absolute address of a tag ("%I0.0"); empty for the members of a data block.
        /// </summary>
        public static int Symbolic_GetAddress(IntPtr Handle, out string Address)
        {
            Node Found = Find(Handle);
            Address = Found?.Address;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        /// <summary>
        /// Name by which the PLC reaches a tag or member: the tag or data block name in quotes, then the member
        /// names, e.g. "Motor".Drive.Running.
        /// </summary>
        public static int Symbolic_GetEscapedFullName(IntPtr Handle, out string FullName)
        {
            Node Found = Find(Handle);
            FullName = Found == null ? null : EscapedName(Found);
            return Found == null ? ErrorInvalidHandle : 0;
        }

        public static int Symbolic_GetComment(IntPtr Handle, out string Comment)
        {
            Node Found = Find(Handle);
            Comment = Found?.Comment;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        public static int Symbolic_GetHMIAccessible(IntPtr Handle, out bool Accessible)
        {
            Node Found = Find(Handle);
            Accessible = Found != null && Found.HMIAccessible;
            return Found == null ? ErrorInvalidHandle : 0;
        }

        private static Node Find(IntPtr Handle)
        {
            lock (_Nodes)
            {
                Node Found;
                _Nodes.TryGetValue(Handle, out Found);
                return Found;
            }
        }

        /// <summary>
        /// A data block, or a node right under the project, a device or a tag table, is quoted; a member follows its
        /// parent after a dot.
        /// </summary>
        private static string EscapedName(Node OfNode)
        {
            if (OfNode.Hierarchy == HierarchyType.DataBlock || OfNode.Parent == null || OfNode.Parent.Hierarchy < HierarchyType.DataBlock)
            {
                return "\"" + OfNode.Name + "\"";
            }
            return EscapedName(OfNode.Parent) + "." + OfNode.Name;
        }

        private static Node Add(Node Parent, XmlElement Element, HierarchyType Hierarchy, bool WithComments)
        {
            Node NewNode = new Node
            {
                Handle = new IntPtr(++_LastHandle),
                Parent = Parent,
                Name = Element.GetAttribute("Name"),
                Hierarchy = Hierarchy,
                TypeName = Element.GetAttribute("Type"),
                Address = Element.GetAttribute("Address"),
                Comment = WithComments ? Element.GetAttribute("Comment") : string.Empty,
                HMIAccessible = Element.GetAttribute("HMI") != "false"
            };
            NewNode.Root = Parent == null ? NewNode.Handle : Parent.Root;
            _Nodes.Add(NewNode.Handle, NewNode);
            foreach (XmlNode Child in Element.ChildNodes)
            {
                XmlElement ChildElement = Child as XmlElement;
                if (ChildElement == null) continue;
                HierarchyType ChildHierarchy;
                switch (ChildElement.Name)
                {
                    case "PLC": ChildHierarchy = HierarchyType.PLC; break;
                    case "Device": ChildHierarchy = HierarchyType.Device; break;
                    case "TagTable": ChildHierarchy = HierarchyType.TagTable; break;
                    case "DB": ChildHierarchy = HierarchyType.DataBlock; break;
                    case "Tag":
                    case "Member": ChildHierarchy = ChildElement.SelectSingleNode("Member") != null ? HierarchyType.Structure : HierarchyType.Elementary; break;
                    default: continue;
                }
                NewNode.Children.Add(Add(NewNode, ChildElement, ChildHierarchy, WithComments));
            }
            NewNode.Type = TypeOf(NewNode);
            return NewNode;
        }

        /// <summary>
        /// Structures and data blocks are Struct; an elementary type is found by its name, with the underscores of
        /// Time_Of_Day or Date_And_Time left out; any other name is Unknown.
        /// </summary>
        private static SystemType TypeOf(Node OfNode)
        {
            if (OfNode.Hierarchy == HierarchyType.Structure || OfNode.Hierarchy == HierarchyType.DataBlock) return SystemType.Struct;
            if (OfNode.Hierarchy != HierarchyType.Elementary) return SystemType.Unknown;
            SystemType Type;
            string Name = OfNode.TypeName.Replace("_", "");
            // Enum.TryParse also takes a number, which is no type name.
            if (Enum.TryParse(Name, true, out Type) && Type != SystemType.Struct && !int.TryParse(Name, out _)) return Type;
            return SystemType.Unknown;
        }
    }
}
