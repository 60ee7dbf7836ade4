using System.Diagnostics;
using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A data type definition found in the symbol configuration file (or generated from an inline definition such as
    /// "POINTER TO ..." or "ARRAY [..] OF ..."), kept until it is loaded into the link.
    /// </summary>
    [DebuggerDisplay("{ID}:{Name} {Kind}/{ExtendedKind}, Processed={Processed}")]
    public class SourceDataTypeElement
    {
        /// <summary>
        /// Type identifier in the file ("name" attribute, or made from the IEC name for generated entries)
        /// </summary>
        public string ID;
        /// <summary>
        /// IEC compatible name given to the loaded type
        /// </summary>
        public string Name;
        /// <summary>
        /// Type name as written in the file
        /// </summary>
        public string UserName;
        public DataTypeKind Kind;
        public ExtendedDataTypeKind ExtendedKind;
        /// <summary>
        /// Node of the definition in the file (null for generated entries)
        /// </summary>
        public XmlNode SourceLocation;
        public bool Processed;
        public DataTypeBase CorrespondingLoadedType;
        public int StringLength;
        /// <summary>
        /// Base type text of an alias ("aliasediecname", or "aliasedtype" when the alias is not of a simple type)
        /// </summary>
        public string AliasType;
        public bool IsAlias;
        public bool IsPointer;
        public bool IsUnion;
        /// <summary>
        /// Identifier of the type this entry points to, resolved once that type is loaded
        /// </summary>
        public string PointedTypeID;
        public bool NeedToResolvePointedType;
        /// <summary>
        /// Definition of an online array or named basic type (subrange)
        /// </summary>
        public OnlineTypeDefinition ExtendedTypeDefinition;
        public bool IsOnlineArrayDefinitionForPointer;
        /// <summary>
        /// Range given to the symbols and fields of this type when AsRange is set
        /// </summary>
        public bool AsRange;
        public object MinRange;
        public object MaxRange;
    }

    /// <summary>
    /// Type written inline in a definition: the element type of an "ARRAY [..] OF ..." with its dimensions, or the
    /// base type text of a subrange alias.
    /// </summary>
    public class OnlineTypeDefinition
    {
        public string ExpectedUserTypeName;
        public string ExpectedID;
        /// <summary>
        /// Text between the brackets, e.g. "0..9,1..2"
        /// </summary>
        public string DimensionString;
    }
}
