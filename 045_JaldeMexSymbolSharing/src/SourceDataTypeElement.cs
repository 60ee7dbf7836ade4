using JaldeMex.SymbolSharing.M800Format;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class used to maniulate "pivot" samples, allowing to match a sample from symbols/Data types lists to the type's source
    /// </summary>
    public class SourceDataTypeElement
    {
        /// <summary>
        /// Starts as the data type name and may change while nested types are resolved, so it
        /// cannot serve as a fixed identity.
        /// </summary>
        public string ResolvingKey;  // Will be firstly the Data type name, but can evolve durring the nesting
        public object SourceLocation;  // used to reference a psoition within a stream
        public bool Done;
        /// <summary>
        /// Tells whether the type must be created or an already loaded type reused.
        /// </summary>
        public bool IsNew;  // is the data type already known or not
        public DataTypeBase CorrespondingLoadedType;  // data Type factory or user factory already present
        public OriginOfDataType DataTypeOrigin;
        public M800File FromFile;  // where the D.T. comes from (Library standard/master or configured)
        public string Signature;  // The name of the data type used for signature
    }
}
