using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A datatype definition found in the source file
    /// </summary>
    public class SourceDataTypeElement
    {
        /// <summary>
        /// Module or datatype name
        /// </summary>
        public string ResolvingKey;
        /// <summary>
        /// The corresponding XmlNode
        /// </summary>
        public XmlNode SourceLocation;
        /// <summary>
        /// indicates whether the current datatype has been resolved or not
        /// </summary>
        public bool Done;
        /// <summary>
        /// indicates whether the current datatype is to be added or not
        /// </summary>
        public bool IsNew;
        /// <summary>
        /// The existing datatype
        /// </summary>
        public DataTypeBase CorrespondingLoadedType;
        /// <summary>
        /// indicates whether the current datatype is a Module element or not
        /// </summary>
        public bool IsModuleDataType;
        /// <summary>
        /// The datatype origin, Module or programTag
        /// </summary>
        public OriginOfDataType KindOfDataType;
        /// <summary>
        /// Signature of the datatype
        /// </summary>
        public string Signature;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SourceDataTypeElement()
        {

        }
    }
}
