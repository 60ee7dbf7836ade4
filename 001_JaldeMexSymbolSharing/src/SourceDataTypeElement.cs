/*
 * Records one data type description read from an XML source: its node, whether it is new or
 * already processed, and the loaded type it maps to.
 */
using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Define a Import/Export of Description defined in the file 
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name :{Name}, {Kind} , Done :{Processed}")]
    public class SourceDataTypeElement
    {
        public string ID;
        public string Name;
        public XmlNode SourceLocation;
        public bool Processed;
        public bool IsNew;
        public DataTypeBase CorrespondingLoadedType;

        public bool IsSimple;
        public DataTypeKind Kind;
        public int StringLength;
        public bool IsPointer;
    }
}
