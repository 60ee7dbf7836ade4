using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A data type (DDT or function block type) declared in the source, registered before any is built so that a
    /// field can refer to a type declared further down.
    /// </summary>
    public class SourceDataTypeElement
    {
        public string ID;
        public string TypeName;
        public XmlNode SourceLocation;
        public bool Done;
        public bool InProgress;
        public DataTypeBase CreatedType;
    }
}
